/*
 * Drives the Ruscko's three-position interior light switch, where state 0 is on, 1 follows the
 * doors and 2 is off. Update polls the door FSMs' Open flags in door mode and handles clicks on
 * the switch. SwitchLight applies the result to the light object and the lamp material.
 */
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;

namespace TheRusckoRestorationProject
{
    public class RusckoInteriorLight : MonoBehaviour
    {
        public int lightState = 0;
        public GameObject[] doors;
        public Transform ruscko;
        /// <summary>
        /// Holds one Open flag for each entry in doors, in the same order; Start fills it.
        /// </summary>
        private List<FsmBool> doorsOpen = new List<FsmBool>();

        private Transform lightSwitch;
        private GameObject light;
        private Material lightMaterial;
        private SphereCollider switchCollider;
        private AudioSource switchSound;
        
        private string[] lightStatesText = {" *ON* | DOOR OPEN | OFF ", " ON | *DOOR OPEN* | OFF ", " ON | DOOR OPEN | *OFF* "};
        private Vector3[] switchStates = { new Vector3(0, 0, -20), new Vector3(0, 0, 0), new Vector3(0, 0, 20) };
        
        private FsmBool guiUse;
        private FsmString guiInteraction;
        
        private bool interactionOn = false;
        private Collider rusckoRoofCollider;

        void Start()
        {
            foreach (GameObject door in doors)
                doorsOpen.Add(door.GetComponent<PlayMakerFSM>().FsmVariables.GetFsmBool("Open"));
            lightSwitch = transform.GetChild(0);
            light = transform.GetChild(1).gameObject;
            // sharedMaterials edits the material asset itself, so the intensity change reaches
            // every renderer that uses it.
            lightMaterial = GetComponent<MeshRenderer>().sharedMaterials[2];
            switchCollider = GetComponent<SphereCollider>();
            switchSound = GetComponent<AudioSource>();
            
            guiUse = PlayMakerGlobals.Instance.Variables.FindFsmBool("GUIuse");
            guiInteraction = PlayMakerGlobals.Instance.Variables.FindFsmString("GUIinteraction");
            rusckoRoofCollider = ruscko.Find("Colliders/coll5").gameObject.GetComponent<Collider>();
            
            lightSwitch.localEulerAngles = switchStates[lightState];
            SwitchLight(lightState == 0);
        }

        void Update()
        {
            // In door mode the light is re-evaluated every tenth frame and turns on when any door
            // reports Open.
            if (Time.frameCount % 10 == 0 && lightState == 1)
                SwitchLight(doorsOpen.Any(open => open.Value == true));
            
            // The ray must hit the switch's sphere collider within 1 unit, and the nearest physics
            // hit within 1 unit must be the roof collider coll5.
            if (Camera.main != null && switchCollider.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit _, 1f) 
                                    && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 1f) && hit.collider == rusckoRoofCollider)
            {
                interactionOn = true;
                guiUse.Value = true;
                guiInteraction.Value = lightStatesText[lightState];
                
                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
                {
                    bool playSound = true;
                    // A left click moves the state toward on and a right click moves it toward
                    // off. At either end the state stays and no sound plays, so a left click in
                    // state 0 leaves it at 0 silently.
                    if (Input.GetMouseButtonDown(0))
                    {
                        if (lightState > 0) lightState--;
                        else playSound = false;
                    }
                    else
                    {
                        if (lightState < 2) lightState++;
                        else playSound = false;
                    }

                    if (playSound)
                        switchSound.Play();
                    lightSwitch.localEulerAngles = switchStates[lightState];
                    // The light is recomputed at once, so it does not wait for the ten-frame poll
                    // after a switch change.
                    SwitchLight(lightState == 0 || (lightState == 1 && doorsOpen.Any(open => open.Value == true)));
                }
            }
            else if (interactionOn)
            {
                interactionOn = false;
                guiUse.Value = false;
                guiInteraction.Value = "";
            }
        }

        void SwitchLight(bool lightOn)
        {
            light.SetActive(lightOn);
            lightMaterial.SetFloat("_Intensity", lightOn ? 1.5f : 0);
        }
    }
}
