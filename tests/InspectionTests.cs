/*
 * Checks the paid inspection on the inspection platform. Paying at the poster runs the officer's
 * process and brings out two loose register plates. A plate held in its PlateMagnet trigger on the
 * van is fitted, and fitted and loose plates both survive a save and load. Each test builds the
 * scene through Host, mostly with the restored van. The officer's timeline is played by running
 * the engine for set spans of seconds.
 */
using System.Linq;
using TheRusckoRestorationProject;
using UnityEngine;
using Xunit;

public class InspectionTests
{
    /// <summary>
    /// These lookups run again on every access, so after Host.SaveAndLoad they find the new scene's
    /// objects. Service gives null once the component is gone.
    /// </summary>
    static GameObject Poster => GameObject.Find("RUSCKOINSPECTION").transform.GetChild(0).gameObject;
    static LindellInspectionService Service => GameObject.Find("RUSCKOINSPECTION").GetComponent<LindellInspectionService>();
    /// <summary>
    /// FindObjectsOfTypeAll also returns inactive objects, so the plates are found while still
    /// hidden before an inspection.
    /// </summary>
    static GameObject[] LoosePlates => Resources.FindObjectsOfTypeAll<GameObject>().Where(o => o.name == "Register Plate(Clone)").ToArray();
    /// <summary>
    /// Only active magnets are searched. Single throws unless exactly one of them holds the given
    /// plate.
    /// </summary>
    static PlateMagnet TriggerFor(GameObject plate) { return GameScene.Van.GetComponentsInChildren<PlateMagnet>(false).Single(m => m.plate == plate); }
    static GameObject Functions(string name) { return GameScene.Officer.transform.root.Find("Functions/" + name).gameObject; }

    /// <summary>
    /// The 0.2 seconds of play let the poster's handler notice the aim and set the prompt before
    /// the caller checks it.
    /// </summary>
    static void AtThePoster(float money)
    {
        Player.Money = money;
        Player.DriveVanTo(GameScene.InspectionPlatform);
        Player.AimAtFace(Poster, 1f);
        Engine.Run(0.2f);
    }

    static void Inspect()
    {
        // Paying exactly the 325 price leaves no money. The 14 seconds cover the 3.5 + 9 + 1 =
        // 13.5 seconds the first test shows the whole process takes.
        AtThePoster(325f);
        Player.Click();
        Engine.Run(14f);
    }

    [Fact]
    public void APaidInspectionPassesTheVanAndShowsThePlates()
    {
        Host.StartRestored();
        AtThePoster(400f);
        Assert.True(Player.Gui("GUIbuy"));
        Assert.Equal("Ruscko Inspection: 325 MK", Player.Interaction);
        Player.Click();
        // The price is taken at the click: 400 - 325 = 75.
        Assert.Equal(75f, Player.Money);
        Assert.False(Functions("InspectionProcess").activeSelf);
        Assert.False(Functions("Order").activeSelf);
        Engine.Run(3.5f);
        Assert.All(LoosePlates, plate => Assert.True(plate.activeSelf));
        Assert.Equal(" Not sure what happened, your car passed. ", Player.Subtitle);

        Engine.Run(9f);
        Assert.Equal("", Player.Subtitle);
        Assert.False(Functions("InspectionProcess").activeSelf);
        Engine.Run(1f);
        Assert.True(Functions("InspectionProcess").activeSelf);
        Assert.True(Functions("Order").activeSelf);
        Assert.Null(Service);
    }

    [Fact]
    public void NoOrderWithoutTheRestoredVanOnThePlatformTheOfficerOrTheMoney()
    {
        Host.Start();
        AtThePoster(400f);
        Assert.False(Player.Gui("GUIbuy"));

        // The van is not driven to the platform here, so the poster still gives no buy prompt even
        // with the restored van and the money.
        Host.StartRestored();
        Player.Money = 400f;
        Player.AimAtFace(Poster, 1f);
        Engine.Run(0.2f);
        Assert.False(Player.Gui("GUIbuy"));

        AtThePoster(400f);
        GameScene.Officer.SetActive(false);
        Engine.Run(0.2f);
        Assert.False(Player.Gui("GUIbuy"));

        GameScene.Officer.SetActive(true);
        // 300 is below 325, so the click leaves the money and the game's own inspection process
        // untouched and records no order.
        AtThePoster(300f);
        Assert.Equal(" Not enough money ", Player.Interaction);
        Player.Click();
        Assert.Equal(300f, Player.Money);
        Assert.True(Functions("InspectionProcess").activeSelf);
        Assert.False(Service.inspectionOrder);
    }

    [Fact]
    public void AResultThatNoPaidOrderStartedGrantsNothing()
    {
        Host.StartRestored();
        // The officer's process is started directly, without a paid order. It still sets Results,
        // but no plates appear and the inspection is not marked done.
        GameScene.OfficerFsm.SendEvent("GLOBALEVENT");
        Engine.Run(4f);
        Assert.True(GameScene.OfficerFsm.FsmVariables.GetFsmBool("Results").Value);
        Assert.All(LoosePlates, plate => Assert.False(plate.activeSelf));
        Assert.False(Service.inspectionDone);
    }

    [Fact]
    public void ALoosePlateHeldInItsTriggerIsFittedToTheVan()
    {
        Host.StartRestored();
        Inspect();
        var van = GameScene.Van.GetComponent<RusckoRestoration>();
        var front = TriggerFor(van.frontRegPlate);
        var plate = LoosePlates[0];
        Player.Hold(plate, front.transform.position);
        Assert.True(Player.Gui("GUIassemble"));
        Player.Click();
        Engine.Frame();
        // The conditional uses Unity's overloaded bool, so a destroyed object counts as null even
        // though the C# reference is still set.
        Assert.Null(plate ? plate : null);
        Assert.True(van.frontRegPlate.activeSelf);
        Assert.NotNull(front ? front : null);
        // The trigger outlives the fitting by about a second, and only the plate that was fitted
        // is shown on the van.
        Engine.Run(1.1f);
        Assert.Null(front ? front : null);
        Assert.False(van.rearRegPlate.activeSelf);
    }

    [Fact]
    public void AfterASaveFittedPlatesStayOnTheVanAndUnfittedOnesStayLoose()
    {
        Host.StartRestored();
        Inspect();
        var van = GameScene.Van.GetComponent<RusckoRestoration>();
        var rear = TriggerFor(van.rearRegPlate);
        Player.Hold(LoosePlates[0], rear.transform.position);
        Player.Click();
        Engine.Run(1.1f);

        // After the reload only the rear plate is on the van. The front trigger is back to take
        // the one plate still loose, and the inspection service stays gone.
        Host.SaveAndLoad();
        van = GameScene.Van.GetComponent<RusckoRestoration>();
        Assert.True(van.rearRegPlate.activeSelf);
        Assert.False(van.frontRegPlate.activeSelf);
        Assert.NotNull(TriggerFor(van.frontRegPlate));
        Assert.Single(LoosePlates);
        Assert.True(LoosePlates[0].activeSelf);
        Assert.Null(Service);
    }
}
