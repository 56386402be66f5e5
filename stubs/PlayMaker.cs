// Stand-in for the PlayMaker state machines (HutongGames.PlayMaker), not the real library: states whose
// actions run in order on entering, events along transitions, variables and globals, and the few
// standard actions the game's stand-in machines are made of.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// Variables are found by type and name; the first match wins, and null comes back when none
    /// matches. Entering a state begins each enabled action in order, and an action that raises an
    /// event stops the rest; that event is followed afterwards. Once every enabled action has
    /// finished, the machine follows FINISHED. Update polls the unfinished actions the same way.
    /// </summary>
    public class NamedVariable
    {
        public string Name { get; set; }
    }

    public class FsmBool : NamedVariable { public bool Value { get; set; } }
    public class FsmInt : NamedVariable { public int Value { get; set; } }
    public class FsmFloat : NamedVariable { public float Value { get; set; } }
    public class FsmString : NamedVariable { public string Value { get; set; } = ""; }

    public class FsmVariables
    {
        readonly List<NamedVariable> variables = new List<NamedVariable>();

        public static FsmVariables GlobalVariables => PlayMakerGlobals.Instance.Variables;

        T Find<T>(string name) where T : NamedVariable { return variables.OfType<T>().FirstOrDefault(v => v.Name == name); }

        public FsmBool FindFsmBool(string name) { return Find<FsmBool>(name); }
        public FsmInt FindFsmInt(string name) { return Find<FsmInt>(name); }
        public FsmFloat FindFsmFloat(string name) { return Find<FsmFloat>(name); }
        public FsmString FindFsmString(string name) { return Find<FsmString>(name); }
        public FsmBool GetFsmBool(string name) { return Find<FsmBool>(name); }
        public FsmFloat GetFsmFloat(string name) { return Find<FsmFloat>(name); }

        /// <summary>Declares a variable, as the machine's author does in the editor.</summary>
        public T Add<T>(string name) where T : NamedVariable, new()
        {
            var variable = new T { Name = name };
            variables.Add(variable);
            return variable;
        }
    }

    public class PlayMakerGlobals
    {
        public static PlayMakerGlobals Instance { get; private set; } = new PlayMakerGlobals();
        public FsmVariables Variables { get; } = new FsmVariables();

        internal static void Reset() { Instance = new PlayMakerGlobals(); }
    }

    public class FsmStateAction
    {
        internal PlayMakerFSM fsm;

        public bool Enabled { get; set; } = true;
        public bool Finished { get; private set; }

        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        public void Finish() { Finished = true; }

        internal void Begin(PlayMakerFSM owner) { fsm = owner; Finished = false; OnEnter(); }
    }

    public class FsmState
    {
        internal readonly Dictionary<string, string> transitions = new Dictionary<string, string>();

        public string Name { get; set; }
        public FsmStateAction[] Actions { get; set; } = new FsmStateAction[0];

        /// <summary>Adds a transition: the event leads from this state to the target state.</summary>
        public FsmState On(string eventName, string target) { transitions[eventName] = target; return this; }
    }

    public class PlayMakerFSM : MonoBehaviour
    {
        readonly Dictionary<string, string> globalTransitions = new Dictionary<string, string>();
        string raised;

        public string FsmName { get; set; } = "FSM";
        public FsmState[] FsmStates { get; set; } = new FsmState[0];
        public FsmVariables FsmVariables { get; } = new FsmVariables();
        public FsmState ActiveState { get; private set; }
        public string ActiveStateName => ActiveState?.Name;

        public FsmState AddState(string name, params FsmStateAction[] actions)
        {
            var state = new FsmState { Name = name, Actions = actions };
            FsmStates = FsmStates.Concat(new[] { state }).ToArray();
            return state;
        }

        public void AddGlobalTransition(string eventName, string target) { globalTransitions[eventName] = target; }

        /// <summary>The machine starts in its first state.</summary>
        void Start()
        {
            if (ActiveState == null && FsmStates.Length > 0) Enter(FsmStates[0]);
        }

        void Update()
        {
            if (ActiveState == null) return;
            foreach (var action in ActiveState.Actions.Where(a => a.Enabled && !a.Finished).ToList())
            {
                action.OnUpdate();
                if (raised != null) break;
            }
            Continue();
        }

        public void SendEvent(string eventName)
        {
            if (enabled && ActiveState != null) Follow(eventName);
        }

        /// <summary>Moves along the active state's transition for the event, or else the global one.</summary>
        void Follow(string eventName)
        {
            if (ActiveState.transitions.TryGetValue(eventName, out var target) || globalTransitions.TryGetValue(eventName, out target))
                Enter(FsmStates.First(s => s.Name == target));
        }

        internal void Raise(string eventName) { raised = eventName; }

        void Enter(FsmState state)
        {
            ActiveState = state;
            raised = null;
            foreach (var action in state.Actions.Where(a => a.Enabled).ToList())
            {
                action.Begin(this);
                if (raised != null) break;
            }
            Continue();
        }

        /// <summary>Follows an event an action raised, or FINISHED once every enabled action has finished.</summary>
        void Continue()
        {
            var eventName = raised ?? (ActiveState.Actions.All(a => !a.Enabled || a.Finished) ? "FINISHED" : null);
            raised = null;
            if (eventName != null) Follow(eventName);
        }
    }
}

namespace HutongGames.PlayMaker.Actions
{
    public class SetBoolValue : FsmStateAction
    {
        public FsmBool boolVariable;
        public bool boolValue;
        public override void OnEnter() { boolVariable.Value = boolValue; Finish(); }
    }

    public class SetFloatValue : FsmStateAction
    {
        public FsmFloat floatVariable;
        public float floatValue;
        public override void OnEnter() { floatVariable.Value = floatValue; Finish(); }
    }

    public class FloatSubtract : FsmStateAction
    {
        public FsmFloat floatVariable;
        public FsmFloat subtract;
        public override void OnEnter() { floatVariable.Value -= subtract.Value; Finish(); }
    }

    /// <summary>Raises lessThan, equal or greaterThan as float1 compares to float2.</summary>
    public class FloatCompare : FsmStateAction
    {
        public FsmFloat float1;
        public FsmFloat float2;
        public string lessThan;
        public string equal;
        public string greaterThan;

        public override void OnEnter()
        {
            fsm.Raise(float1.Value < float2.Value ? lessThan : float1.Value == float2.Value ? equal : greaterThan);
            Finish();
        }
    }

    /// <summary>Stores the distance between two objects.</summary>
    public class GetDistance : FsmStateAction
    {
        public GameObject gameObject;
        public GameObject target;
        public FsmFloat storeResult;

        public override void OnEnter()
        {
            storeResult.Value = Vector3.Distance(gameObject.transform.position, target.transform.position);
            Finish();
        }
    }

    /// <summary>Finishes once the time, in seconds, has passed.</summary>
    public class Wait : FsmStateAction
    {
        /// <summary>
        /// This stub has no finish event field, so a waiting state can leave only by FINISHED,
        /// whereas the library's Wait can also send an event of its own.
        /// </summary>
        public FsmFloat time;
        float start;

        public override void OnEnter() { start = Time.time; OnUpdate(); }
        public override void OnUpdate() { if (Time.time - start >= time.Value) Finish(); }
    }
}
