/*
 * Condition that compares the main mecha's core energy, as a fraction of its capacity, with a
 * configured percentage, using the comparison given in parameter c.
 */
using UnityEngine;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("CORE ENERGY")]
    public class CoreEnergyCondition : ScenarioRTL.Condition
    {
        private ScenarioRTL.ECompare compare;
        private float ratio;

        protected override void OnCreate()
        {
            this.compare = ScenarioRTL.Utility.ToCompare(this.parameters["c"]);
            // Scales percent to the 0–1 range of the ratio, so 20 becomes 0.2.
            this.ratio = ScenarioRTL.Utility.ToSingle(this.parameters["percent"]) * 0.01f;
        }

        public override bool Check()
        {
            return ScenarioRTL.Utility.Compare(this.gameData.mainPlayer.mecha.coreEnergy / this.gameData.mainPlayer.mecha.coreEnergyCap, this.ratio, this.compare);
        }
    }
}
