/*
 * Listener that posts whenever the scenario raises onSailModeEnter. Post is subscribed directly in
 * Listen and removed in Close.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON SAILMODE ENTER")]
    public class OnSailmodeEnterListener : ScenarioRTL.EventListener
    {

        protected override void OnCreate()
        {
        }

        public override void Listen()
        {
            GameMain.gameScenario.onSailModeEnter += this.Post;
        }

        public override void Close()
        {
            GameMain.gameScenario.onSailModeEnter -= this.Post;
        }
    }
}
