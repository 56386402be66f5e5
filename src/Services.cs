/*
 * Scripts a car-restoration storyline by hooking into the game's PlayMaker state machines and
 * global GUI variables. The repair-shop service restores saved progress in Start. Once a repair is
 * ordered, it waits for a stored in-game day, then attaches a restoration component to the car and
 * offers a key to pick up. The inspection service sells an inspection at a poster and reacts when
 * the officer's state machine reaches its results state. Both services, and the hive remover,
 * insert FsmCustomAction entries wrapping their own methods into existing FSM states. Two voice
 * components play a subtitled line and then destroy their own object, and two magnet components
 * let parts be fitted with a click.
 */
using MSCLoader;
using System.Collections;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using System.Linq;

namespace TheRusckoRestorationProject
{
    /// <summary>
    /// Start dereferences saveData, thisMod, ruscko and poster, so all four must be assigned before
    /// Start runs. After Start, Update polls the order every 60 frames and then handles the key
    /// pickup.
    /// </summary>
    public class FleetariRusckoService : MonoBehaviour
    {
        public SaveData saveData;
        public GameObject ruscko;
        public Mod thisMod;

        private PlayMakerFSM telephone;
        private FsmBool repairReady;
        public FsmInt currentDay;
        private FsmString guiInteraction;
        private FsmBool guiUse;
        private BoxCollider yardTrigger;
        private GameObject repairShop;
        public GameObject poster;
        private GameObject fleetari;
        public GameObject rusckoKey;
        private SphereCollider keyCollider;
        private bool interactionOn;
        public bool rusckoInYard;
        public bool waitOpen;
        public bool fleetariOrdered;
        /// <summary>
        /// Compared for exact equality with GlobalDay, so only a matching day sets waitOpen. Once
        /// set, waitOpen stays true.
        /// </summary>
        public int fleetariDay;
        public bool restorationDone;
        private string keyString = "Pick up Ruscko Key";
        /// <summary>
        /// While true, FerndaleLoan zeroes the Order FSM's Distance float; picking up the key
        /// clears it.
        /// </summary>
        public bool loanFerndale;
        private FsmFloat ferndaleDistance;

