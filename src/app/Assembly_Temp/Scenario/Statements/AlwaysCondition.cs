/*
 * Condition registered as ALWAYS whose Check returns true unconditionally, so it never blocks
 * whatever it guards.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ALWAYS")]
    public class AlwaysCondition : ScenarioRTL.Condition
    {
        protected override void OnCreate()
        {
        }

        public override bool Check()
        {
            return true;
        }
    }
}
