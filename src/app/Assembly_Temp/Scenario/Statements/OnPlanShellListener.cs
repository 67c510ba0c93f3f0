/*
 * Listener that posts whenever the scenario raises onPlanDysonShell. Post is subscribed directly
 * in Listen and removed in Close.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON PLAN SHELL")]
    public class OnPlanShellListener : ScenarioRTL.EventListener
    {

        protected override void OnCreate()
        {
        }

        public override void Listen()
        {
            GameMain.gameScenario.onPlanDysonShell += this.Post;
        }

        public override void Close()
        {
            GameMain.gameScenario.onPlanDysonShell -= this.Post;
        }
    }
}
