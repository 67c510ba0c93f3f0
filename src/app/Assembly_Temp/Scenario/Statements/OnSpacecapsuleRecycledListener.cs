/*
 * Listener on onVegetableMined that posts only when the mined id is 9999.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON SPACECAPSULE RECYCLED")]
    public class OnSpacecapsuleRecycledListener : ScenarioRTL.EventListener
    {

        protected override void OnCreate()
        {
        }

        public override void Listen()
        {
            GameMain.gameScenario.onVegetableMined += this.OnMined;
        }

        public override void Close()
        {
            GameMain.gameScenario.onVegetableMined -= this.OnMined;
        }

        /// <summary>
        /// Every other id is ignored, so ordinary mining never posts.
        /// </summary>
        private void OnMined(int vegeId)
        {
            if(vegeId == 9999)
            {
                this.Post();
            }
        }
    }
}
