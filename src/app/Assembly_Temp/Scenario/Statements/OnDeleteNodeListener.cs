/*
 * Listener that posts whenever the scenario raises onDeleteDysonNode. Post is subscribed directly
 * in Listen and removed in Close.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON DELETE NODE")]
    public class OnDeleteNodeListener : ScenarioRTL.EventListener
    {

        protected override void OnCreate()
        {
        }

        public override void Listen()
        {
            GameMain.gameScenario.onDeleteDysonNode += this.Post;
        }

        public override void Close()
        {
            GameMain.gameScenario.onDeleteDysonNode -= this.Post;
        }
    }
}
