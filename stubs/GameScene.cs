// Stand-in for the game's scene and its player controller, not the real game: builds the objects,
// state machines and globals that the mod finds by name, with the game's own logic the mod relies
// on, and plays the player's input (aim, click, Use, hold a part, sit, drive, money, day).
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

/// <summary>
/// Builds a fresh scene on each Build. It resets the engine, the material cache, the input and the
/// audio groups, then declares the globals the mod reads. It then creates the player with a camera,
/// the shop with Fleetari's order and register machines, the phone, the inspection officer, and the
/// van with its parts, doors, starter and wasp hive, and runs one frame. Obj finds or creates each
/// object along a slash path, so objects the mod looks up by path exist. Player turns scripted acts
/// such as aiming, clicking, holding parts, sitting, driving and setting money or the day into
/// scene changes, and advances time after each one.
/// </summary>
public static class GameScene
{
    public static readonly Vector3 VanHome = new Vector3(1556f, 3.8f, 733f);
    public static readonly Vector3 ShopYard = new Vector3(1496f, 3.8f, 702f);
    public static readonly Vector3 InspectionPlatform = new Vector3(-1527.8f, 3.8f, 1262f);

    public static GameObject Van, RepairShop, Fleetari, Officer, Body, Seat;
    public static PlayMakerFSM Order, Register, Phone, OfficerFsm, WaspHive, Starter;
    public static AudioSource FleetariSpeech;
    static readonly Dictionary<string, Material> materials = new Dictionary<string, Material>();

    /// <summary>A fresh scene, its machines started, as the game has it when the loader calls the mod.</summary>
    public static void Build()
    {
        Engine.Reset();
        materials.Clear();
        cInput.Clear();
        MasterAudio.Clear();
        var globals = PlayMakerGlobals.Instance.Variables;
        globals.Add<FsmInt>("GlobalDay").Value = 1;
        globals.Add<FsmFloat>("PlayerMoney");
        foreach (var name in new[] { "PlayerKeyRuscko", "PlayerKeyFerndale" }) globals.Add<FsmInt>(name);
        foreach (var name in new[] { "PlayerSeatbeltsOn", "GUIuse", "GUIbuy", "GUIassemble", "GUIdisassemble" }) globals.Add<FsmBool>(name);
        foreach (var name in new[] { "GUIinteraction", "GUIsubtitle" }) globals.Add<FsmString>(name);

        Body = new GameObject("PLAYER");
        Body.transform.position = new Vector3(1550f, 4f, 730f);
        var eyes = Obj(Body, "FPSCamera", new Vector3(0, 1.7f, 0));
        eyes.tag = "MainCamera";
        eyes.AddComponent<Camera>();

        BuildRepairShop(eyes);
        Phone = Fsm(Obj(null, "YARD/Building/LIVINGROOM/Telephone/Logic/PhoneLogic"), "Ring");
        Phone.FsmVariables.Add<FsmBool>("RepairReady");
        Phone.AddState("Idle");
        BuildInspection();
        BuildVan();
        Engine.Frame();
    }

    static void BuildRepairShop(GameObject eyes)
    {
        RepairShop = Obj(null, "REPAIRSHOP", new Vector3(1500f, 4f, 700f));
        Fleetari = Obj(RepairShop, "LOD/Office/Fleetari", new Vector3(6f, 0f, 6f));
        Fsm(Fleetari, "Speak").AddState("Idle");
        Obj(Fleetari, "Brochure", new Vector3(0.5f, 0.7f, 0.3f));
        FleetariSpeech = Obj(Fleetari, "Speech", new Vector3(0, 1.6f, 0)).AddComponent<AudioSource>();
        FleetariSpeech.clip = new AudioClip { name = "fleetari_talk", length = 20f };
        MasterAudio.AddToGroup("Fleetari", FleetariSpeech);

        // The shop's order measures how far the player is, in each state that waits on him.
        Order = Fsm(Obj(RepairShop, "Order"), "Order");
        var distance = Order.FsmVariables.Add<FsmFloat>("Distance");
        var normalOrder = Order.FsmVariables.Add<FsmBool>("_Order");
        Func<GetDistance> measure = () => new GetDistance { gameObject = Order.gameObject, target = eyes, storeResult = distance };
        Func<SetBoolValue> noOrder = () => new SetBoolValue { boolVariable = normalOrder, boolValue = false };
        Order.AddState("Wait for work", noOrder(), measure()).On("CALL", "Ferndale call");
        Order.AddState("Ferndale call", measure()).On("FINISHED", "Ferndale wait");
        Order.AddState("Ferndale wait", noOrder(), measure()).On("SLEEP", "Wait sleep");
        Order.AddState("Wait sleep", noOrder(), new Wait { time = new FsmFloat() }, measure()).On("WAKE", "Wait for work");

        // The register takes the total when the player's money covers it.
        Register = Fsm(Obj(RepairShop, "LOD/Store/ShopCashRegister/Register"), "Data");
        var total = Register.FsmVariables.Add<FsmFloat>("Total");
        var money = FsmVariables.GlobalVariables.FindFsmFloat("PlayerMoney");
        Register.AddState("Wait").On("PURCHASE", "Check money");
        Register.AddState("Check money", new FloatCompare { float1 = money, float2 = total, lessThan = "NO MONEY", equal = "PAY", greaterThan = "PAY" })
            .On("PAY", "Purchase").On("NO MONEY", "No money");
        Register.AddState("Purchase", new FloatSubtract { floatVariable = money, subtract = total }).On("FINISHED", "Reset order");
        Register.AddState("No money").On("FINISHED", "Reset order");
        Register.AddState("Reset order", new SetFloatValue { floatVariable = total, floatValue = 0f }).On("FINISHED", "Wait");
    }

