/*
 * Condition that tests whether a UI panel is active in UIGame.uiPanelActiveMask, and matches the
 * result against flag b.
 */
using UnityEngine;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("IN UIPANEL")]
    public class InUiPanelCondition : ScenarioRTL.Condition
    {
        private EUIPanel uipanel;
        private bool b;

        protected override void OnCreate()
        {
            // ui is a bit index: ui 3 becomes mask value 8.
            this.uipanel = (EUIPanel)(1 << ScenarioRTL.Utility.ToInt(this.parameters["ui"]));
            this.b = ScenarioRTL.Utility.ToBool(this.parameters["b"]);
        }

        public override bool Check()
        {
            // The mask test comes first, and its result is then compared with b.
            return (UIGame.uiPanelActiveMask & this.uipanel) == this.uipanel == this.b;
        }
    }
}
