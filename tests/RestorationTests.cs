/*
 * Starts a restored game and checks the van as the tests see it: stock meshes under each listed
 * path keep their renderer but have it disabled, with a replacement clone attached beneath them.
 * It also checks that materials and gauge textures are swapped, that drivetrain, axle and starter
 * values are changed, and that the starter reaches Running. A theory checks the power multiplier
 * for given gear and rpm pairs.
 */
using System.Linq;
using HutongGames.PlayMaker;
using TheRusckoRestorationProject;
using UnityEngine;
using Xunit;
using RusckoMod = TheRusckoRestorationProject.TheRusckoRestorationProject;

public class RestorationTests
{
    static Transform Van => GameScene.Van.transform;
    /// <summary>
    /// Unity appends " (Instance)" to material names once a material is instanced, so the suffix is
    /// stripped to compare plain names either way.
    /// </summary>
    static string[] Materials(string path) { return Van.Find(path).GetComponent<MeshRenderer>().sharedMaterials.Select(m => m.name.Replace(" (Instance)", "")).ToArray(); }

    [Fact]
    public void TheRestoredVanHasItsNewPartsLooksAndHandling()
    {
        Host.StartRestored();
        // Each pair names a stock mesh path and the prefab whose "(Clone)" must sit as that mesh's
        // child.
        foreach (var (path, part) in new[] { ("FuelFiller/OpenCap/fuel_filler_cap", "RusckoFuelCap"), ("LOD/ruscko_dash", "RusckoDashboard"),
            ("wheelRR/tire/hubcap 2", "RusckoHubcap"), ("PIVOT/ruscko_body", "RusckoBody"), ("RearDoor/doorear/door", "RusckoRearDoor") })
        {
            Assert.False(Van.Find(path).GetComponent<MeshRenderer>().enabled);
            Assert.NotNull(Van.Find(path + "/" + part + "(Clone)"));
        }
        // The front right stock hubcap is removed outright, and its replacement's name carries
        // "(Clone)" twice because it was instantiated from an object that was already a clone.
        Assert.Null(Van.Find("wheelFR/tire/hubcap"));
        Assert.NotNull(Van.Find("wheelFR/tire/RusckoHubcap(Clone)(Clone)"));
        Assert.False(Van.Find("LOD/Dashboard/GearLever/Vibration").GetComponent<PlayMakerFSM>().enabled);
        Assert.False(Van.Find("LOD/Dashboard/GearLever/Vibration").GetComponent<Animation>().enabled);
        Assert.False(Van.Find("PIVOT/ruscko_roof_shelf").gameObject.activeSelf);
        // Transform.Find is case-sensitive, so both spellings of the shelf path are checked
        // separately.
        Assert.False(Van.Find("PIVOT/ruscko_roof_Shelf").gameObject.activeSelf);

        Assert.StartsWith("RusckoParts", Van.Find("PIVOT/ruscko_parts").GetComponent<MeshFilter>().sharedMesh.name);
        Assert.Equal(new[] { "RusckoBody", "RusckoLights", "RusckoChrome" }, Materials("PIVOT/ruscko_body"));
        Assert.Equal(new[] { "RusckoAtlas", "ruscko_gauges", "ruscko_gauges_lit" }, Materials("LOD/ruscko_dash"));
        Assert.Equal(new[] { "RusckoInterior" }, Materials("LOD/ruscko_interior"));
        Assert.Equal(new[] { "RusckoMattress" }, Materials("LOD/ruscko_matress"));
        var gauges = RusckoMod.gaugeMaterialDictionary;
        Assert.Equal("RusckoGaugeTexture", gauges["ruscko_gauges"].GetTexture("_MainTex").name);
        Assert.Equal("RusckoGaugeTexture_emit", gauges["ruscko_gauges_lit"].GetTexture("_EmissionMap").name);

        Assert.Equal(0.2f, GameScene.Van.GetComponent<Drivetrain>().shiftTime);
        var axles = GameScene.Van.GetComponent<Axles>();
        Assert.All(new[] { axles.frontAxle.leftWheel, axles.rearAxle.rightWheel }, w => Assert.Equal((2100f, 2100f, 0.9f), (w.bumpRate, w.reboundRate, w.gripMaterial)));
        Assert.Equal(33f, axles.frontAxle.rightWheel.maxSteeringAngle);
        Assert.Equal(30f, axles.rearAxle.leftWheel.maxSteeringAngle);
        Assert.Equal(0f, GameScene.Starter.FsmVariables.FindFsmFloat("StartTime").Value);
        // The order matters: IGNITION must be sent before START, and with StartTime at zero and
        // this action disabled the starter must land directly in Running.
        Assert.False(GameScene.Starter.FsmStates[2].Actions[3].Enabled);
        GameScene.Starter.SendEvent("IGNITION");
        GameScene.Starter.SendEvent("START");
        Assert.Equal("Running", GameScene.Starter.ActiveStateName);
    }

    /// <summary>
    /// Each row gives gear, rpm and the expected multiplier, compared to three decimal places.
    /// </summary>
    [Theory]
    [InlineData(0, 2000f, 1.4f)]
    [InlineData(2, 5000f, 1f)]
    [InlineData(5, 2000f, 1.1f)]
    [InlineData(3, 2000f, 1f)]
    public void ThePowerMultiplierFollowsTheGearAndRpm(int gear, float rpm, float multiplier)
    {
        Host.StartRestored();
        var drivetrain = GameScene.Van.GetComponent<Drivetrain>();
        drivetrain.gear = gear;
        drivetrain.rpm = rpm;
        // The multiplier is read only after the engine has been run for 0.2, so the setup above
        // has been applied to it.
        Engine.Run(0.2f);
        Assert.Equal(multiplier, drivetrain.powerMultiplier, 3);
    }
}