    static void BuildInspection()
    {
        // The officer inspects the car for a while, then gives the results.
        var inspection = Obj(null, "INSPECTION", new Vector3(-1535f, 8f, 1261f));
        Officer = Obj(inspection, "LOD/Officer", new Vector3(-3f, -4f, 0f));
        OfficerFsm = Fsm(Obj(Officer, "Lindell"), "Inspection");
        var results = OfficerFsm.FsmVariables.Add<FsmBool>("Results");
        OfficerFsm.AddState("Idle");
        OfficerFsm.AddState("Inspect", new Wait { time = new FsmFloat { Value = 3f } }).On("FINISHED", "Get results");
        OfficerFsm.AddState("Get results", new SetBoolValue { boolVariable = results, boolValue = true }).On("FINISHED", "Idle");
        OfficerFsm.AddGlobalTransition("GLOBALEVENT", "Inspect");
        Obj(inspection, "Functions/InspectionProcess");
        Obj(inspection, "Functions/Order");
    }

    static void BuildVan()
    {
        Van = Obj(null, "RCO_RUSCKO12(270)", VanHome);
        Van.AddComponent<Drivetrain>();
        Obj(Van, "LOD", new Vector3(0, 0.85f, 0));
        Obj(Van, "PIVOT", new Vector3(0, 1.3f, 0)).transform.localEulerAngles = new Vector3(270f, 0, 0);
        var parts = new[]
        {
            "FuelFiller/OpenCap/fuel_filler_cap:fuel_filler_cap2:ruscko_paint", "LOD/ruscko_interior 1:ruscko_fuel_hole:ATLAS_MOTOR",
            "LOD/Dashboard/Steering/RusckoSteeringPivot/steering:ruscko_steering:ATLAS_MOTOR", "DriverDoors/doorl/door:ruscko_door_left:ruscko_paint",
            "DriverDoors/doorl/door/opener/mesh:ruscko_door_parts:ruscko_chrome", "DriverDoors/doorr/door:ruscko_door_right:ruscko_paint",
            "wheelFL/tire:ruscko_tire:rubber", "wheelFL/tire/hubcap:ruscko_rim_hubcap:ruscko_chrome", "wheelFL/rim:ruscko_rim:ruscko_chrome",
            "wheelFR/tire:ruscko_tire:rubber", "wheelFR/tire/hubcap:ruscko_rim_hubcap:ruscko_chrome", "wheelRL/tire:ruscko_tire:rubber",
            "wheelRL/tire/hubcap 1:ruscko_rim_hubcap:ruscko_chrome", "wheelRR/tire:ruscko_tire:rubber", "wheelRR/tire/hubcap 2:ruscko_rim_hubcap:ruscko_chrome",
            "RearDoor/doorear/door:ruscko_door_rear:ruscko_paint", "RearDoor/doorear/door/parts:ruscko_door_rear_parts:ruscko_chrome,ATLAS_MOTOR",
            "LOD/ruscko_dash:ruscko_dash:ATLAS_MOTOR,ruscko_gauges,ruscko_gauges_lit", "PIVOT/ruscko_body:ruscko_body:ruscko_paint,ruscko_lights,ruscko_chrome",
            "PIVOT/ruscko_parts:ruscko_parts:ruscko_chrome,ATLAS_MOTOR", "PIVOT/ruscko_roof_shelf:ruscko_roof_shelf:ruscko_paint",
            "PIVOT/ruscko_roof_Shelf:ruscko_roof_shelf:ruscko_paint", "PIVOT/wipers/tap:ruscko_wiper_tap:ruscko_chrome", "PIVOT/wipers/rod:ruscko_wiper_rod:ruscko_chrome",
            "LOD/ruscko_matress:ruscko_matress:fabric_mattress", "LOD/ruscko_interior:ruscko_interior:ruscko_interior",
        };
        foreach (var part in parts.Select(p => p.Split(':')))
        {
            var gameObject = Obj(Van, part[0]);
            gameObject.AddComponent<MeshFilter>().mesh = new Mesh { name = part[1] };
            gameObject.AddComponent<MeshRenderer>().sharedMaterials = part[2].Split(',').Select(Material).ToArray();
        }
        Van.transform.Find("LOD/ruscko_interior").localPosition = new Vector3(-0.4f, 0.3f, 0.5f);
        var wheels = new[] { "wheelFL", "wheelFR", "wheelRL", "wheelRR" }.Select(w => Van.transform.Find(w).gameObject.AddComponent<Wheel>()).ToArray();
        var axles = Van.AddComponent<Axles>();
        axles.frontAxle.leftWheel = wheels[0]; axles.frontAxle.rightWheel = wheels[1];
        axles.rearAxle.leftWheel = wheels[2]; axles.rearAxle.rightWheel = wheels[3];

        var body = Obj(Van, "Colliders/coll1").AddComponent<BoxCollider>();
        body.center = new Vector3(0, 1.1f, 0); body.size = new Vector3(1.8f, 1.6f, 4.2f);
        var roof = Obj(Van, "Colliders/coll5").AddComponent<BoxCollider>();
        roof.center = new Vector3(0, 1.95f, 0); roof.size = new Vector3(1.8f, 0.1f, 3.6f);

        var vibration = Obj(Van, "LOD/Dashboard/GearLever/Vibration");
        Fsm(vibration, "Shake").AddState("Shake");
        vibration.AddComponent<Animation>();
        Obj(Van, "LOD/Dashboard/Knobs/Ignition");
        Obj(Van, "LOD/Sleep");
        var headPivot = Obj(Van, "LOD/DriverHeadPivot", new Vector3(-0.4f, 0.8f, 0.2f));
        headPivot.AddComponent<ConfigurableJoint>().breakForce = 300f;
        Seat = Obj(headPivot, "Head/PlayerSeat", new Vector3(0, -1.6f, 0));
        foreach (var handle in new[] { "DriverDoors/doorl/door/Handle", "DriverDoors/doorr/door/Handle", "RearDoor/doorear/door/Handle" })
        {
            var door = Fsm(Obj(Van, handle), "Use");
            var open = door.FsmVariables.Add<FsmBool>("Open");
            door.AddState("Closed", new SetBoolValue { boolVariable = open, boolValue = false }).On("OPEN", "Open");
            door.AddState("Open", new SetBoolValue { boolVariable = open, boolValue = true }).On("CLOSE", "Closed");
        }

        // The starter cranks for StartTime seconds, then the engine runs.
        var starterObject = Obj(Van, "Starter");
        Fsm(starterObject, "Sound").AddState("Idle");
        Starter = Fsm(starterObject, "Starter");
        var startTime = Starter.FsmVariables.Add<FsmFloat>("StartTime");
        var cranking = Starter.FsmVariables.Add<FsmBool>("Cranking");
        var running = Starter.FsmVariables.Add<FsmBool>("EngineOn");
        startTime.Value = 1.5f;
        Starter.AddState("Off", new SetBoolValue { boolVariable = running }).On("IGNITION", "Ignition");
        Starter.AddState("Ignition").On("START", "Start engine");
        Starter.AddState("Start engine", new SetBoolValue { boolVariable = cranking, boolValue = true }, new SetBoolValue { boolVariable = running },
            new SetFloatValue { floatVariable = Starter.FsmVariables.Add<FsmFloat>("Crank"), floatValue = 1f }, new Wait { time = startTime }).On("FINISHED", "Running");
        Starter.AddState("Running", new SetBoolValue { boolVariable = cranking }, new SetBoolValue { boolVariable = running, boolValue = true });

        // Killing the wasps takes the hive to "State 2".
        var hive = Obj(Van, "WaspHive", new Vector3(0, 0.4f, 1.5f));
        Obj(hive, "Nest");
        WaspHive = Fsm(hive, "Hive");
        var killed = WaspHive.FsmVariables.Add<FsmBool>("WaspHive");
        WaspHive.AddState("State 1").On("KILL", "State 2");
        WaspHive.AddState("State 2", new SetBoolValue { boolVariable = killed, boolValue = true });
    }

