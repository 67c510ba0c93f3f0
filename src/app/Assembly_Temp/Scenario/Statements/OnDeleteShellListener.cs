/*
 * Listener that posts whenever the scenario raises onDeleteDysonShell. Post is subscribed directly
 * in Listen and removed in Close.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON DELETE SHELL")]
    public class OnDeleteShellListener : ScenarioRTL.EventListener
    {

        protected override void OnCreate()
        {
        }

        public override void Listen()
        {
            GameMain.gameScenario.onDeleteDysonShell += this.Post;
        }

        public override void Close()
        {
            GameMain.gameScenario.onDeleteDysonShell -= this.Post;
        }
    }
}
