/*
 * Condition that compares the scenario's space capsule recycle progress with a configured
 * percentage, using comparison c.
 */
using UnityEngine;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("SPACECAPSULE RECYCLE PROGRESS")]
    public class SpacecapsuleRecycleProgressCondition : ScenarioRTL.Condition
    {
        private ScenarioRTL.ECompare compare;
        private float progress;

        protected override void OnCreate()
        {
            this.compare = ScenarioRTL.Utility.ToCompare(this.parameters["c"]);
            // Scales percent to a fraction, so 50 becomes 0.5, on the assumption that progress
            // uses the same 0–1 scale.
            this.progress = ScenarioRTL.Utility.ToSingle(this.parameters["percent"]) * 0.01f;
        }

        public override bool Check()
        {
            return ScenarioRTL.Utility.Compare(GameMain.gameScenario.spaceCapsuleRecycleProgress, this.progress, this.compare);
        }
    }
}
