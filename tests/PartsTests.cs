/*
 * Checks the parts of the restored van. The roof rack and the rolled mattress fit when held at
 * their FittingPoint and the player clicks, and come off with a right click. The interior lights
 * step through ON, DOOR OPEN and OFF, with the door handles lighting them in DOOR OPEN. The
 * driver's seatbelt can only be used while seated, and it sets the head joint's break limits.
 * Every test starts from StartRestored, since these parts belong to the restored van.
 */
using HutongGames.PlayMaker;
using TheRusckoRestorationProject;
using UnityEngine;
using Xunit;

public class PartsTests
{
    /// <summary>
    /// RusckoRestoration exists only on a restored van, so this is null after a plain new game.
    /// </summary>
    static RusckoRestoration Van => GameScene.Van.GetComponent<RusckoRestoration>();
    /// <summary>
    /// Gives the offset above (or, when negative, below) a target at which the player aims.
    /// </summary>
    static Vector3 Above(float height) { return new Vector3(0, height, 0); }

    [Fact]
    public void TheRoofRackFitsWhenHeldAtItsPointAndComesOffWithARightClick()
    {
        Host.StartRestored();
        var rack = Van.roofRack;
        var magnet = rack.GetComponent<RoofRackMagnet>();
        // The rack starts where the default save places it, compared in text form.
        Assert.Equal(new SaveData().rackPosition.ToString(), rack.transform.position.ToString());

        // Fitting needs the part held at the point. The fitted rack is parented to the
        // FittingPoint, untagged and has no Rigidbody, so it moves with the van and cannot be
        // picked up as a part.
        Player.Hold(rack, magnet.FittingPoint.transform.position);
        Assert.True(Player.Gui("GUIassemble"));
        Player.Click();
        Player.Drop(rack);
        Assert.True(magnet.isFitted);
        Assert.Equal(magnet.FittingPoint.transform, rack.transform.parent);
        Assert.Equal("Untagged", rack.tag);
        Assert.Null(rack.GetComponent<Rigidbody>());
        Assert.True(magnet.Sound.isPlaying);

        Engine.Run(1f);
        Player.AimAt(rack, Above(0.5f));
        Assert.True(Player.Gui("GUIdisassemble"));
        // A right click reverses the fitting: the rack is unparented, tagged PART again and gets a
        // new Rigidbody of mass 25 with continuous collision detection.
        Player.Click(1);
        Assert.False(magnet.isFitted);
        Assert.Null(rack.transform.parent);
        Assert.Equal("PART", rack.tag);
        Assert.Equal((25f, CollisionDetectionMode.Continuous), (rack.GetComponent<Rigidbody>().mass, rack.GetComponent<Rigidbody>().collisionDetectionMode));
    }

    [Fact]
    public void APartNotHeldIsNotFitted()
    {
        Host.StartRestored();
        var rack = Van.roofRack.GetComponent<RoofRackMagnet>();
        var roll = Van.rolledMattress.GetComponent<MattressMagnet>();
        // Both parts are placed exactly at their points without being held, so neither prompt
        // shows and the click fits nothing.
        rack.transform.position = rack.FittingPoint.transform.position;
        roll.transform.position = roll.FittingPoint.transform.position;
        Engine.Run(0.1f);
        Assert.False(Player.Gui("GUIassemble"));
        Player.Click();
        Assert.False(rack.isFitted);
        Assert.False(roll.isFitted);
    }

    [Fact]
    public void TheMattressFitsInTheVanAndComesOffUnlessTheSleepPromptShows()
    {
        Host.StartRestored();
        var roll = Van.rolledMattress;
        var magnet = roll.GetComponent<MattressMagnet>();
        Player.Hold(roll, magnet.FittingPoint.transform.position);
        Player.Click();
        Player.Drop(roll);
        Assert.True(magnet.isFitted);
        // The loose roll's mesh is hidden and the van's own mattress model and Sleep object are
        // shown instead.
        Assert.False(roll.GetComponent<MeshRenderer>().enabled);
        Assert.True(GameScene.Van.transform.Find("LOD/ruscko_matress").gameObject.activeSelf);
        Assert.True(GameScene.Van.transform.Find("LOD/Sleep").gameObject.activeSelf);

        Engine.Run(1f);
        Player.AimAt(magnet.FittingPoint, Above(0.4f));
        // With the sleep prompt showing, a right click is taken as sleeping and leaves the
        // mattress fitted.
        FsmVariables.GlobalVariables.FindFsmString("GUIinteraction").Value = "SLEEP";
        Player.Click(1);
        Assert.True(magnet.isFitted);

        FsmVariables.GlobalVariables.FindFsmString("GUIinteraction").Value = "";
        // After the prompt is cleared, one frame passes before the disassemble prompt returns.
        Engine.Frame();
        Assert.True(Player.Gui("GUIdisassemble"));
        Player.Click(1);
        Assert.False(magnet.isFitted);
        Assert.True(roll.GetComponent<MeshRenderer>().enabled);
        // The removed roll reappears at the fitting point as a loose part with mass 5, and the
        // van's mattress and Sleep object are hidden again.
        Assert.Equal(magnet.FittingPoint.transform.position.ToString(), roll.transform.position.ToString());
        Assert.Equal(5f, roll.GetComponent<Rigidbody>().mass);
        Assert.False(GameScene.Van.transform.Find("LOD/ruscko_matress").gameObject.activeSelf);
        Assert.False(GameScene.Van.transform.Find("LOD/Sleep").gameObject.activeSelf);
    }

