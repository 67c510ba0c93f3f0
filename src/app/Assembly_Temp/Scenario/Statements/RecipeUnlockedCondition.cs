/*
 * Condition that is true when the unlock state of recipe recipe in history matches the flag
 * unlocked.
 */
using UnityEngine;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("RECIPE UNLOCKED")]
    public class RecipeUnlockedCondition : ScenarioRTL.Condition
    {
        private int recipe;
        private bool unlocked;

        protected override void OnCreate()
        {
            this.recipe = ScenarioRTL.Utility.ToInt(this.parameters["recipe"]);
            this.unlocked = ScenarioRTL.Utility.ToBool(this.parameters["unlocked"]);
        }

        public override bool Check()
        {
            return this.gameData.history.RecipeUnlocked(this.recipe) == this.unlocked;
        }
    }
}
