/*
 * Listener that posts when the scenario raises onBuild for a matching item proto. Listen
 * subscribes the handler and Close removes it, so the two calls must be paired.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON BUILD")]
    public class OnBuildListener : ScenarioRTL.EventListener
    {
        private int item;

        protected override void OnCreate()
        {
            this.item = ScenarioRTL.Utility.ToInt(this.parameters["item"]);
        }

        public override void Listen()
        {
            GameMain.gameScenario.onBuild += this.OnBuild;
        }

        public override void Close()
        {
            GameMain.gameScenario.onBuild -= this.OnBuild;
        }

        /// <summary>
        /// An item of -1 posts for every build, and a positive item posts only for that proto. An
        /// item of 0, or any other negative value, never posts. planetId is not read.
        /// </summary>
        private void OnBuild(int planetId, int protoId)
        {
            if(this.item == -1)
            {
                this.Post();
            }
            else if(this.item > 0 && this.item == protoId)
            {
                this.Post();
            }
        }
    }
}