    [Fact]
    public void TheInteriorLightsSwitchBetweenOnDoorOpenAndOff()
    {
        Host.StartRestored();
        var light = Van.frontInteriorLight;
        var sound = light.GetComponent<AudioSource>();
        // The glow material's _Intensity is 1.5 while the light is lit and 0 while it is dark.
        var glow = light.GetComponent<MeshRenderer>().sharedMaterials[2];
        Player.AimAt(light, Above(-0.4f));
        Assert.True(Player.Gui("GUIuse"));
        // The starred item is the current state. The default save gives state 1, DOOR OPEN, where
        // the light follows the driver's door.
        Assert.Equal(" ON | *DOOR OPEN* | OFF ", Player.Interaction);
        Assert.False(light.transform.GetChild(1).gameObject.activeSelf);
        Player.OpenDoor("DriverDoors/doorr/door/Handle", true);
        Assert.True(light.transform.GetChild(1).gameObject.activeSelf);
        Assert.Equal(1.5f, glow.GetFloat("_Intensity"));
        Player.OpenDoor("DriverDoors/doorr/door/Handle", false);
        Assert.Equal(0f, glow.GetFloat("_Intensity"));

        // A left click steps one state toward ON and a right click one toward OFF. From DOOR OPEN:
        // left gives ON (0), then two rights give DOOR OPEN (1) and OFF (2).
        Player.Click(0);
        Engine.Frame();
        Assert.Equal(" *ON* | DOOR OPEN | OFF ", Player.Interaction);
        Assert.True(sound.isPlaying);
        Assert.Equal(1.5f, glow.GetFloat("_Intensity"));
        Player.Click(1);
        Player.Click(1);
        Engine.Frame();
        Assert.Equal(" ON | DOOR OPEN | *OFF* ", Player.Interaction);
        Assert.False(light.transform.GetChild(1).gameObject.activeSelf);

        var rear = Van.rearInteriorLight;
        // The rear door lights only the rear light, and the front light in OFF stays dark.
        Player.OpenDoor("RearDoor/doorear/door/Handle", true);
        Assert.True(rear.transform.GetChild(1).gameObject.activeSelf);
        Assert.False(light.transform.GetChild(1).gameObject.activeSelf);
    }

    [Fact]
    public void TheLightSwitchsEndsNeitherMoveNorSound()
    {
        // Starting at ON (0), a left click stays at 0 and plays no sound.
        Host.StartRestored(new SaveData { frontInteriorLightState = 0 });
        var light = Van.frontInteriorLight;
        var component = light.GetComponent<RusckoInteriorLight>();
        Player.AimAt(light, Above(-0.4f));
        Player.Click(0);
        Assert.Equal(0, component.lightState);
        Assert.False(light.GetComponent<AudioSource>().isPlaying);

        Player.Click(1);
        Player.Click(1);
        // The wait lets the sound of the two earlier clicks end. The third right click then leaves
        // OFF (2) unchanged and plays nothing.
        Engine.Run(0.5f);
        Player.Click(1);
        Assert.Equal(2, component.lightState);
        Assert.False(light.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void TheSeatbeltFastensAndOpensWhileSeatedAndOpensWhenTheDriverLeaves()
    {
        Host.StartRestored();
        var belt = GameScene.Van.transform.Find("LOD/ruscko_interior/RusckoSeatbelts(Clone)").gameObject;
        var joint = GameScene.Van.transform.Find("LOD/DriverHeadPivot").GetComponent<ConfigurableJoint>();
        var seatbeltsOn = FsmVariables.GlobalVariables.FindFsmBool("PlayerSeatbeltsOn");
        // While not seated, the belt gives no prompt and a click does not fasten it.
        Player.AimAt(belt, new Vector3(0.3f, 0.3f, -0.3f));
        Assert.False(Player.Gui("GUIuse"));
        Player.Click();
        Assert.False(seatbeltsOn.Value);

        Player.SitInDriverSeat();
        Player.AimAt(belt, new Vector3(0.3f, 0.3f, -0.3f));
        Assert.Equal(" Fasten seatbelt ", Player.Interaction);
        Player.Click();
        Assert.True(seatbeltsOn.Value);
        Assert.Equal((false, true), (belt.transform.GetChild(0).gameObject.activeSelf, belt.transform.GetChild(1).gameObject.activeSelf));
        // Fastening raises the driver head joint's break force and torque to 600. Unbuckling sets
        // them to 300.
        Assert.Equal((600f, 600f), (joint.breakForce, joint.breakTorque));
        Assert.True(belt.GetComponent<AudioSource>().isPlaying);
        Engine.Frame();
        Assert.Equal(" Unbuckle seatbelt ", Player.Interaction);
        Player.Click();
        Assert.False(seatbeltsOn.Value);
        Assert.Equal((300f, 300f), (joint.breakForce, joint.breakTorque));

        // The belt is fastened again, so leaving the seat must unbuckle it: the open model shows,
        // the flag clears and the limits return to 300.
        Player.Click();
        Player.LeaveSeat();
        Assert.Equal((true, false), (belt.transform.GetChild(0).gameObject.activeSelf, belt.transform.GetChild(1).gameObject.activeSelf));
        Assert.False(seatbeltsOn.Value);
        Assert.Equal((300f, 300f), (joint.breakForce, joint.breakTorque));
        Player.SitInDriverSeat();
        Player.AimAt(belt, new Vector3(0.3f, 0.3f, -0.3f));
        Assert.Equal(" Fasten seatbelt ", Player.Interaction);
    }
}
