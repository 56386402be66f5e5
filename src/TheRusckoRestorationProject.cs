/*
 * Sets up the Ruscko restoration mod on load and writes its progress on save. OnLoad reads
 * SaveData, loads two asset bundles and finds the Ruscko. It then builds a repair-shop object and
 * an inspection object, and the flags in saveData decide which service components they get. OnSave
 * works out most progress flags from which of those components are present, and reads part
 * positions and light states from RusckoRestoration. Both setup methods load prefabs from the
 * extras bundle, so they must run before OnLoad unloads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using MSCLoader;
using UnityEngine;
using Random = UnityEngine.Random;


namespace TheRusckoRestorationProject
{
    public class TheRusckoRestorationProject : Mod
    {

        /// <summary>
        /// Stays loaded and is exposed statically, unlike bundle, which OnLoad unloads once both
        /// setups have taken their assets.
        /// </summary>
        public static AssetBundle restorationBundle;
        private AssetBundle bundle;

        private GameObject            ruscko;
        private SaveData              saveData;
        private GameObject            fleetariServiceObject;
        private GameObject            lindellInspectionObject;
        /// <summary>
        /// Filled at the end of OnLoad with at most the two gauge materials, keyed by material
        /// name.
        /// </summary>
        public static Dictionary<string, Material> gaugeMaterialDictionary;


        public override string ID => "TheRusckoRestorationProject";
        public override string Name => "The Ruscko Restoration Project";
        public override string Author => "Jalvavan";
        public override string Version => "1.2.1";
        public override bool UseAssetsFolder => true;

        public override void OnNewGame()
        {
            ModConsole.Print("THE RUSCKO RESTORATION PROJECT: NEW GAME STARTED, RESETTING MOD.");
            // Overwrites the save file with a freshly constructed SaveData, discarding any earlier
            // restoration progress.
            SaveUtility.WriteFile(new SaveData());
        }
        
        public override void OnLoad()
        {
            // Order matters: FleetariSetup and InspectionSetup read saveData, bundle and ruscko,
            // so all three must be set before those calls.
            saveData                = SaveUtility.ReadFile<SaveData>();
            bundle                  = LoadAssets.LoadBundle(this, "extras");
            restorationBundle       = LoadAssets.LoadBundle(this, "rusckorestored");
            ruscko                  = GameObject.Find("RCO_RUSCKO12(270)");
            
            FleetariSetup();
            InspectionSetup();

            // Unload(false) frees the bundle but keeps objects already loaded from it, such as the
            // posters, plates and the inspection audio clip.
            bundle.Unload(false);
            ruscko.AddComponent<HiveRemover>();
            
            gaugeMaterialDictionary = new Dictionary<string, Material>();

            // FindObjectsOfTypeAll also returns materials that are not in the active scene.
            // Dictionary.Add throws on a repeated key, so this relies on there being at most one
            // loaded material for each of the two names.
            foreach (Material mat in Resources.FindObjectsOfTypeAll<Material>().Where(mat => mat.name != null && (mat.name == "ruscko_gauges" || mat.name == "ruscko_gauges_lit")))
            {
                gaugeMaterialDictionary.Add(mat.name, mat);
            }
        }

        public override void OnSave()
        {
            // GetComponent returns null when RusckoRestoration is absent. The locals below then
            // keep these fallback values, and restorationDone is saved as false.
            var rusckoRestoration = ruscko.GetComponent<RusckoRestoration>();
            var mattressInstalled = false;
            var mattressPosition = new Vector3(1553.143f, 4.606474f, 732.9406f);
            var mattressRotation = new Vector3(294.8315f, 285.143f, 180.3768f);
            var roofRackInstalled = false;
            var rackPosition = new Vector3(1553.808f, 5.294474f, 732.7261f);
            var rackRotation = new Vector3(341.6604f, 242.0023f, 0.06876634f);
            var frontPlateInstalled = false;
            var rearPlateInstalled = false;
            var frontLightState = 1;
            var rearLightState = 1;

            if (rusckoRestoration != null)
            {
                mattressInstalled = rusckoRestoration.rolledMattress.GetComponent<MattressMagnet>().isFitted;
                mattressPosition = rusckoRestoration.rolledMattress.transform.localPosition;
                mattressRotation = rusckoRestoration.rolledMattress.transform.localEulerAngles;
                roofRackInstalled = rusckoRestoration.roofRack.GetComponent<RoofRackMagnet>().isFitted;
                rackPosition = rusckoRestoration.roofRack.transform.localPosition;
                rackRotation = rusckoRestoration.roofRack.transform.localEulerAngles;
                frontPlateInstalled = rusckoRestoration.frontRegPlate.activeSelf;
                rearPlateInstalled = rusckoRestoration.rearRegPlate.activeSelf;
                frontLightState = rusckoRestoration.frontInteriorLight.GetComponent<RusckoInteriorLight>().lightState;
                rearLightState = rusckoRestoration.rearInteriorLight.GetComponent<RusckoInteriorLight>().lightState;
            }

            // These defaults are saved only when FleetariRusckoService is absent from its object,
            // and that absence is what makes keysPickedup true.
            var fleetariDay = 0;
            var fleetariOrdered = true;
            var fleetariWaitOpen = true;
            var keysPickedup = true;
            var fleetariRusckoService = fleetariServiceObject.GetComponent<FleetariRusckoService>();

            if (fleetariRusckoService != null)
            {
                fleetariDay = fleetariRusckoService.fleetariDay;
                fleetariOrdered = fleetariRusckoService.fleetariOrdered;
                fleetariWaitOpen = fleetariRusckoService.waitOpen;
                keysPickedup = false;
            }

            // Fitted parts save zero vectors for position and rotation, and only loose parts keep
            // their local transform. inspected is true exactly when LindellInspectionService is
            // missing from the inspection object.
            SaveUtility.WriteFile(new SaveData
            {
                fleetariDay = fleetariDay,
                fleetariOrdered = fleetariOrdered,
                fleetariWaitOpen = fleetariWaitOpen,
                restorationDone = (rusckoRestoration != null),
                keysPickedup = keysPickedup,
                roofrackInstalled = roofRackInstalled,
                rackPosition = (roofRackInstalled ? Vector3.zero : rackPosition),
                rackRotation = (roofRackInstalled ? Vector3.zero : rackRotation),
                mattressInstalled = mattressInstalled,
                mattressPosition = (mattressInstalled ? Vector3.zero : mattressPosition),
                mattressRotation = (mattressInstalled ? Vector3.zero : mattressRotation),
                inspected = (lindellInspectionObject.GetComponent<LindellInspectionService>() == null),
                frontPlateInstalled = frontPlateInstalled,
                rearPlateInstalled = rearPlateInstalled,
                frontInteriorLightState = frontLightState,
                rearInteriorLightState = rearLightState
            });
        }

        /// <summary>
        /// Creates the repair-shop object under REPAIRSHOP with a poster child. It then attaches
        /// FleetariRusckoService while the keys are not yet picked up, or otherwise
        /// RusckoRestoration on the Ruscko, never both.
        /// </summary>
        void FleetariSetup()
        {
            fleetariServiceObject = new GameObject("RUSCKORESTORATION");

            fleetariServiceObject.transform.SetParent(GameObject.Find("REPAIRSHOP").transform);
            fleetariServiceObject.transform.localPosition = new Vector3(-4.0f, 3.0f, 2.0f);
            fleetariServiceObject.transform.localEulerAngles = new Vector3(0f, 65.0f, 0.0f);
            // Children inherit this non-uniform scale and the 65 degree turn, so the poster's
            // local position and scale below are expressed in these scaled units.
            fleetariServiceObject.transform.localScale = new Vector3(14.0f, 5.0f, 10.0f);

            var POSTER = bundle.LoadAsset<GameObject>("Poster.prefab");
            var poster = UnityEngine.Object.Instantiate(POSTER);

            UnityEngine.Object.Destroy(POSTER);

            poster.transform.SetParent(fleetariServiceObject.transform);
            poster.transform.localPosition = new Vector3(-1.0106f, -0.1f, 0.56f);
            poster.transform.localEulerAngles = new Vector3(90f, 90f, 0f);
            poster.transform.localScale = new Vector3(0.07f, 0.0001f, 0.2f);

            if (!saveData.keysPickedup)
            {
                // The fields are assigned right after AddComponent, before the component's Start
                // would run on a later frame, so the service sees them already set.
                var fleetari = fleetariServiceObject.AddComponent<FleetariRusckoService>();

                fleetari.ruscko = ruscko;
                fleetari.saveData = saveData;
                fleetari.thisMod = this;
                fleetari.poster = poster;
            }
            else
            {
                // Reached once the keys are picked up, so a loaded game resumes with the restored
                // Ruscko directly.
                var restoration = ruscko.AddComponent<RusckoRestoration>();

                restoration.thisMod = this;
                restoration.saveData = saveData;
            }
        }

        /// <summary>
        /// Creates the inspection object at the origin of INSPECTION with its own poster and spawns
        /// two registration plates at fixed world coordinates. While the inspection is pending, it
        /// hands the plates, the poster and the finish audio clip to LindellInspectionService.
        /// </summary>
        void InspectionSetup()
        {
            lindellInspectionObject = new GameObject("RUSCKOINSPECTION");

            lindellInspectionObject.transform.SetParent(GameObject.Find("INSPECTION").transform);
            lindellInspectionObject.transform.localPosition = Vector3.zero;
            lindellInspectionObject.transform.localEulerAngles = Vector3.zero;
            lindellInspectionObject.transform.localScale = Vector3.one;

            var POSTER = bundle.LoadAsset<GameObject>("Poster.prefab");
            var poster = UnityEngine.Object.Instantiate(POSTER);

            UnityEngine.Object.Destroy(POSTER);

            poster.transform.SetParent(lindellInspectionObject.transform);
            poster.transform.localPosition = new Vector3(-4.75f, -11.5f, 1.7f);
            poster.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
            poster.transform.localScale = new Vector3(0.7f, 0.001f, 1f);

            var REGPLATE = bundle.LoadAsset<GameObject>("RegPlate.prefab");
            var frontPlate = UnityEngine.Object.Instantiate(REGPLATE);

            // Both plates get the same name, the PART tag and the Parts layer. Their world
            // position and rotation are set absolutely, since they have no parent.
            frontPlate.name = "Register Plate(Clone)";
            frontPlate.tag = "PART";
            frontPlate.layer = LayerMask.NameToLayer("Parts");
            frontPlate.transform.position = new Vector3(-1527.924f, 4.033996f, 1262.307f);
            frontPlate.transform.eulerAngles = new Vector3(-0.002426425f, 264.5171f, 270.0369f);
            frontPlate.transform.localScale = Vector3.one;

            var rearPlate = UnityEngine.Object.Instantiate(REGPLATE);

            rearPlate.name = "Register Plate(Clone)";
            rearPlate.tag = "PART";
            rearPlate.layer = LayerMask.NameToLayer("Parts");
            rearPlate.transform.position = new Vector3(-1528.101f, 4.033768f, 1262.269f);
            rearPlate.transform.eulerAngles = new Vector3(-0.00226933f, 241.3049f, 270.0049f);
            rearPlate.transform.localScale = Vector3.one;

            // Runs only after both plates have been instantiated from the prefab.
            UnityEngine.Object.Destroy(REGPLATE);

            var inspectionFinished = bundle.LoadAsset<AudioClip>("InspectionFinished.wav");

            // saveData.inspected is saved as true only when LindellInspectionService was missing
            // at save time, so the service is added again on every load until then.
            if (!saveData.inspected)
            {
                var inspection = lindellInspectionObject.AddComponent<LindellInspectionService>();

                inspection.ruscko = ruscko;
                inspection.saveData = saveData;
                inspection.thisMod = this;
                inspection.poster = poster;
                inspection.regPlate1 = frontPlate;
                inspection.regPlate2 = rearPlate;
                inspection.voice = inspectionFinished;
            }
            else
            {
                // OnSave takes the installed flags from the active state of RusckoRestoration's
                // plates. A plate saved as installed therefore has its loose spawned copy
                // destroyed, while an uninstalled one stays at its spawn point.
                if (saveData.frontPlateInstalled)
                {
                    UnityEngine.Object.Destroy(frontPlate);
                }

                if (saveData.rearPlateInstalled)
                {
                    UnityEngine.Object.Destroy(rearPlate);
                }
            }
        }
    }
}
