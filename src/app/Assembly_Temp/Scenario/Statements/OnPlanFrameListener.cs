/*
 * Listener that posts whenever the scenario raises onPlanDysonFrame. Post is subscribed directly
 * in Listen and removed in Close.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON PLAN FRAME")]
    public class OnPlanFrameListener : ScenarioRTL.EventListener
    {

        protected override void OnCreate()
        {
        }

        public override void Listen()
        {
            GameMain.gameScenario.onPlanDysonFrame += this.Post;
        }

        public override void Close()
        {
            GameMain.gameScenario.onPlanDysonFrame -= this.Post;
        }
    }
}
