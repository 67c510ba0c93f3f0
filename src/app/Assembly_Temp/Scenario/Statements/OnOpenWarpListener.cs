/*
 * Listener that posts whenever the scenario raises onWarpModeEnter. Post is subscribed in Listen
 * and removed in Close.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON OPEN WARP")]
    public class OnOpenWarpListener : ScenarioRTL.EventListener
    {

        protected override void OnCreate()
        {
        }

        public override void Listen()
        {
            GameMain.gameScenario.onWarpModeEnter += this.Post;
        }

        public override void Close()
        {
            GameMain.gameScenario.onWarpModeEnter -= this.Post;
        }
    }
}
