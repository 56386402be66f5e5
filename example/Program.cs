// The host's part, played by the stand-ins in stubs/: the game builds its scene, the loader calls the
// mod as it does (OnNewGame, OnLoad, OnSave), the engine runs frames, and the player gives input.
using System;
using System.Linq;
using HutongGames.PlayMaker;
using TheRusckoRestorationProject;
using UnityEngine;
using RusckoMod = TheRusckoRestorationProject.TheRusckoRestorationProject;

/// <summary>
/// Plays a scripted session through the mod and prints what it sees at each step. The steps are a
/// new-game load, ordering the van's restoration at the shop, a save and reload that must carry the
/// order over, and picking up the key. Then the restored van's roof rack, mattress, interior lights
/// and seatbelt are tried, and last comes the inspection that yields register plates. Each step
/// sets input or globals through Player, advances time with Engine, then reads objects, machine
/// variables or GUI globals. Every Load rebuilds the scene, so objects found earlier must be found
/// again. Later sections depend on the van restored earlier.
/// </summary>
static class Program
{
    /// <summary>
    /// Holds the instance from the latest Load; OnSave is called on the first instance just before
    /// Load replaces it, so only what that call stores reaches the second.
    /// </summary>
    static RusckoMod mod;

    static void Main()
    {
        Console.WriteLine("== Load (a new game)");
        // A new game runs OnNewGame before OnLoad; the reload later skips OnNewGame.
        Load(newGame: true);
        var service = GameObject.Find("RUSCKORESTORATION").GetComponent<FleetariRusckoService>();
        Console.WriteLine("Poster and order service in the shop: " + (service != null)
            + "; inspection service: " + (GameObject.Find("RUSCKOINSPECTION").GetComponent<LindellInspectionService>() != null)
            + "; gauge materials: " + RusckoMod.gaugeMaterialDictionary.Count + "; Fleetari's key shown: " + service.rusckoKey.activeSelf);
        // SendEvent enters State 2 at once, and the nest is read with no frame passing in between.
        GameScene.WaspHive.SendEvent("KILL");
        Console.WriteLine("Wasps killed, nest shown: " + GameScene.Van.transform.Find("WaspHive/Nest").gameObject.activeSelf);

        Console.WriteLine("== The restoration order");
        // The conditions the order is tried under: the van's key held, 5000 MK, day 3, and the van
        // parked in the shop yard.
        Player.VanKey = 1;
        Player.Money = 5000f;
        Player.Day = 3;
        Player.DriveVanTo(GameScene.ShopYard);
        // Looks at the poster from one unit along its up direction; the 0.2 s run lets per-frame
        // code see that aim before Show reads the interaction text.
        Player.AimAtFace(GameObject.Find("RUSCKORESTORATION").transform.GetChild(0).gameObject, 1f);
        Engine.Run(0.2f);
        Show("Van in the yard, key in hand, poster aimed at");
        // The same click is tried at 5000 MK and again at 40000 MK, to show how the order depends
        // on money.
        Player.Click();
        Show("Clicked with too little money; ordered: " + service.fleetariOrdered);
        Player.Money = 40000f;
        Player.Click();
        Engine.Run(0.5f);
        Show("Clicked with 40000 MK; ordered: " + service.fleetariOrdered + ", due day " + service.fleetariDay
            + ", Ferndale key " + FsmVariables.GlobalVariables.FindFsmInt("PlayerKeyFerndale").Value);
        // Puts the eyes at VanHome looking at the yard, then calls the order. As built, CALL leads
        // to Ferndale call and then to Ferndale wait, whose GetDistance measures from the order at
        // (1500, 4, 700) to the eyes at (1556, 3.8, 733): the root of 56² + 0.2² + 33², about 65.
        Player.Aim(GameScene.VanHome, GameScene.ShopYard);
        GameScene.Order.SendEvent("CALL");
        Console.WriteLine("Far from the shop, the order's state " + GameScene.Order.ActiveStateName + " reads distance "
            + GameScene.Order.FsmVariables.FindFsmFloat("Distance").Value);
        // Fleetari inactive and the day set to 2, then 1.1 s of frames; the next line shows
        // whether the van was restored anyway.
        GameScene.Fleetari.SetActive(false);
        Player.Day = 2;
        Engine.Run(1.1f);
        Console.WriteLine("Due day with Fleetari away; restored: " + (GameScene.Van.GetComponent<RusckoRestoration>() != null));

        // Load rebuilds everything and GlobalDay starts again at 1 with Fleetari active, so the
        // day is set to 3 afterwards.
        mod.OnSave();
        Load(newGame: false);
        Player.Day = 3;
        Engine.Run(1.1f);
        // Found again, since the earlier reference belongs to the replaced scene.
        service = GameObject.Find("RUSCKORESTORATION").GetComponent<FleetariRusckoService>();
        Console.WriteLine("Saved, loaded, a day later with Fleetari back; restored: " + (GameScene.Van.GetComponent<RusckoRestoration>() != null)
            + ", phone RepairReady: " + GameScene.Phone.FsmVariables.GetFsmBool("RepairReady").Value);
        Player.AimAt(service.rusckoKey, new Vector3(0, 0.5f, 0.5f));
        Show("Key aimed at");
        // Use presses the Use button, down only in the next frame, and runs that frame; one more
        // frame passes before the checks.
        Player.Use();
        Engine.Frame();
        Console.WriteLine("Key picked up; service left: " + (GameObject.Find("RUSCKORESTORATION").GetComponent<FleetariRusckoService>() != null)
            + ", ignition back: " + GameScene.Van.transform.Find("LOD/Dashboard/Knobs/Ignition").gameObject.activeSelf);
        // The printed shift time, steering angle and power multiplier start at the scene's 0.5, 30
        // and 1, so other values come from the mod.
        var drivetrain = GameScene.Van.GetComponent<Drivetrain>();
        drivetrain.gear = 2;
        drivetrain.rpm = 2000f;
        Engine.Run(0.2f);
        Console.WriteLine("Restored van: new body part " + GameScene.Van.transform.Find("PIVOT/ruscko_body/RusckoBody(Clone)").name
            + ", shift time " + drivetrain.shiftTime + ", front steering " + GameScene.Van.GetComponent<Axles>().frontAxle.leftWheel.maxSteeringAngle
            + ", power in 2nd gear at 2000 rpm " + drivetrain.powerMultiplier);

        Console.WriteLine("== The restored van's parts");
        Player.DriveVanTo(GameScene.VanHome);
        var van = GameScene.Van.GetComponent<RusckoRestoration>();
        var rack = van.roofRack.GetComponent<RoofRackMagnet>();
        // Hold puts the rack on the Wheel layer at its fitting point for 0.1 s; Click then tries
        // to fit it, and Drop returns it to the Parts layer.
        Player.Hold(van.roofRack, rack.FittingPoint.transform.position);
        Console.WriteLine("Rack held at the roof, GUIassemble: " + Player.Gui("GUIassemble"));
        Player.Click();
        Player.Drop(van.roofRack);
        Player.AimAt(van.roofRack, new Vector3(0, 0.5f, 0));
        Console.WriteLine("Rack fitted: " + rack.isFitted + ", aimed at, GUIdisassemble: " + Player.Gui("GUIdisassemble"));
        // Button 1 is the right click; the tag and Rigidbody mass show what it changed.
        Player.Click(1);
        Console.WriteLine("Right click; fitted: " + rack.isFitted + ", tag " + van.roofRack.tag + ", mass " + van.roofRack.GetComponent<Rigidbody>().mass);
        var mattress = van.rolledMattress.GetComponent<MattressMagnet>();
        Player.Hold(van.rolledMattress, mattress.FittingPoint.transform.position);
        Player.Click();
        Player.Drop(van.rolledMattress);
        Console.WriteLine("Mattress fitted: " + mattress.isFitted + ", van's mattress and sleep shown: " + mattress.sleepObject.activeSelf);
        // The mattress is aimed at from 0.4 above its fitting point before the right click.
        Player.AimAt(mattress.FittingPoint, new Vector3(0, 0.4f, 0));
        Player.Click(1);
        Console.WriteLine("Right click; fitted: " + mattress.isFitted + ", mass " + van.rolledMattress.GetComponent<Rigidbody>().mass);

        // Each interior light is paired with its door handle and read with the door open, then
        // closed, after a left click and after two right clicks.
        foreach (var (light, door) in new[] { (van.frontInteriorLight, "DriverDoors/doorl/door/Handle"), (van.rearInteriorLight, "RearDoor/doorear/door/Handle") })
        {
            Player.AimAt(light, new Vector3(0, -0.4f, 0));
            Player.OpenDoor(door, true);
            ShowLight(light, "door open");
            Player.OpenDoor(door, false);
            ShowLight(light, "door closed");
            Player.Click(0);
            ShowLight(light, "left click");
            Player.Click(1);
            Player.Click(1);
            ShowLight(light, "right click twice");
        }

        var belt = GameScene.Van.transform.Find("LOD/ruscko_interior/RusckoSeatbelts(Clone)").gameObject;
        var seatbelts = FsmVariables.GlobalVariables.FindFsmBool("PlayerSeatbeltsOn");
        Player.SitInDriverSeat();
        Player.AimAt(belt, new Vector3(0.3f, 0.3f, -0.3f));
        Show("Seated, belt aimed at");
        // Each click gets an extra frame before the belt global and the head pivot's breakForce,
        // 300 as built, are read.
        Player.Click();
        Engine.Frame();
        Show("Clicked; belt on " + seatbelts.Value + ", joint " + GameScene.Van.transform.Find("LOD/DriverHeadPivot").GetComponent<ConfigurableJoint>().breakForce);
        Player.Click();
        Engine.Frame();
        Show("Clicked; belt on " + seatbelts.Value);
        Player.Click();
        Player.LeaveSeat();
        // The closed belt is the belt object's second child.
        Console.WriteLine("Fastened, then left the seat; closed belt shown: " + belt.transform.GetChild(1).gameObject.activeSelf);

        Console.WriteLine("== The inspection and the register plates");
        var inspection = GameObject.Find("RUSCKOINSPECTION");
        var process = GameObject.Find("INSPECTION").transform.Find("Functions/InspectionProcess").gameObject;
        Player.Money = 300f;
        Player.DriveVanTo(GameScene.InspectionPlatform);
        Player.AimAtFace(inspection.transform.GetChild(0).gameObject, 1f);
        Engine.Run(0.2f);
        Show("Van on the platform, poster aimed at");
        Player.Click();
        Show("Clicked short of money");
        // The frame after raising the money lets per-frame code refresh the text before Show.
        Player.Money = 400f;
        Engine.Frame();
        Show("With 400 MK");
        Player.Click();
        Console.WriteLine("Clicked; money " + Player.Money + ", normal inspection on: " + process.activeSelf);
        // 3.5 s outlasts the officer's 3 s Wait in Inspect, so an inspection the mod started by
        // GLOBALEVENT has reached Get results.
        Engine.Run(3.5f);
        // FindObjectsOfTypeAll also returns inactive objects, so the plates are found whether
        // shown or not.
        var plates = Resources.FindObjectsOfTypeAll<GameObject>().Where(o => o.name == "Register Plate(Clone)").ToArray();
        Show("The officer's results; loose plates shown: " + plates.All(p => p.activeSelf));
        Engine.Run(10f);
        Console.WriteLine("10 s later; normal inspection on: " + process.activeSelf + ", service left: " + (inspection.GetComponent<LindellInspectionService>() != null));
        // Only active triggers; the i-th loose plate is held in the i-th trigger.
        var triggers = GameScene.Van.GetComponentsInChildren<PlateMagnet>(false);
        for (int i = 0; i < triggers.Length; i++)
        {
            Player.Hold(plates[i], triggers[i].transform.position);
            Console.Write("Plate held in its trigger, GUIassemble: " + Player.Gui("GUIassemble"));
            Player.Click();
            // A destroyed Unity object compares equal to null, so false means the plate or trigger
            // is gone.
            Engine.Run(1.1f);
            Console.WriteLine("; clicked, loose plate left: " + (plates[i] != null) + ", trigger left: " + (triggers[i] != null));
        }
        Console.WriteLine("Plates on the van: front " + van.frontRegPlate.activeSelf + ", rear " + van.rearRegPlate.activeSelf);
    }

    /// <summary>
    /// Runs one frame, then prints the interaction text, whether the light's second child is shown
    /// and the _Intensity of its third shared material.
    /// </summary>
    static void ShowLight(GameObject light, string step)
    {
        Engine.Frame();
        Console.WriteLine((light == GameScene.Van.GetComponent<RusckoRestoration>().frontInteriorLight ? "Front light, " : "Rear light, ") + step + ": \"" + Player.Interaction + "\", lit " + light.transform.GetChild(1).gameObject.activeSelf
            + ", _Intensity " + light.GetComponent<MeshRenderer>().sharedMaterials[2].GetFloat("_Intensity"));
    }

    /// <summary>
    /// Build replaces the scene, then a new mod instance gets OnNewGame (new game only) and OnLoad,
    /// and 0.5 s of frames follow.
    /// </summary>
    static void Load(bool newGame)
    {
        GameScene.Build();
        mod = new RusckoMod();
        if (newGame) mod.OnNewGame();
        mod.OnLoad();
        Engine.Run(0.5f);
    }

    static void Show(string step)
    {
        Console.WriteLine(step + ": \"" + Player.Interaction + "\", subtitle \"" + Player.Subtitle + "\", money " + Player.Money);
    }
}
