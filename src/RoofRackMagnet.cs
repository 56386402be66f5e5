/*
 * Snaps a roof rack part onto its FittingPoint and releases it again. While the part is on the
 * Wheel layer and inside the fitting point's trigger, OnTriggerStay records that collider, and
 * Update fits the part on a left click through Attach. Once the part is fitted, Update keeps it
 * parented and lets a right click on partCollider call Detach, which restores physics and the
 * fitting point's collider.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace TheRusckoRestorationProject
{
    public class RoofRackMagnet : MonoBehaviour
    {
        #pragma warning disable CS0108
        FsmBool GUIassemble;
        FsmBool GUIdisassemble;

        /// <summary>
        /// Whenever this is true and the part has no parent, Update puts the part back under
        /// FittingPoint at zero offset and rotation.
        /// </summary>
        public bool isFitted = false;
        bool mouseOver = false;
        Collider fittingCollider;

        public Collider partCollider;
        public GameObject FittingPoint;
        public AudioSource Sound;
        public AudioClip AssembleSound;
        public AudioClip DisassembleSound;
        
        private Collider rusckoRoofCollider;

        // Use this for initialization
        void Start()
        {
            GUIassemble = PlayMakerGlobals.Instance.Variables.FindFsmBool("GUIassemble");
            GUIdisassemble = PlayMakerGlobals.Instance.Variables.FindFsmBool("GUIdisassemble");
            rusckoRoofCollider = FittingPoint.transform.root.Find("Colliders/coll5").gameObject.GetComponent<Collider>();
        }

        // Update is called once per frame
        void Update()
        {
            if (isFitted)
            {
                if (transform.parent == null)
                {
                    transform.parent = FittingPoint.transform;
                    transform.localPosition = Vector3.zero;
                    transform.localEulerAngles = Vector3.zero;
                }

                // The nearest physics hit within 1 unit must be partCollider itself, so anything
                // closer to the camera hides the disassemble prompt.
                if (Camera.main != null && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 1f) && hit.collider == partCollider)
                {
                    mouseOver = true;
                    GUIdisassemble.Value = true;
                    if (Input.GetMouseButtonDown(1))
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

        void OnTriggerStay(Collider other)
        {
            // Only the FittingPoint object counts, and only while the part is unfitted and on the
            // Wheel layer; the collider is kept for the click in Update.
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

        public void Attach(Collider pivot_point, bool playSound = true)
        {
            isFitted = true;
            if (playSound) PlaySound(AssembleSound);
            // Disabling the pivot's collider ends trigger messages from it. Removing the Rigidbody
            // lets the part follow its new parent instead of being simulated on its own.
            pivot_point.GetComponent<Collider>().enabled = false;
            Destroy(gameObject.GetComponent<Rigidbody>());
            
            transform.parent = pivot_point.transform;
            transform.localPosition = Vector3.zero;
            transform.localEulerAngles = Vector3.zero;
            // Attach sets the tag to Untagged and Detach sets it back to PART, so the tag shows
            // whether the part is loose.
            gameObject.tag = "Untagged";
        }

        public void Detach()
        {
            isFitted = false;
            PlaySound(DisassembleSound);
            gameObject.tag = "PART";
            transform.parent = null;
            FittingPoint.GetComponent<Collider>().enabled = true;
            
            // A new Rigidbody is created on every detach because Attach destroyed the old one; its
            // mass of 25 and continuous collision detection are set each time.
            Rigidbody attachmentRigidbody = gameObject.AddComponent<Rigidbody>();
            attachmentRigidbody.mass = 25f;
            attachmentRigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
        }
        
        public void PlaySound(AudioClip clip, float pitch = 1)
        {
            // If the source is still playing, the clip is skipped rather than queued.
            if (!Sound.isPlaying)
            {
                Sound.pitch = pitch;
                Sound.PlayOneShot(clip);
            }
        }
    }
}
