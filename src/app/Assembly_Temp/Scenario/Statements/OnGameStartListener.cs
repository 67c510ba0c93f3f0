/*
 * Listener that posts whenever the scenario raises onGameStart. Post is subscribed in Listen and
 * removed in Close.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON GAME START")]
    public class OnGameStartListener : ScenarioRTL.EventListener
    {

        protected override void OnCreate()
        {
        }

        public override void Listen()
        {
            GameMain.gameScenario.onGameStart += this.Post;
        }

        public override void Close()
        {
            GameMain.gameScenario.onGameStart -= this.Post;
        }
    }
}