        void Start()
        {
            // The scene must contain REPAIRSHOP, since Fleetari and Order are both looked up
            // beneath it.
            repairShop = GameObject.Find("REPAIRSHOP");

            fleetariOrdered = saveData.fleetariOrdered;
            fleetariDay = saveData.fleetariDay;
            waitOpen = saveData.fleetariWaitOpen;
            restorationDone = saveData.restorationDone;

            // The trigger keeps its default size on this object; OnTriggerEnter and OnTriggerExit
            // toggle rusckoInYard through it.
            yardTrigger = gameObject.AddComponent<BoxCollider>();
            yardTrigger.isTrigger = true;
            currentDay = FsmVariables.GlobalVariables.FindFsmInt("GlobalDay");
            fleetari = repairShop.transform.Find("LOD/Office/Fleetari").gameObject;
            telephone = GameObject.Find("YARD/Building/LIVINGROOM/Telephone/Logic/PhoneLogic").GetComponent<PlayMakerFSM>();
            repairReady = telephone.FsmVariables.GetFsmBool("RepairReady");
            AssetBundle keyBundle = LoadAssets.LoadBundle(thisMod, "extras");
            GameObject keyFab = keyBundle.LoadAsset<GameObject>("Key.prefab");
            // The key is parented under Fleetari at fixed local offsets and stays hidden until an
            // order or the end of restoration shows it.
            rusckoKey = Instantiate(keyFab);
            Destroy(keyFab);
            rusckoKey.transform.SetParent(fleetari.transform);
            rusckoKey.transform.localPosition = new Vector3(0.8f, 0.7f, 0.58f);
            rusckoKey.transform.localEulerAngles = Vector3.zero;
            rusckoKey.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
            // Update raycasts against this collider, so the key prefab must carry a
            // SphereCollider.
            keyCollider = rusckoKey.GetComponent<SphereCollider>();
            rusckoKey.SetActive(false);
            guiUse = PlayMakerGlobals.Instance.Variables.FindFsmBool("GUIuse");
            guiInteraction = PlayMakerGlobals.Instance.Variables.FindFsmString("GUIinteraction");

            poster.AddComponent<PosterHandler>().ruscko = ruscko;

            ferndaleDistance = repairShop.transform.Find("Order").GetComponent<PlayMakerFSM>().FsmVariables.FindFsmFloat("Distance");
            // Unload(false) frees the bundle while the instantiated key stays in the scene.
            keyBundle.Unload(false);

            // On a load after restoration, the component and RepairReady are set again, and the
            // key-pickup branch of Update becomes live.
            if (restorationDone)
            {
                var components = ruscko.AddComponent<RusckoRestoration>();
                components.thisMod = thisMod;
                components.saveData = saveData;
                Destroy(yardTrigger);
                repairReady.Value = true;
            }

            // An existing order hands out the Ferndale key value, hides the car's ignition and
            // Fleetari's brochure, and removes the poster handler so it cannot be ordered twice.
            if (fleetariOrdered)
            {
                PlayMakerGlobals.Instance.Variables.FindFsmInt("PlayerKeyFerndale").Value = 1;
                ruscko.transform.Find("LOD/Dashboard/Knobs/Ignition").gameObject.SetActive(false);
                fleetari.transform.Find("Brochure").gameObject.SetActive(false);
                Destroy(poster.GetComponent<PosterHandler>());
                rusckoKey.SetActive(true);
                loanFerndale = true;

                var repairOrder = repairShop.transform.Find("Order").GetComponent<PlayMakerFSM>();
                // Each value is the index at which the check is inserted in that state's action
                // list. For example, "Ferndale call" gets it at index 1, after its first existing
                // action. A missing state name would leave orderState null and fail on the next
                // access.
                var stateDelays = new Dictionary<string, int>
                {
                    { "Wait for work", 2 },
                    { "Ferndale call", 1 },
                    { "Ferndale wait", 2 },
                    { "Wait sleep", 3 }
                };
                foreach (var stateName in stateDelays.Keys)
                {
                    var orderState = repairOrder.FsmStates.FirstOrDefault(state => state.Name == stateName);
                    // Each state gets its own action instance wrapping FerndaleLoan.
                    var ferndaleCheck = new FsmCustomAction { action = FerndaleLoan };
                    var actions = orderState.Actions.ToList();
                    actions.Insert(stateDelays[stateName], ferndaleCheck);
                    orderState.Actions = actions.ToArray();
                }
            }
        }

        void Update()
        {
            // The check runs once every 60 frames and only while an order is pending. For example,
            // with fleetariDay 3, reaching GlobalDay 3 sets waitOpen; the restoration then starts
            // on the first poll that finds Fleetari active.
            if (Time.frameCount % 60 == 0 && !restorationDone && fleetariOrdered)
            {
                if (currentDay.Value == fleetariDay)
                {
                    waitOpen = true;
                }
                if (waitOpen && fleetari.activeSelf)
                {
                    var components = ruscko.AddComponent<RusckoRestoration>();
                    components.thisMod = thisMod;
                    components.saveData = saveData;
                    rusckoKey.SetActive(true);
                    restorationDone = true;
                    repairReady.Value = true;
                }
            }
            // This branch covers both a restoration finished this session and one loaded from
            // save.
            if (restorationDone)
            {
                RaycastHit keyHit;
                // The ray follows the mouse position through the main camera and hits the key only
                // within 2 units, and only while Fleetari is active.
                if (fleetari.activeSelf && Camera.main != null && keyCollider.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out keyHit, 2f))
                {
                    interactionOn = true;
                    guiUse.Value = true;
                    guiInteraction.Value = keyString;
                    // Picking up the key either by Use or by left click ends the loan, clears
                    // RepairReady, restores the ignition and brochure, and removes this component
                    // so nothing here runs again.
                    if (cInput.GetButtonDown("Use") || Input.GetMouseButtonDown(0))
                    {
                        interactionOn = false;
                        guiUse.Value = false;
                        guiInteraction.Value = "";
                        loanFerndale = false;
                        repairReady.Value = false;
                        rusckoKey.SetActive(false);
                        ruscko.transform.Find("LOD/Dashboard/Knobs/Ignition").gameObject.SetActive(true);
                        fleetari.transform.Find("Brochure").gameObject.SetActive(true);
                        Destroy(this);
                    }
                }
                else if (interactionOn)
                {
                    interactionOn = false;
                    guiUse.Value = false;
                    guiInteraction.Value = "";
                }
            }
        }

