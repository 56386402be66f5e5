/*
 * Runs a supplied delegate once when its PlayMaker state is entered, then finishes the action
 * immediately.
 */
using System;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;


namespace TheRusckoRestorationProject
{
    internal class FsmCustomAction : FsmStateAction
    {
        public System.Action action = null;

        public override void OnEnter()
        {
            action();
            Finish();
        }
    }
}
