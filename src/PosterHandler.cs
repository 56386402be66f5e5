/*
 * Lets the player order the Ruscko restoration by clicking a poster and paying for it at the
 * shop's cash register. Start inserts custom actions into the register's Purchase, No money and
 * Reset order states. Update shows the buy prompt, and on a click it adds the price to the
 * register total and sends PURCHASE. The orderToPay flag links the register's outcome back to this
 * poster: OrderPurchase acts only while the flag is set, then sets the service's order flags,
 * patches the shop's Order FSM and removes the poster's collider and this component.
 */
using MSCLoader;
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;

namespace TheRusckoRestorationProject
{
    public class PosterHandler : MonoBehaviour
    {
        #pragma warning disable CS0108
        FsmInt rusckoKey;
        FsmString guiInteraction;
        FsmBool guiBuy;
        FsmBool normalOrderActive;

        FleetariRusckoService fleetariService;
        PlayMakerFSM cashRegister;
        
        private int price = 29999;
        private string buyText = " Ruscko Restoration: 29 999 MK ";

        private BoxCollider posterCollider;

        private FleetariVoice fleetariLoan;
        
        private bool interactionOn = false; 
        private bool canOrder;
        /// <summary>
        /// Set when this poster adds its price to the register, so a register Purchase caused only
        /// by other items does not run the order; each register state hooked in Start clears it.
        /// </summary>
        private bool orderToPay;
        public GameObject ruscko;
        private GameObject fleetari;

        void Start()
        {
            posterCollider = GetComponent<BoxCollider>();
            fleetariService = gameObject.transform.parent.gameObject.GetComponent<FleetariRusckoService>();
            fleetariLoan =  transform.GetChild(0).gameObject.AddComponent<FleetariVoice>();
            
            guiBuy = PlayMakerGlobals.Instance.Variables.FindFsmBool("GUIbuy");
            guiInteraction = PlayMakerGlobals.Instance.Variables.FindFsmString("GUIinteraction");
            rusckoKey = PlayMakerGlobals.Instance.Variables.FindFsmInt("PlayerKeyRuscko");
            GameObject carroot = transform.root.gameObject;
            fleetari = carroot.transform.Find("LOD/Office/Fleetari").gameObject;
            normalOrderActive = carroot.transform.Find("Order").GetComponent<PlayMakerFSM>().FsmVariables.FindFsmBool("_Order");
            cashRegister = GameObject.Find("REPAIRSHOP").transform.Find("LOD/Store/ShopCashRegister/Register").gameObject.GetComponent<PlayMakerFSM>();
            
            // Each action is inserted at index 0, so it runs before the state's existing actions.
            // Every name must match a register state, because the FirstOrDefault result is used
            // without a null check.
            Dictionary<string, Action> cashControl = new Dictionary<string, Action>()
            {
                {"Purchase", OrderPurchase},
                {"No money", OrderReset},
                {"Reset order", OrderReset}
            };
            foreach (string stateName in cashControl.Keys)
            {
                FsmState cashRegisterState = cashRegister.FsmStates.FirstOrDefault(state => state.Name == stateName);
                FsmCustomAction customAction = new FsmCustomAction {action = cashControl[stateName]};
                List<FsmStateAction> actions = cashRegisterState.Actions.ToList();
                actions.Insert(0, customAction);
                cashRegisterState.Actions = actions.ToArray();
            }
        }

        void Update()
        {
            // The order conditions are checked only every tenth frame; canOrder holds the last
            // result in between.
            if (Time.frameCount % 10 == 0)
                canOrder = AbleToOrder();
            
            // Collider.Raycast tests only the poster's own collider within 2 units, so other
            // geometry in front of it does not hide the prompt.
            if (canOrder && Camera.main != null && posterCollider.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit _, 2f))
            {
                interactionOn = true;
                guiBuy.Value = true;
                guiInteraction.Value = buyText;
                if (cInput.GetButtonDown("Use") || Input.GetMouseButtonDown(0))
                {
                    interactionOn = false;
                    guiBuy.Value = false;
                    guiInteraction.Value = "";
                    orderToPay = true;
                    
                    // The price is added on top of the register's current Total. PURCHASE then
                    // leaves the register to decide whether the player can pay, and it answers
                    // through OrderPurchase or OrderReset.
                    cashRegister.FsmVariables.GetFsmFloat("Total").Value += price;
                    cashRegister.SendEvent("PURCHASE");
                }
            }
            else if (interactionOn)
            {
                interactionOn = false;
                guiBuy.Value = false;
                guiInteraction.Value = "";
            }
        }

        void OrderPurchase()
        {
            if (!orderToPay) return;
            orderToPay = false;
            
            fleetariService.fleetariOrdered = true;
            fleetariService.loanFerndale = true;
            fleetariLoan.StartTalking();
            PlayMakerGlobals.Instance.Variables.FindFsmInt("PlayerKeyFerndale").Value = 1;
            PlayMakerFSM carOrder = GameObject.Find("REPAIRSHOP").transform.Find("Order").GetComponent<PlayMakerFSM>();
            // Each pair gives the index at which FerndaleLoan is inserted into that state of the
            // Order FSM. An index larger than the state's action count makes List.Insert throw.
            Dictionary<string, int> orderControl = new Dictionary<string, int>()
            {
                {"Wait for work", 2},
                {"Ferndale call", 1},
                {"Ferndale wait", 2},
                {"Wait sleep", 3}
            };
            foreach (string stateName in orderControl.Keys)
            {
                FsmState carOrderState = carOrder.FsmStates.FirstOrDefault(state => state.Name == stateName);
                FsmCustomAction customAction = new FsmCustomAction {action = fleetariService.FerndaleLoan};
                List<FsmStateAction> actions = carOrderState.Actions.ToList();
                actions.Insert(orderControl[stateName], customAction);
                carOrderState.Actions = actions.ToArray();
            }
            
            int day = FsmVariables.GlobalVariables.FindFsmInt("GlobalDay").Value;
            // Maps GlobalDay to the previous day in a 1 to 7 cycle: day 3 gives (3 + 5) % 7 + 1 =
            // 2, and day 1 gives 6 % 7 + 1 = 7.
            fleetariService.fleetariDay = (day + 5)%7 + 1;
            
            ruscko.transform.Find("LOD/Dashboard/Knobs/Ignition").gameObject.SetActive(false);
            fleetari.transform.Find("Brochure").gameObject.SetActive(false);
            fleetariService.rusckoKey.SetActive(true);
            // This makes the order one-shot. The actions inserted into the register remain, but
            // orderToPay is now false, so OrderPurchase returns at once.
            Destroy(posterCollider);
            Destroy(this);
        }

        void OrderReset()
        {
            orderToPay = false;
        }
        
        bool AbleToOrder()
        {
            // Ordering is blocked once Fleetari has been ordered, while Fleetari is inactive,
            // while a payment is pending, while the normal order runs, when the Ruscko is not in
            // the yard, or when PlayerKeyRuscko is not 1.
            if (fleetariService.fleetariOrdered || !fleetari.activeSelf || orderToPay 
                || normalOrderActive.Value || !fleetariService.rusckoInYard || rusckoKey.Value != 1)
                return false;
            
            return true;
        }
    }
}
