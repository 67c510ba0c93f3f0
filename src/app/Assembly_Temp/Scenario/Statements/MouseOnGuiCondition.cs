/*
 * Condition that is true when VFInput.onGUI equals the flag b.
 */
using UnityEngine;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("MOUSE ON GUI")]
    public class MouseOnGuiCondition : ScenarioRTL.Condition
    {
        private bool b;

        protected override void OnCreate()
        {
            this.b = ScenarioRTL.Utility.ToBool(this.parameters["b"]);
        }

        public override bool Check()
        {
            return VFInput.onGUI == this.b;
        }
    }
}