    static Material Material(string name)
    {
        if (!materials.ContainsKey(name)) materials[name] = new Material(name);
        return materials[name];
    }

    /// <summary>Finds or makes the objects along the path under parent, the last at the given place.</summary>
    static GameObject Obj(GameObject parent, string path, Vector3 localPosition = default(Vector3))
    {
        var current = parent?.transform;
        foreach (var name in path.Split('/'))
        {
            var next = current?.Find(name);
            if (next == null)
            {
                next = new GameObject(name).transform;
                next.SetParent(current, false);
            }
            current = next;
        }
        if (localPosition.magnitude > 0) current.localPosition = localPosition;
        return current.gameObject;
    }

    static PlayMakerFSM Fsm(GameObject gameObject, string name)
    {
        var fsm = gameObject.AddComponent<PlayMakerFSM>();
        fsm.FsmName = name;
        return fsm;
    }
}

/// <summary>The game's player controller: what the player does, as input to the next frame.</summary>
public static class Player
{
    static Transform Eyes => Camera.main.transform;

    public static float Money { get => Globals.FindFsmFloat("PlayerMoney").Value; set => Globals.FindFsmFloat("PlayerMoney").Value = value; }
    public static int Day { get => Globals.FindFsmInt("GlobalDay").Value; set => Globals.FindFsmInt("GlobalDay").Value = value; }
    public static int VanKey { get => Globals.FindFsmInt("PlayerKeyRuscko").Value; set => Globals.FindFsmInt("PlayerKeyRuscko").Value = value; }
    public static string Interaction => Globals.FindFsmString("GUIinteraction").Value;
    public static string Subtitle => Globals.FindFsmString("GUIsubtitle").Value;
    public static bool Gui(string name) { return Globals.FindFsmBool(name).Value; }

