/*
 * Condition that is true when the unlock state of tech tech in history matches the flag unlocked.
 */
using UnityEngine;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("TECH UNLOCKED")]
    public class TechUnlockedCondition : ScenarioRTL.Condition
    {
        private int tech;
        private bool unlocked;

        protected override void OnCreate()
        {
            this.tech = ScenarioRTL.Utility.ToInt(this.parameters["tech"]);
            this.unlocked = ScenarioRTL.Utility.ToBool(this.parameters["unlocked"]);
        }

        public override bool Check()
        {
            return this.gameData.history.TechUnlocked(this.tech) == this.unlocked;
        }
    }
}
