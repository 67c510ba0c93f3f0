/*
 * Listener on onFiveSecond that posts only when the counter it receives is a multiple of n.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON FIVE SECOND")]
    public class OnFiveSecondListener : ScenarioRTL.EventListener
    {
        private int n;

        protected override void OnCreate()
        {
            this.n = ScenarioRTL.Utility.ToInt(this.parameters["n"]);
            // Clamping n to at least 1 avoids a modulo by zero; with n of 1, every event posts.
            if(this.n < 1)
            {
                this.n = 1;
            }
        }

        public override void Listen()
        {
            GameMain.gameScenario.onFiveSecond += this.OnResponse;
        }

        public override void Close()
        {
            GameMain.gameScenario.onFiveSecond -= this.OnResponse;
        }

        private void OnResponse(int f)
        {
            // For example, with n = 3 it posts on counters 0, 3, 6 and so on.
            if(f % this.n == 0)
            {
                this.Post();
            }
        }
    }
}
