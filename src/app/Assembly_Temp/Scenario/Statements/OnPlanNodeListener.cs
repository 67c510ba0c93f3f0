/*
 * Listener that posts whenever the scenario raises onPlanDysonNode. Post is subscribed in Listen
 * and removed in Close.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON PLAN NODE")]
    public class OnPlanNodeListener : ScenarioRTL.EventListener
    {

        protected override void OnCreate()
        {
        }

        public override void Listen()
        {
            GameMain.gameScenario.onPlanDysonNode += this.Post;
        }

        public override void Close()
        {
            GameMain.gameScenario.onPlanDysonNode -= this.Post;
        }
    }
}