        /// <summary>
        /// The root comparison lets any collider in the car's hierarchy count as the car.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            if (other.transform.root == ruscko.transform)
            {
                rusckoInYard = true;
            }
        }
        void OnTriggerExit(Collider other)
        {
            if (other.transform.root == ruscko.transform)
            {
                rusckoInYard = false;
            }
        }
        /// <summary>
        /// Called from the actions inserted into the Order FSM states in Start.
        /// </summary>
        public void FerndaleLoan()
        {
            if (loanFerndale)
            {
                ferndaleDistance.Value = 0f;
            }
        }
    }

    /// <summary>
    /// Requires an AudioSource on the same object; StartTalking must come after Start has assigned
    /// it. While playing, Update checks every 10 frames, muting MasterAudio's "Fleetari" sounds and
    /// pausing Fleetari's FSM so only this line is heard. When the clip ends it restores the FSM
    /// and destroys the whole GameObject.
    /// </summary>
    public class FleetariVoice : MonoBehaviour
    {
        private bool isPlaying = false;
        private string fleetariSubtitle = "You can take my Ferndale if you need to get back home.";
        private AudioSource fleetari;
        private PlayMakerFSM fleetariFSM;
        private FsmString guiSubtitle;

        public void Start()
        {
            fleetari = gameObject.GetComponent<AudioSource>();
            guiSubtitle = PlayMakerGlobals.Instance.Variables.FindFsmString("GUIsubtitle");
            fleetariFSM = GameObject.Find("REPAIRSHOP").transform.Find("LOD/Office/Fleetari").gameObject.GetComponent<PlayMakerFSM>();
        }

        public void Update()
        {
            if (isPlaying && Time.frameCount % 10 == 0)
            {
                if (fleetari.isPlaying)
                {
                    MasterAudio.StopAllOfSound("Fleetari");
                    guiSubtitle.Value = fleetariSubtitle;
                    fleetariFSM.enabled = false;
                }
                else
                {
                    // The subtitle is cleared only if no other line has replaced it since.
                    if (guiSubtitle.Value == fleetariSubtitle)
                    {
                        guiSubtitle.Value = "";
                    }
                    isPlaying = false;
                    fleetariFSM.enabled = true;
                    Destroy(gameObject);
                }
            }
        }
        public void StartTalking()
        {
            fleetari.Play();
            isPlaying = true;
        }
    }

    /// <summary>
    /// Inserts RemoveHive at index 0 of the hive FSM's "State 2". If the hive's WaspHive bool is
    /// already true at Start, it removes the hive at once.
    /// </summary>
    public class HiveRemover : MonoBehaviour
    {
        private GameObject waspHive;
        private FsmBool waspsKilled;

        void Start()
        {
            waspHive = transform.Find("WaspHive").gameObject;

            var remover = waspHive.GetComponent<PlayMakerFSM>().FsmStates.FirstOrDefault(state => state.Name == "State 2");
            var removeWasps = new FsmCustomAction { action = RemoveHive };
            var actions = remover.Actions.ToList();
            actions.Insert(0, removeWasps);
            remover.Actions = actions.ToArray();

            waspsKilled = waspHive.GetComponent<PlayMakerFSM>().FsmVariables.GetFsmBool("WaspHive");
            if (waspsKilled.Value)
            {
                RemoveHive();
            }
        }

        /// <summary>
        /// Hides the hive's first child and then removes this component.
        /// </summary>
        private void RemoveHive()
        {
            waspHive.transform.GetChild(0).gameObject.SetActive(false);
            Destroy(this);
        }
    }

    /// <summary>
    /// Sells a 325 MK inspection at the poster when the restored car stands on the platform, and
    /// finishes when the officer FSM enters "Get results". InspectionDone then shows the plates and
    /// plays the voice line. EnableNormalInspection restores the normal inspection objects ten
    /// seconds later and removes this component.
    /// </summary>
    public class LindellInspectionService : MonoBehaviour
    {
        public SaveData saveData;
        public GameObject ruscko;
        public Mod thisMod;
        public GameObject poster;
        public AudioClip voice;
        private GameObject inspection;
        private GameObject lindell;
        private GameObject satsumaInspection;
        private GameObject satsumaOrder;
        private PlayMakerFSM lindellFSM;
        private FsmFloat playerMoney;
        private FsmString guiInteraction;
        private FsmBool guiBuy;
        private BoxCollider platformTrigger;
        private BoxCollider posterCollider;
        private string inspectionText = "Ruscko Inspection: 325 MK";
        private string inspectionTextNoMoney = " Not enough money ";
        private bool interactionOn;
        public bool restorationDone;
        public bool rusckoInPosition;
        public bool canOrder;
        public bool inspectionDone;
        public bool inspectionOrder;
        public GameObject regPlate1;
        public GameObject regPlate2;
        private LindellVoice lindellVoice;

        void Start()
        {
            inspection = GameObject.Find("INSPECTION");
            platformTrigger = gameObject.AddComponent<BoxCollider>();
            platformTrigger.isTrigger = true;
            // The trigger is offset from this object's origin, with its center at (7.2, -3.5, 1)
            // and a 2 by 1 by 3 box in local units; it marks where the car must stand.
            platformTrigger.center = new Vector3(7.2f, -3.5f, 1f);
            platformTrigger.size = new Vector3(2f, 1f, 3f);
            lindell = inspection.transform.Find("LOD/Officer").gameObject;
            satsumaInspection = inspection.transform.Find("Functions/InspectionProcess").gameObject;
            satsumaOrder = inspection.transform.Find("Functions/Order").gameObject;
            lindellFSM = lindell.transform.GetChild(0).GetComponent<PlayMakerFSM>();

            // InspectionDone goes first in "Get results", ahead of that state's own actions.
            var lindellResults = lindellFSM.FsmStates.FirstOrDefault(state => state.Name == "Get results");
            var inspectionResult = new FsmCustomAction { action = InspectionDone };
            var actions = lindellResults.Actions.ToList();
            actions.Insert(0, inspectionResult);
            lindellResults.Actions = actions.ToArray();

            guiBuy = PlayMakerGlobals.Instance.Variables.FindFsmBool("GUIbuy");
            guiInteraction = PlayMakerGlobals.Instance.Variables.FindFsmString("GUIinteraction");
            playerMoney = FsmVariables.GlobalVariables.FindFsmFloat("PlayerMoney");
            posterCollider = poster.GetComponent<BoxCollider>();
            regPlate1.SetActive(false);
            regPlate2.SetActive(false);
            restorationDone = ruscko.GetComponent<RusckoRestoration>() != null;

            // The voice sits on the first child of this object's first child. Because field
            // assignment happens in the same frame, the clip is set before LindellVoice.Start
            // runs.
            lindellVoice = transform.GetChild(0).GetChild(0).gameObject.AddComponent<LindellVoice>();
            lindellVoice.lindellVoice = voice;
        }

        void Update()
        {
            // Eligibility is recomputed every 10 frames, while the poster raycast runs every
            // frame.
            if (Time.frameCount % 10 == 0)
            {
                canOrder = AbleToOrder();
            }
            RaycastHit posterHit;
            if (canOrder && Camera.main != null && posterCollider.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out posterHit, 2f))
            {
                interactionOn = true;
                guiBuy.Value = true;
                // The price check uses >= 325. For example, 300 MK shows the no-money text and
                // ignores clicks, while exactly 325 MK is accepted and leaves 0.
                guiInteraction.Value = playerMoney.Value >= 325f ? inspectionText : inspectionTextNoMoney;
                if ((cInput.GetButtonDown("Use") || Input.GetMouseButtonDown(0)) && playerMoney.Value >= 325f)
                {
                    canOrder = false;
                    interactionOn = false;
                    guiBuy.Value = false;
                    guiInteraction.Value = "";
                    playerMoney.Value -= 325f;
                    // The normal Satsuma inspection and order objects are switched off so that
                    // only the Ruscko job runs. Both come back 10 seconds after the result.
                    satsumaInspection.SetActive(false);
                    satsumaOrder.SetActive(false);
                    // The event starts the officer's FSM; inspectionOrder then gates AbleToOrder
                    // and InspectionDone.
                    lindellFSM.SendEvent("GLOBALEVENT");
                    platformTrigger.enabled = false;
                    inspectionOrder = true;
                }
            }
            else if (interactionOn)
            {
                interactionOn = false;
                guiBuy.Value = false;
                guiInteraction.Value = "";
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.transform.root == ruscko.transform)
            {
                rusckoInPosition = true;
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.transform.root == ruscko.transform)
            {
                rusckoInPosition = false;
            }
        }

        /// <summary>
        /// This ignores "Get results" runs that do not belong to a Ruscko order. Toggling the
        /// officer object off and on reactivates it before the plates appear and the voice starts.
        /// </summary>
        void InspectionDone()
        {
            if (inspectionOrder)
            {
                inspectionOrder = false;
                inspectionDone = true;
                lindell.SetActive(false);
                lindell.SetActive(true);
                StartCoroutine(EnableNormalInspection());
                regPlate1.SetActive(true);
                regPlate2.SetActive(true);
                lindellVoice.StartTalking();
            }
        }

        /// <summary>
        /// Returns true only when all five hold: the car is on the platform, no order is pending,
        /// the officer is active, the car has RusckoRestoration, and the inspection is not yet
        /// done.
        /// </summary>
        bool AbleToOrder()
        {
            if (!rusckoInPosition || inspectionOrder || !lindell.activeSelf || ruscko.GetComponent<RusckoRestoration>() == null || inspectionDone)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The coroutine runs on this component, which it removes only after both objects are back
        /// on.
        /// </summary>
        IEnumerator EnableNormalInspection()
        {
            yield return new WaitForSeconds(10f);
            satsumaInspection.SetActive(true);
            satsumaOrder.SetActive(true);
            Destroy(this);
        }
    }

    /// <summary>
    /// Start moves its object to a fixed local offset, enables the AudioSource and loads the
    /// assigned clip. Update then shows the subtitle while the clip plays and destroys the object
    /// when it stops.
    /// </summary>
    public class LindellVoice : MonoBehaviour
    {
        private bool isPlaying = false;
        private string lindellSubtitle = " Not sure what happened, your car passed. ";
        private AudioSource lindell;
        public AudioClip lindellVoice;
        private FsmString guiSubtitle;

        public void Start()
        {
            transform.localPosition = new Vector3(4f, -3200f, 0f);
            transform.localEulerAngles = Vector3.zero;
            transform.localScale = Vector3.one;
            lindell = gameObject.GetComponent<AudioSource>();
            lindell.enabled = true;
            lindell.clip = lindellVoice;
            guiSubtitle = PlayMakerGlobals.Instance.Variables.FindFsmString("GUIsubtitle");
        }

        public void Update()
        {
            if (isPlaying && Time.frameCount % 10 == 0)
            {
                if (lindell.isPlaying)
                {
                    guiSubtitle.Value = lindellSubtitle;
                }
                else
                {
                    // The subtitle is cleared only if it still shows this line.
                    if (guiSubtitle.Value == lindellSubtitle)
                    {
                        guiSubtitle.Value = "";
                    }
                    isPlaying = false;
                    Destroy(gameObject);
                }
            }
        }

        public void StartTalking()
        {
            lindell.Play();
            isPlaying = true;
        }
    }

    /// <summary>
    /// While fitted, right-clicking the part collider within 1 unit detaches it, except while the
    /// interaction text reads "SLEEP". While unfitted, it can be fitted when its own layer is
    /// "Wheel", it is inside FittingPoint's trigger, and the player left-clicks. Fitting shows the
    /// mattress and sleep objects, and removing it hides them again.
    /// </summary>
    public class MattressMagnet : MonoBehaviour
    {
        private FsmBool GUIassemble;
        private FsmBool GUIdisassemble;
        private FsmString guiInteraction;
        public bool isFitted;
        private bool mouseOver;
        private Collider fittingCollider;
        public Collider partCollider;
        public GameObject FittingPoint;
        public AudioSource Sound;
        public AudioClip AssembleSound;
        public AudioClip DisassembleSound;
        public GameObject mattress;
        public GameObject sleepObject;

        void Start()
        {
            GUIassemble = PlayMakerGlobals.Instance.Variables.FindFsmBool("GUIassemble");
            GUIdisassemble = PlayMakerGlobals.Instance.Variables.FindFsmBool("GUIdisassemble");
            guiInteraction = PlayMakerGlobals.Instance.Variables.FindFsmString("GUIinteraction");
        }

        void Update()
        {
            if (isFitted)
            {
                RaycastHit hit;
                if (guiInteraction.Value != "SLEEP" && Camera.main != null && partCollider.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1f))
                {
                    mouseOver = true;
                    GUIdisassemble.Value = true;

                    if (Input.GetMouseButtonDown(1) && isFitted)
                    {
                        Detach();
                        mouseOver = false;
                        GUIdisassemble.Value = false;
                    }
                }
                else if (mouseOver)
                {
                    mouseOver = false;
                    GUIdisassemble.Value = false;
                }
            }
            // Trigger messages come only on physics steps, which some frames lack, so the click
            // that fits the part held in the fitting point is read here.
            else if (fittingCollider != null && gameObject.layer == LayerMask.NameToLayer("Wheel") && Input.GetMouseButtonDown(0))
            {
                Attach(fittingCollider);
                GUIassemble.Value = false;
            }
        }

        /// <summary>
        /// This records the fitting point each physics step for Update's click check.
        /// </summary>
        void OnTriggerStay(Collider other)
        {
            if (!isFitted && other.gameObject == FittingPoint && gameObject.layer == LayerMask.NameToLayer("Wheel"))
            {
                GUIassemble.Value = true;
                fittingCollider = other;
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.gameObject == FittingPoint)
            {
                GUIassemble.Value = false;
                fittingCollider = null;
            }
        }

        /// <summary>
        /// With playSound false the part can be fitted silently. The part hides its own mesh, loses
        /// its Rigidbody and is unparented, while partCollider takes over as the click target for
        /// detaching. The pivot's SphereCollider is disabled and its layer set to "Parts", so it
        /// stops acting as a fitting trigger.
        /// </summary>
        public void Attach(Collider pivot_point, bool playSound = true)
        {
            isFitted = true;

            if (playSound)
            {
                PlaySound(AssembleSound);
            }

            partCollider.enabled = true;
            pivot_point.GetComponent<SphereCollider>().enabled = false;
            gameObject.GetComponent<MeshCollider>().enabled = false;
            gameObject.GetComponent<MeshRenderer>().enabled = false;
            Destroy(gameObject.GetComponent<Rigidbody>());
            transform.parent = null;
            pivot_point.gameObject.layer = LayerMask.NameToLayer("Parts");

            mattress.SetActive(true);
            sleepObject.SetActive(true);
        }

        /// <summary>
        /// This reverses Attach, returning the fitting point to layer 0 with its trigger enabled.
        /// It also gives the part a new 5-unit-mass Rigidbody with continuous collision detection.
        /// </summary>
        public void Detach()
        {
            isFitted = false;
            PlaySound(DisassembleSound);
            partCollider.enabled = false;
            FittingPoint.layer = 0;
            FittingPoint.GetComponent<SphereCollider>().enabled = true;
            Rigidbody rbody = gameObject.AddComponent<Rigidbody>();
            rbody.mass = 5f;
            rbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
            gameObject.GetComponent<MeshCollider>().enabled = true;
            gameObject.GetComponent<MeshRenderer>().enabled = true;
            // Attach set the parent to null, so this local position equals the fitting point's
            // world position unless the part has since been reparented.
            transform.localPosition = FittingPoint.transform.position;
            transform.eulerAngles = FittingPoint.transform.eulerAngles;

            mattress.SetActive(false);
            sleepObject.SetActive(false);
        }

        /// <summary>
        /// A new sound is skipped while Sound is already playing, so assemble and disassemble clips
        /// never overlap.
        /// </summary>
        public void PlaySound(AudioClip clip, float pitch = 1f)
        {
            if (!Sound.isPlaying)
            {
                Sound.pitch = pitch;
                Sound.PlayOneShot(clip);
            }
        }
    }

    /// <summary>
    /// Watches its trigger for an object named "Register Plate(Clone)" on the "Wheel" layer and
    /// fits it on a left click. Fitting destroys that object, shows the fixed plate and plays this
    /// object's sound. Once that sound ends, Update destroys the magnet's whole GameObject.
    /// </summary>
    public class PlateMagnet : MonoBehaviour
    {
        public GameObject plate;
        public bool isFitted;
        private FsmBool GUIassemble;
        private AudioSource Sound;
        private Collider heldPlate;

        void Start()
        {
            GUIassemble = PlayMakerGlobals.Instance.Variables.FindFsmBool("GUIassemble");
            Sound = gameObject.GetComponent<AudioSource>();
        }

        void Update()
        {
            // Waiting for the sound to finish keeps the AudioSource alive until the fitting sound
            // has played out.
            if (isFitted && !Sound.isPlaying)
            {
                Destroy(gameObject);
            }
            // Trigger messages come only on physics steps, which some frames lack, so the click
            // that fits the plate held in the trigger is read here.
            else if (!isFitted && heldPlate != null && heldPlate.gameObject.layer == LayerMask.NameToLayer("Wheel") && Input.GetMouseButtonDown(0))
            {
                Attach(heldPlate);
                GUIassemble.Value = false;
            }
        }

        void OnTriggerStay(Collider other)
        {
            if (!isFitted && other.name == "Register Plate(Clone)" && other.gameObject.layer == LayerMask.NameToLayer("Wheel"))
            {
                GUIassemble.Value = true;
                heldPlate = other;
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.name == "Register Plate(Clone)")
            {
                GUIassemble.Value = false;
                heldPlate = null;
            }
        }

        /// <summary>
        /// The incoming plate object is destroyed, and the fixed plate is shown in its place.
        /// </summary>
        public void Attach(Collider pivot_point)
        {
            isFitted = true;
            Sound.Play();
            Destroy(pivot_point.gameObject);
            plate.SetActive(true);
        }
    }
}
