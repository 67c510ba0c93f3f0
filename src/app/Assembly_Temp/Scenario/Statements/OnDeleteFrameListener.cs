/*
 * Listener that posts whenever the scenario raises onDeleteDysonFrame. Post is subscribed directly
 * in Listen and removed in Close.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON DELETE FRAME")]
    public class OnDeleteFrameListener : ScenarioRTL.EventListener
    {

        protected override void OnCreate()
        {
        }

        public override void Listen()
        {
            GameMain.gameScenario.onDeleteDysonFrame += this.Post;
        }

        public override void Close()
        {
            GameMain.gameScenario.onDeleteDysonFrame -= this.Post;
        }
    }
}
