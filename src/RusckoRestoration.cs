/*
 * A MonoBehaviour on the van's root object that, in Start, reworks its look and parts from the
 * asset bundle held in TheRusckoRestorationProject.restorationBundle and then retunes its
 * drivetrain, wheels and starter. ApplyRestoration hides listed meshes and parents bundle prefabs
 * under them. It then calls the Create and Replace helpers, swaps meshes and materials by name
 * across the child renderers, and finally unloads the bundle, so every load from the bundle must
 * happen before that Unload. The helpers read saveData for poses and installed flags. Update then
 * sets the drivetrain's power multiplier every tenth frame, using the drivetrain cached by
 * HandlingPower.
 */
using HutongGames.PlayMaker;
using MSCLoader;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TheRusckoRestorationProject
{
    public class RusckoRestoration : MonoBehaviour
    {
        public Mod thisMod;
        /// <summary>
        /// Supplies the saved rack and mattress poses, installed flags and interior light states;
        /// the Create helpers read it during Start, so it must be assigned before Start runs.
        /// </summary>
        public SaveData saveData;

        /// <summary>
        /// Cached in HandlingPower and written every tenth frame by Update.
        /// </summary>
        private Drivetrain drivetrain;

        /// <summary>
        /// Set by CreateMattress and CreateRoofrack; both are instantiated with no parent, so their
        /// local position and rotation are world values.
        /// </summary>
        public GameObject rolledMattress;
        public GameObject roofRack;

        /// <summary>
        /// Set by CreateRegPlates; each plate starts active only when its installed flag in
        /// saveData is set.
        /// </summary>
        public GameObject frontRegPlate;
        public GameObject rearRegPlate;

        /// <summary>
        /// Set by CreateInteriorLights; both are parented under LOD.
        /// </summary>
        public GameObject frontInteriorLight;
        public GameObject rearInteriorLight;

	    /// <summary>
	    /// ApplyRestoration runs first; HandlingPower then caches drivetrain, which Update reads
	    /// from its first frame.
	    /// </summary>
	    void Start()
        {
            ApplyRestoration();
            HandlingPower();
        }

        void Update()
        {
            // Throttled to every tenth frame; between runs the last multiplier stays in place.
            if (Time.frameCount % 10 == 0)
            {
                switch (drivetrain.gear)
                {
                    // Gears 0 and 2 get a multiplier that falls linearly with rpm and is floored
                    // at 1: 1000 rpm gives 1.7, 2000 rpm gives 1.4, and from about 3333 rpm on it
                    // clamps to 1.
                    case 0:
                    case 2:
                        drivetrain.powerMultiplier = (drivetrain.rpm * -0.0003f) + 2;
                        if(drivetrain.powerMultiplier < 1)
                            drivetrain.powerMultiplier = 1;
                        break;
                    // Gear 5 gets a fixed 1.1; every other gear is reset to 1, so a boost does not
                    // carry over after a shift.
                    case 5:
                        drivetrain.powerMultiplier = 1.1f;
                        break;
                    default:
                        drivetrain.powerMultiplier = 1f;
                        break;
                }
            }
        }

        /// <summary>
        /// Runs in a fixed order: prefab overlays, the front-right rim copy, the helper builders,
        /// the name-based mesh and material swaps, and only then the bundle unload.
        /// </summary>
        void ApplyRestoration()
        {
            AssetBundle restorationBundle = TheRusckoRestorationProject.restorationBundle;

            // Maps child paths under this object to bundle prefabs laid over them; every path must
            // exist, or Find returns null and the .gameObject access throws.
            Dictionary<string, string> replaceOldeWorldFbxDictionary = new Dictionary<string, string>()
            {
                { "FuelFiller/OpenCap/fuel_filler_cap", "RusckoFuelCap.prefab" },
                { "LOD/ruscko_interior 1", "RusckoFuelHole.prefab" },
                { "LOD/Dashboard/Steering/RusckoSteeringPivot/steering", "RusckoSteering.prefab" },
                { "DriverDoors/doorl/door/opener/mesh", "RusckoOpener.prefab" },
                { "wheelFL/tire/hubcap", "RusckoHubcap.prefab" },
                { "wheelRL/tire/hubcap 1", "RusckoHubcap.prefab" },
                { "wheelRR/tire/hubcap 2", "RusckoHubcap.prefab" },
                { "RearDoor/doorear/door", "RusckoRearDoor.prefab" },
                { "LOD/ruscko_dash", "RusckoDashboard.prefab" },
                { "PIVOT/ruscko_body", "RusckoBody.prefab" },
            };

            foreach (string path in replaceOldeWorldFbxDictionary.Keys)
            {
                // Only the original renderer is disabled, so the part's transform, children and
                // scripts keep working, and the overlay follows it.
                GameObject partToReplace = gameObject.transform.Find(path).gameObject;
                MeshRenderer partMeshRenderer = partToReplace.GetComponent<MeshRenderer>();
                partMeshRenderer.enabled = false;

                GameObject restorationPartPrefab = restorationBundle.LoadAsset<GameObject>(replaceOldeWorldFbxDictionary[path]);
                GameObject newPart = Instantiate(restorationPartPrefab);
                Destroy(restorationPartPrefab);
                // Zero local position and rotation with unit scale put the overlay exactly on the
                // hidden part.
                newPart.transform.SetParent(partToReplace.transform);
                newPart.transform.localPosition = Vector3.zero;
                newPart.transform.localEulerAngles = Vector3.zero;
                newPart.transform.localScale = Vector3.one;
            }

            // The front-right wheel has no map entry: the hubcap instance the loop placed under
            // wheelFL is cloned under wheelFR/tire, so this relies on the loop having run and on
            // Instantiate's "(Clone)" name suffix. The original front-right hubcap is destroyed if
            // present.
            GameObject frontBrightRim = Instantiate(gameObject.transform.Find("wheelFL/tire/hubcap/RusckoHubcap(Clone)").gameObject);
            frontBrightRim.transform.parent = gameObject.transform.Find("wheelFR/tire");
            frontBrightRim.transform.localPosition = Vector3.zero;
            frontBrightRim.transform.localEulerAngles = Vector3.zero;
            frontBrightRim.transform.localScale = Vector3.one;

            if (gameObject.transform.Find("wheelFR/tire/hubcap") != null)
                Destroy(gameObject.transform.Find("wheelFR/tire/hubcap").gameObject);

            //Gear lever vibration
            GameObject gearLeverVibration = gameObject.transform.Find("LOD/Dashboard/GearLever/Vibration").gameObject;
            // Both the state machine and the animation on the Vibration object are turned off.
            gearLeverVibration.GetComponent<PlayMakerFSM>().enabled = false;
            gearLeverVibration.GetComponent<Animation>().enabled = false;

            // Each helper loads from the same bundle, so all of them must run before the Unload at
            // the end of this method.
            CreateRoofrack(restorationBundle);
            CreateMattress(restorationBundle);
            CreateRegPlates(restorationBundle);
            CreateSeatbelt(restorationBundle);
            CreateInteriorLights(restorationBundle);
            ReplaceGauges(restorationBundle);


            // Keys are matched with Contains against mesh names, and the trailing space is part of
            // each key: "ruscko_door_rear " does not match a name beginning
            // "ruscko_door_rear_parts", so the rear door and its parts stay apart.
            Dictionary<string, Mesh> replaceMeshDictionary = new Dictionary<string, Mesh>
            {
                { "ruscko_parts ", restorationBundle.LoadAsset<Mesh>("RusckoParts.fbx") },
                { "ruscko_door_rear_parts ", restorationBundle.LoadAsset<Mesh>("RusckoRearDoorParts.fbx") },
                { "ruscko_door_right ", restorationBundle.LoadAsset<Mesh>("RusckoRightDoor.fbx") },
                { "ruscko_wiper_rod ", restorationBundle.LoadAsset<Mesh>("RusckoWiper.fbx") },
                { "ruscko_door_rear ", restorationBundle.LoadAsset<Mesh>("RusckoDoorRear.fbx") }
            };

            Material bodyMaterial = restorationBundle.LoadAsset<Material>("RusckoBody.mat");
            Material chromeMaterial = restorationBundle.LoadAsset<Material>("RusckoChrome.mat");
            Material lightMaterial = restorationBundle.LoadAsset<Material>("RusckoLights.mat");
            Material atlasMaterial = restorationBundle.LoadAsset<Material>("RusckoAtlas.mat");
            Material interiorMaterial = restorationBundle.LoadAsset<Material>("RusckoInterior.mat");
            Material rimMaterial = restorationBundle.LoadAsset<Material>("RusckoRim.mat");
            Material tireMaterial = restorationBundle.LoadAsset<Material>("RusckoTire.mat");
            Material mattressMaterial = restorationBundle.LoadAsset<Material>("RusckoMattress.mat");

            // Each array is assigned in slot order to a matching renderer's sharedMaterials, so
            // its length and order must line up with the submeshes of the mesh that filter ends up
            // with.
            Dictionary<string, Material[]> replaceMaterialDictionary = new Dictionary<string, Material[]>
            {
                {"ruscko_body ", new Material[]{bodyMaterial, lightMaterial, chromeMaterial} },
                {"ruscko_parts ", new Material[]{chromeMaterial, atlasMaterial} },
                {"ruscko_door_rear_parts ", new Material[]{atlasMaterial, chromeMaterial} },
                {"ruscko_door_right ", new Material[]{bodyMaterial} },
                {"ruscko_door_left ", new Material[]{bodyMaterial} },
                {"ruscko_door_parts ", new Material[]{chromeMaterial} },
                {"ruscko_rim_hubcap ", new Material[]{chromeMaterial} },
                {"ruscko_wiper_tap ", new Material[]{chromeMaterial} },
                {"ruscko_wiper_rod ", new Material[]{chromeMaterial, atlasMaterial} },
                {"fuel_filler_cap2 ", new Material[]{chromeMaterial} },
                {"ruscko_fuel_hole ", new Material[]{chromeMaterial} },
                {"ruscko_rim ", new Material[]{rimMaterial} },
                {"ruscko_tire ", new Material[]{tireMaterial} },
            };

            // Includes inactive children. Reading component.mesh makes Unity give the filter its
            // own mesh instance, named with an " Instance" suffix, which the space-ended keys
            // match. Materials are assigned first, while the mesh still carries its original name.
            foreach (MeshFilter component in gameObject.GetComponentsInChildren<MeshFilter>(true))
            {
                // If a name contains several keys, each is applied in turn and the last match
                // wins.
                foreach (string key in replaceMaterialDictionary.Keys.Where(key => component.mesh.name.Contains(key)))
                    component.gameObject.GetComponent<MeshRenderer>().sharedMaterials = replaceMaterialDictionary[key];

                foreach (string key in replaceMeshDictionary.Keys.Where(key => component.mesh.name.Contains(key)))
                    component.mesh = replaceMeshDictionary[key];
            }

            // Second pass over every renderer, inactive ones included, swapping per-slot materials
            // by name substring while keeping slot count and order.
            foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(true))
            {
                List<Material> newMaterials = new List<Material>();
                foreach (Material oldMaterial in renderer.materials)
                {
                    // Null slots are kept so the array keeps its length and slot positions.
                    if (oldMaterial == null || oldMaterial.name == null)
                    {
                        newMaterials.Add(oldMaterial);
                    }
                    else if (oldMaterial.name.Contains("ATLAS_MOTOR"))
                    {
                        newMaterials.Add(atlasMaterial);
                    }
                    else if (oldMaterial.name.Contains("ruscko_interior"))
                    {
                        newMaterials.Add(interiorMaterial);
                    }
                    else if (oldMaterial.name.Contains("fabric_mattress"))
                    {
                        newMaterials.Add(mattressMaterial);
                    }
                    else
                    {
                        newMaterials.Add(oldMaterial);
                    }
                }
                renderer.materials = newMaterials.ToArray();
            }
            // Unload(false) frees the bundle but keeps assets already loaded and objects already
            // spawned; nothing can load from it after this.
            restorationBundle.Unload(false);
        }

        /// <summary>
        /// Hides the two roof shelf objects, whose names differ only in case, builds a trigger
        /// sphere on PIVOT as the rack's fitting point, and spawns a loose rack with a
        /// RoofRackMagnet, attached at once if saveData marks it installed.
        /// </summary>
        void CreateRoofrack(AssetBundle bundle)
        {
            GameObject ruscko = gameObject.transform.Find("PIVOT").gameObject;
            ruscko.transform.Find("ruscko_roof_shelf").gameObject.SetActive(false);
            ruscko.transform.Find("ruscko_roof_Shelf").gameObject.SetActive(false);

            GameObject fittingPoint = new GameObject("RoofrackPivot");
            SphereCollider fittingCollider = fittingPoint.AddComponent<SphereCollider>();
            fittingCollider.radius = 0.5f;
            // As a trigger it pushes nothing; it is also the collider handed to Attach below.
            fittingCollider.isTrigger = true;
            fittingPoint.transform.SetParent(ruscko.transform);
            fittingPoint.transform.localPosition = new Vector3(0f, -0.744f, 0.755f);
            fittingPoint.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
            fittingPoint.transform.localScale = Vector3.one;

            GameObject roofRackPrefab = bundle.LoadAsset<GameObject>("RusckoRoofRack.prefab");
            roofRack = Instantiate(roofRackPrefab);
            Destroy(roofRackPrefab);
            // Given a fixed name, the PART tag and the Parts layer; the tag must exist in the
            // project's tag list or the assignment throws.
            roofRack.name = "Roofrack(Clone)";
            roofRack.tag = "PART";
            roofRack.layer = LayerMask.NameToLayer("Parts");
            // With no parent, these local values are world-space, so the saved pose places the
            // rack directly in the world.
            roofRack.transform.localPosition = saveData.rackPosition;
            roofRack.transform.localEulerAngles = saveData.rackRotation;
            roofRack.transform.localScale = Vector3.one;

            RoofRackMagnet magnet = roofRack.AddComponent<RoofRackMagnet>();
            magnet.partCollider = roofRack.GetComponent<MeshCollider>();
            magnet.FittingPoint = fittingPoint;
            magnet.Sound = roofRack.GetComponent<AudioSource>();
            magnet.AssembleSound = bundle.LoadAsset<AudioClip>("assembleRack.wav");
            magnet.DisassembleSound = bundle.LoadAsset<AudioClip>("disassembleRack.wav");

            if(saveData.roofrackInstalled)
                magnet.Attach(fittingCollider);
        }

        /// <summary>
        /// Swaps the built-in mattress and Sleep object for a spawned rolled mattress: both
        /// originals are handed to the MattressMagnet and deactivated here.
        /// </summary>
        void CreateMattress(AssetBundle bundle)
        {
            GameObject defaultMattress = gameObject.transform.Find("LOD/ruscko_matress").gameObject;
            GameObject sleepObject = gameObject.transform.Find("LOD/Sleep").gameObject;

            // The fitting point shares the name Mattress(Clone) with the spawned mattress below
            // and sits under the default mattress's parent.
            GameObject fittingPoint = new GameObject("Mattress(Clone)");
            fittingPoint.transform.SetParent(defaultMattress.transform.parent);
            fittingPoint.transform.localPosition = new Vector3(0, 0.17f, -1.1f);
            fittingPoint.transform.localEulerAngles = Vector3.zero;
            fittingPoint.transform.localScale = Vector3.one;

            SphereCollider fittingCollider = fittingPoint.AddComponent<SphereCollider>();
            fittingCollider.isTrigger = true;
            // A second trigger, a box that starts disabled, is made on the fitting point and given
            // to the magnet as partCollider, whereas the roof rack uses its own mesh collider.
            BoxCollider partCollider = fittingPoint.AddComponent<BoxCollider>();
            partCollider.isTrigger = true;
            partCollider.center = new Vector3(0, 0, -0.3f);
            partCollider.size = new Vector3(0.6f, 0.1f, 1.2f);
            partCollider.enabled = false;

            GameObject mattressPrefab = bundle.LoadAsset<GameObject>("RusckoMattress.prefab");
            rolledMattress = Instantiate(mattressPrefab);
            Destroy(mattressPrefab);
            rolledMattress.name = "Mattress(Clone)";
            rolledMattress.tag = "PART";
            rolledMattress.layer = LayerMask.NameToLayer("Parts");
            rolledMattress.transform.localPosition = saveData.mattressPosition;
            rolledMattress.transform.localEulerAngles = saveData.mattressRotation;
            rolledMattress.transform.localScale = Vector3.one;

            MattressMagnet magnet = rolledMattress.AddComponent<MattressMagnet>();
            magnet.partCollider = partCollider;
            magnet.FittingPoint = fittingPoint;
            magnet.Sound = rolledMattress.GetComponent<AudioSource>();
            magnet.AssembleSound = bundle.LoadAsset<AudioClip>("assembleMattress.wav");
            magnet.DisassembleSound = bundle.LoadAsset<AudioClip>("disassembleMattress.wav");
            magnet.mattress = defaultMattress;
            magnet.sleepObject = sleepObject;

            // Turned off after being handed to the magnet and before Attach runs, so Attach sees
            // both inactive.
            defaultMattress.SetActive(false);
            sleepObject.SetActive(false);

            if (saveData.mattressInstalled)
                magnet.Attach(fittingCollider);
        }

        /// <summary>
        /// Both plates are always created, active only if saved as installed; for each plate not
        /// installed, a trigger object carrying a PlateMagnet is placed at the same local pose and
        /// given that plate.
        /// </summary>
        void CreateRegPlates(AssetBundle bundle)
        {
            GameObject regPlatePrefab = bundle.LoadAsset<GameObject>("RusckoRegPlate.prefab");
            GameObject regPlateTriggerPrefab = bundle.LoadAsset<GameObject>("RusckoRegPlateTrigger.prefab");

            rearRegPlate = Instantiate(regPlatePrefab);
            rearRegPlate.transform.SetParent(transform.Find("RearDoor/doorear/door"));
            rearRegPlate.transform.localPosition = new Vector3(0.000f, -2.120f, 0.006f);
            rearRegPlate.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
            rearRegPlate.transform.localScale = Vector3.one;
            rearRegPlate.SetActive(saveData.rearPlateInstalled);

            // An installed plate gets no trigger object on load.
            if (!saveData.rearPlateInstalled)
            {
                GameObject fittingPoint = Instantiate(regPlateTriggerPrefab);
                fittingPoint.transform.SetParent(transform.Find("RearDoor/doorear/door"));
                fittingPoint.transform.localPosition = rearRegPlate.transform.localPosition;
                fittingPoint.transform.localEulerAngles = rearRegPlate.transform.localEulerAngles;
                fittingPoint.transform.localScale = Vector3.one;

                PlateMagnet magnet = fittingPoint.AddComponent<PlateMagnet>();
                magnet.plate = rearRegPlate;
            }

            frontRegPlate = Instantiate(regPlatePrefab);
            frontRegPlate.transform.SetParent(transform.Find("PIVOT/ruscko_body"));
            frontRegPlate.transform.localPosition = new Vector3(0.000f, 1.741f, -0.340f);
            frontRegPlate.transform.localEulerAngles = new Vector3(0f, 0f, 270f);
            frontRegPlate.transform.localScale = Vector3.one;
            frontRegPlate.SetActive(saveData.frontPlateInstalled);

            if (!saveData.frontPlateInstalled)
            {
                GameObject fittingPoint = Instantiate(regPlateTriggerPrefab);
                fittingPoint.transform.SetParent(transform.Find("PIVOT/ruscko_body"));
                fittingPoint.transform.localPosition = frontRegPlate.transform.localPosition;
                fittingPoint.transform.localEulerAngles = frontRegPlate.transform.localEulerAngles;
                fittingPoint.transform.localScale = Vector3.one;

                PlateMagnet magnet = fittingPoint.AddComponent<PlateMagnet>();
                magnet.plate = frontRegPlate;
            }

            Destroy(regPlatePrefab);
            Destroy(regPlateTriggerPrefab);
        }

        /// <summary>
        /// Spawns the seatbelt prefab under the interior and adds RusckoSeatbelt with its two
        /// sounds and a reference to this object; that component looks up its child models and
        /// collider itself in its own Start.
        /// </summary>
        void CreateSeatbelt(AssetBundle bundle)
        {
            Transform interiorTransform = transform.Find("LOD/ruscko_interior");
            GameObject seatbeltPrefab = bundle.LoadAsset<GameObject>("RusckoSeatbelts.prefab");
            GameObject seatbelt = Instantiate(seatbeltPrefab);
            Destroy(seatbeltPrefab);
            seatbelt.transform.SetParent(interiorTransform);
            seatbelt.transform.localPosition = new Vector3(0, 0, 0.01f);
            seatbelt.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
            seatbelt.transform.localScale = Vector3.one;
            RusckoSeatbelt seatbeltComponent = seatbelt.AddComponent<RusckoSeatbelt>();
            seatbeltComponent.ruscko = gameObject;
            seatbeltComponent.fastenSeatbelt = bundle.LoadAsset<AudioClip>("FastenSeatbelt.wav");
            seatbeltComponent.releaseSeatbelt = bundle.LoadAsset<AudioClip>("ReleaseSeatbelt.wav");
        }

        /// <summary>
        /// Spawns two copies of the light prefab under LOD, each given a RusckoInteriorLight with
        /// its saved state and the door handle objects in its doors array: both driver doors for
        /// the front light, the rear door for the rear light.
        /// </summary>
        void CreateInteriorLights(AssetBundle bundle)
        {
            Transform lod = transform.Find("LOD");
            GameObject interiorLightPrefab = bundle.LoadAsset<GameObject>("RusckoInteriorLight.prefab");

            frontInteriorLight = Instantiate(interiorLightPrefab);
            frontInteriorLight.transform.SetParent(lod);
            frontInteriorLight.transform.localPosition = new Vector3(0f, 1f, 0);
            frontInteriorLight.transform.localEulerAngles = new Vector3(280, 0, 180);
            frontInteriorLight.transform.localScale = Vector3.one;
            RusckoInteriorLight frontInteriorLightComponent = frontInteriorLight.AddComponent<RusckoInteriorLight>();
            frontInteriorLightComponent.lightState = saveData.frontInteriorLightState;
            frontInteriorLightComponent.doors = new GameObject[] { transform.Find("DriverDoors/doorl/door/Handle").gameObject, transform.Find("DriverDoors/doorr/door/Handle").gameObject };
            frontInteriorLightComponent.ruscko = transform;

            rearInteriorLight = Instantiate(interiorLightPrefab);
            rearInteriorLight.transform.SetParent(lod);
            rearInteriorLight.transform.localPosition = new Vector3(0f, 0.98f, -1.3f);
            rearInteriorLight.transform.localEulerAngles = new Vector3(270, 180, 0);
            rearInteriorLight.transform.localScale = Vector3.one;
            RusckoInteriorLight rearInteriorLightComponent = rearInteriorLight.AddComponent<RusckoInteriorLight>();
            rearInteriorLightComponent.lightState = saveData.rearInteriorLightState;
            rearInteriorLightComponent.doors = new GameObject[] { transform.Find("RearDoor/doorear/door/Handle").gameObject };
            rearInteriorLightComponent.ruscko = transform;

            Destroy(interiorLightPrefab);
        }
        
        /// <summary>
        /// Touches no renderer: it rewrites textures on the two shared gauge materials in
        /// gaugeMaterialDictionary, so every renderer using them changes. Both keys must be present
        /// or the indexer throws KeyNotFoundException.
        /// </summary>
        void ReplaceGauges(AssetBundle bundle)
        {
            Texture2D gaugeTexture = bundle.LoadAsset<Texture2D>("RusckoGaugeTexture.png");
            Texture2D emitGaugeTexture = bundle.LoadAsset<Texture2D>("RusckoGaugeTexture_emit.png");

            TheRusckoRestorationProject.gaugeMaterialDictionary["ruscko_gauges"].SetTexture("_MainTex", gaugeTexture);
            Material gaugeMaterialLit = TheRusckoRestorationProject.gaugeMaterialDictionary["ruscko_gauges_lit"];
            gaugeMaterialLit.SetTexture("_MainTex", gaugeTexture);
            gaugeMaterialLit.SetTexture("_EmissionMap", emitGaugeTexture);
        }

        /// <summary>
        /// Caches the drivetrain for Update, sets shift time, gives all four wheels the same bump
        /// and rebound rates and grip, limits front steering to 33 degrees, and edits the Starter
        /// state machine.
        /// </summary>
        void HandlingPower()
        {
            drivetrain = gameObject.GetComponent<Drivetrain>();
            drivetrain.shiftTime = 0.2f;

            Axles axles = gameObject.GetComponent<Axles>();
            Wheel[] frontWheels = new[] { axles.frontAxle.leftWheel, axles.frontAxle.rightWheel };
            Wheel[] rearWheels = new[] { axles.rearAxle.leftWheel, axles.rearAxle.rightWheel };

            foreach (Wheel wheel in frontWheels.Concat(rearWheels).ToArray())
            {
                wheel.bumpRate = 2100;
                wheel.reboundRate = 2100;
                wheel.gripMaterial = 0.9f;
            }
            foreach (Wheel wheel in frontWheels)
            {
                wheel.maxSteeringAngle = 33f;
            }

            // First throws if the Starter child has no PlayMakerFSM named Starter. State index 2
            // and action index 3 are positional, so a change in that FSM's layout changes which
            // action is disabled; StartTime is then set to 0.
            PlayMakerFSM starterFsM = gameObject.transform.Find("Starter").gameObject.GetComponents<PlayMakerFSM>().First(c => c.FsmName == "Starter");
            FsmState fsmState = starterFsM.FsmStates[2];
            fsmState.Actions[3].Enabled = false;
            FsmVariables vars = starterFsM.FsmVariables;
            vars.FindFsmFloat("StartTime").Value = 0;
        }
    }
}
