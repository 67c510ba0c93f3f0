/*
 * Listener on onUnlockTech that posts for a chosen tech, or for every tech when tech is -1.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON TECH UNLOCKED")]
    public class OnTechUnlockedListener : ScenarioRTL.EventListener
    {
        private int tech;

        protected override void OnCreate()
        {
            this.tech = ScenarioRTL.Utility.ToInt(this.parameters["tech"]);
        }

        public override void Listen()
        {
            GameMain.gameScenario.onUnlockTech += this.OnTechNotify;
        }

        public override void Close()
        {
            GameMain.gameScenario.onUnlockTech -= this.OnTechNotify;
        }

        /// <summary>
        /// A tech of 0, or a negative value other than -1, never posts.
        /// </summary>
        private void OnTechNotify(int techId)
        {
            if(this.tech == -1)
            {
                this.Post();
            }
            else if(this.tech > 0 && this.tech == techId)
            {
                this.Post();
            }
        }
    }
}
