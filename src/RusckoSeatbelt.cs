/*
 * Lets the player buckle and unbuckle the seatbelt by clicking its sphere collider while seated,
 * mirroring the state into the global PlayMaker bool PlayerSeatbeltsOn. The player counts as
 * seated when the drive parent found under LOD/DriverHeadPivot has any child. Fastening swaps the
 * open and closed belt models and raises the break force and torque of the pivot's
 * ConfigurableJoint from 300 to 600; leaving the seat while fastened undoes all of it.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace TheRusckoRestorationProject
{
    public class RusckoSeatbelt : MonoBehaviour
    {
        public GameObject ruscko;
        public AudioClip fastenSeatbelt;
        public AudioClip releaseSeatbelt;

        private AudioSource seatbeltAudio;

        private GameObject seatbeltOpen;
        private GameObject seatbeltClosed;
        

        private GameObject drivingModePivot;
        private Transform playerDriveParent;

        private string openSeatbelt = " Unbuckle seatbelt ";
        private string closeSeatbelt = " Fasten seatbelt ";
        private SphereCollider beltCollider;
        private bool interactionOn;
        private FsmBool guiUse;
        private FsmString guiInteraction;

        /// <summary>
        /// fastened must stay in step with the two models: every change to it toggles both models
        /// exactly once.
        /// </summary>
        private bool fastened;
        private bool drivingModeActive;

        private FsmBool playerSeatbelt;

        void Start()
        {
            seatbeltAudio = gameObject.GetComponent<AudioSource>();
            // Child 0 and child 1 are the open and closed models; they are only ever toggled, so
            // their starting active states must be opposite.
            seatbeltOpen = transform.GetChild(0).gameObject;
            seatbeltClosed = transform.GetChild(1).gameObject;

            drivingModePivot = ruscko.transform.Find("LOD/DriverHeadPivot").gameObject;
            playerDriveParent = drivingModePivot.transform.GetChild(0).GetChild(0);

            beltCollider = gameObject.GetComponent<SphereCollider>();

            guiUse = PlayMakerGlobals.Instance.Variables.FindFsmBool("GUIuse");
            guiInteraction = PlayMakerGlobals.Instance.Variables.FindFsmString("GUIinteraction");

            playerSeatbelt = PlayMakerGlobals.Instance.Variables.FindFsmBool("PlayerSeatbeltsOn");
        }

        void Update()
        {
            if(Time.frameCount % 10 == 0)
            {
                // Updated only every tenth frame, so the hover code below may use a value up to
                // nine frames old.
                drivingModeActive = playerDriveParent.childCount != 0;

                // Leaving the seat while fastened unbuckles the belt, flips both models back and
                // returns the joint to its open break force.
                if (!drivingModeActive && fastened)
                {
                    fastened = false;
                    playerSeatbelt.Value = false;
                    ConfigurableJoint joint = drivingModePivot.GetComponent<ConfigurableJoint>();
                    joint.breakForce = 300;
                    joint.breakTorque = 300;
                    seatbeltOpen.SetActive(!seatbeltOpen.activeSelf);
                    seatbeltClosed.SetActive(!seatbeltClosed.activeSelf);
                    seatbeltAudio.PlayOneShot(releaseSeatbelt);
                }
            }            

            RaycastHit hit;
            // Casts a ray from the mouse through the main camera against the belt's own collider
            // only, up to 1 unit.
            if (drivingModeActive && Camera.main != null && beltCollider.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1f))
            {
                interactionOn = true;
                guiUse.Value = true;
                guiInteraction.Value = fastened ? openSeatbelt : closeSeatbelt;

                // childCount is checked live here because drivingModeActive can be stale.
                if (Input.GetMouseButtonDown(0) && playerDriveParent.childCount != 0)
                {
                    interactionOn = false;
                    fastened = !fastened;
                    seatbeltAudio.PlayOneShot(fastened ? fastenSeatbelt : releaseSeatbelt);
                    playerSeatbelt.Value = fastened;

                    seatbeltOpen.SetActive(!seatbeltOpen.activeSelf);
                    seatbeltClosed.SetActive(!seatbeltClosed.activeSelf);

                    ConfigurableJoint joint = drivingModePivot.GetComponent<ConfigurableJoint>();
                    joint.breakForce = fastened ? 600 : 300;
                    joint.breakTorque = fastened ? 600 : 300;
                }
            }
            else
            {
                // The prompt is cleared only on the frame hovering ends, so the GUI is left alone
                // while this belt was not showing it.
                if (interactionOn)
                {
                    interactionOn = false;
                    guiUse.Value = false;
                    guiInteraction.Value = "";
                }
            }
        }
    }
}
