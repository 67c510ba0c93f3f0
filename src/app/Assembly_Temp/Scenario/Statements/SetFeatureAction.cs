/*
 * Action that registers feature key key in history when b is true and unregisters it otherwise. It
 * completes on its first Logic call.
 */
using UnityEngine;
using System;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("SET FEATURE", true)]
    public class SetFeatureAction : ScenarioRTL.Action
    {
        private int key;
        private bool b;

        protected override void OnCreate()
        {
            this.key = ScenarioRTL.Utility.ToInt(this.parameters["key"]);
            this.b = ScenarioRTL.Utility.ToBool(this.parameters["b"]);
        }

        public override bool Logic()
        {
            // Other statements, such as HAS FEATURE, read the same history keys that this changes.
            if(this.b)
            {
                this.gameData.history.RegFeatureKey(this.key);
            }
            else
            {
                this.gameData.history.UnregFeatureKey(key);
            }
            return true;
        }
    }
}
