/*
 * Listener on onRandomTip that posts only for the tip id given in parameter rt.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON RANDOM TIP")]
    public class OnRandomTipListener : ScenarioRTL.EventListener
    {
        private int rt;

        protected override void OnCreate()
        {
            this.rt = ScenarioRTL.Utility.ToInt(this.parameters["rt"]);
        }

        public override void Listen()
        {
            GameMain.gameScenario.onRandomTip += this.OnTip;
        }

        public override void Close()
        {
            GameMain.gameScenario.onRandomTip -= this.OnTip;
        }

        /// <summary>
        /// There is no wildcard: only an exact match with rt posts.
        /// </summary>
        private void OnTip(int tipId)
        {
            if(this.rt == tipId)
            {
                this.Post();
            }
        }
    }
}