    static FsmVariables Globals => PlayMakerGlobals.Instance.Variables;

    /// <summary>Stands at eye and looks at target, then a frame passes.</summary>
    public static void Aim(Vector3 eye, Vector3 target)
    {
        Eyes.position = eye;
        var look = target - eye;
        Eyes.eulerAngles = new Vector3(-(float)(Math.Asin(look.y / look.magnitude) * 180 / Math.PI), (float)(Math.Atan2(look.x, look.z) * 180 / Math.PI), 0);
        Engine.Frame();
    }

    public static void AimAt(GameObject target, Vector3 offset) { Aim(target.transform.position + offset, target.transform.position); }

    /// <summary>Looks at the face of a flat thing, along its own up direction.</summary>
    public static void AimAtFace(GameObject target, float distance)
    {
        AimAt(target, target.transform.rotation * new Vector3(0, distance, 0));
    }

    public static void Click(int button = 0) { Input.PressMouseButton(button); Engine.Frame(); }
    public static void Use() { cInput.Press("Use"); Engine.Frame(); }

    /// <summary>Holds a part, which the game puts on the "Wheel" layer, and carries it to a place.</summary>
    public static void Hold(GameObject part, Vector3 position)
    {
        part.layer = LayerMask.NameToLayer("Wheel");
        part.transform.position = position;
        Engine.Run(0.1f);
    }

    public static void Drop(GameObject part) { part.layer = LayerMask.NameToLayer("Parts"); }

    public static void SitInDriverSeat()
    {
        GameScene.Body.transform.SetParent(GameScene.Seat.transform, false);
        GameScene.Body.transform.localPosition = Vector3.zero;
        Engine.Run(0.2f);
    }

    public static void LeaveSeat() { GameScene.Body.transform.SetParent(null); Engine.Run(0.2f); }

    public static void DriveVanTo(Vector3 place) { GameScene.Van.transform.position = place; Engine.Run(0.2f); }

    public static void OpenDoor(string handle, bool open)
    {
        GameScene.Van.transform.Find(handle).GetComponent<PlayMakerFSM>().SendEvent(open ? "OPEN" : "CLOSE");
        Engine.Run(0.2f);
    }
}
