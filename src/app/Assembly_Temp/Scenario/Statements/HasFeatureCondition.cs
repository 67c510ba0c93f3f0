/*
 * Condition that is true when the presence of feature key key in history matches the flag b.
 */
using UnityEngine;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("HAS FEATURE")]
    public class HasFeatureCondition : ScenarioRTL.Condition
    {
        private int key;
        private bool b;

        protected override void OnCreate()
        {
            this.key = ScenarioRTL.Utility.ToInt(this.parameters["key"]);
            this.b = ScenarioRTL.Utility.ToBool(this.parameters["b"]);
        }

        public override bool Check()
        {
            // With b false, this passes only while the key is absent.
            return this.gameData.history.HasFeatureKey(key) == b;
        }
    }
}
