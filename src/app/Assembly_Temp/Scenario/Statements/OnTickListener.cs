/*
 * Listener on onTick that posts only on ticks that are a multiple of n.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON TICK")]
    public class OnTickListener : ScenarioRTL.EventListener
    {
        private int n;

        protected override void OnCreate()
        {
            this.n = ScenarioRTL.Utility.ToInt(this.parameters["n"]);
            // Clamping n to at least 1 avoids a modulo by zero; with n of 1, every tick posts.
            if(this.n < 1)
            {
                this.n = 1;
            }
        }

        public override void Listen()
        {
            GameMain.gameScenario.onTick += this.OnResponse;
        }

        public override void Close()
        {
            GameMain.gameScenario.onTick -= this.OnResponse;
        }

        private void OnResponse(long f)
        {
            // The tick is a long, so n is widened to long; for example, n = 60 posts on ticks 0,
            // 60, 120 and so on.
            if(f % (long)this.n == 0)
            {
                this.Post();
            }
        }
    }
}
