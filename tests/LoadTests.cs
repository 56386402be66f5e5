/*
 * Checks what the mod sets up from its save file. OnNewGame replaces any existing save with
 * defaults. OnLoad puts the order poster and service at the repair shop, the inspection service,
 * two hidden loose plates and the gauge materials in place. It also adds HiveRemover to the van,
 * or restores the van when the save says the keys were picked up. An unreadable file is read as
 * defaults, and the wasp nest hides at the hive's kill event or at load when the wasps are already
 * dead.
 */
using System.IO;
using System.Linq;
using TheRusckoRestorationProject;
using UnityEngine;
using Xunit;

public class LoadTests
{
    [Fact]
    public void NewGameWritesTheDefaults()
    {
        // A save with non-default values is written first, so the asserts show OnNewGame overwrote
        // it rather than leaving an old file.
        SaveUtility.WriteFile(new SaveData { keysPickedup = true, fleetariDay = 4 });
        new TheRusckoRestorationProject.TheRusckoRestorationProject().OnNewGame();
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "TheRusckoRestorationProject.xml")));
        var save = SaveUtility.ReadFile<SaveData>();
        Assert.False(save.keysPickedup);
        Assert.Equal(0, save.fleetariDay);
        Assert.Equal(1, save.frontInteriorLightState);
        Assert.Equal(new SaveData().rackPosition.ToString(), save.rackPosition.ToString());
    }

    [Fact]
    public void LoadSetsUpTheShopTheInspectionAndTheVan()
    {
        Host.Start();
        var shop = GameObject.Find("REPAIRSHOP/RUSCKORESTORATION");
        Assert.NotNull(shop.GetComponent<FleetariRusckoService>());
        Assert.NotNull(shop.transform.GetChild(0).GetComponent<PosterHandler>());
        Assert.False(GameScene.Fleetari.transform.Find("Key(Clone)").gameObject.activeSelf);
        Assert.NotNull(GameObject.Find("INSPECTION/RUSCKOINSPECTION").GetComponent<LindellInspectionService>());
        var plates = Resources.FindObjectsOfTypeAll<GameObject>().Where(o => o.name == "Register Plate(Clone)").ToList();
        Assert.Equal(2, plates.Count);
        Assert.All(plates, plate => Assert.False(plate.activeSelf));
        // The keys are sorted so the check does not depend on the dictionary's order.
        Assert.Equal(new[] { "ruscko_gauges", "ruscko_gauges_lit" }, TheRusckoRestorationProject.TheRusckoRestorationProject.gaugeMaterialDictionary.Keys.OrderBy(k => k));
        Assert.NotNull(GameScene.Van.GetComponent<HiveRemover>());
        Assert.Null(GameScene.Van.GetComponent<RusckoRestoration>());
    }

    [Fact]
    public void LoadAfterTheKeysWerePickedUpRestoresTheVanInstead()
    {
        Host.StartRestored();
        Assert.Null(GameObject.Find("RUSCKORESTORATION").GetComponent<FleetariRusckoService>());
        Assert.NotNull(GameScene.Van.GetComponent<RusckoRestoration>());
    }

    [Fact]
    public void AnUnreadableSaveLoadsTheDefaults()
    {
        // The truncated XML cannot be parsed. Loading must then fall back to a new game's setup
        // rather than fail.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "TheRusckoRestorationProject.xml"), "<SaveData><keysPickedup>yes");
        Host.Start(newGame: false);
        Assert.NotNull(GameObject.Find("RUSCKORESTORATION").GetComponent<FleetariRusckoService>());
        Assert.Null(GameScene.Van.GetComponent<RusckoRestoration>());
    }

    [Fact]
    public void TheNestHidesWhenTheHiveEntersState2OrAtLoadWhenTheWaspsAreDead()
    {
        Host.Start();
        Assert.True(GameScene.Van.transform.Find("WaspHive/Nest").gameObject.activeSelf);
        GameScene.WaspHive.SendEvent("KILL");
        Assert.False(GameScene.Van.transform.Find("WaspHive/Nest").gameObject.activeSelf);

        // beforeLoad runs after the scene is built but before the mod is created, so OnLoad
        // already sees the wasps dead. It hides the nest and does not add HiveRemover.
        Host.Start(beforeLoad: () => GameScene.WaspHive.FsmVariables.GetFsmBool("WaspHive").Value = true);
        Assert.False(GameScene.Van.transform.Find("WaspHive/Nest").gameObject.activeSelf);
        Assert.Null(GameScene.Van.GetComponent<HiveRemover>());
    }
}
