/*
 * Condition on the stack the main player holds. It compares the held count with count, using
 * comparison c, but only when the held item id equals item.
 */
using UnityEngine;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ITEM IN HAND")]
    public class ItemInHandCondition : ScenarioRTL.Condition
    {
        private int item;
        private ScenarioRTL.ECompare compare;
        private int count;

        protected override void OnCreate()
        {
            this.item = ScenarioRTL.Utility.ToInt(this.parameters["item"]);
            this.compare = ScenarioRTL.Utility.ToCompare(this.parameters["c"]);
            this.count = ScenarioRTL.Utility.ToInt(this.parameters["count"]);
        }

        public override bool Check()
        {
            // An empty hand fails for every comparison, including "less than".
            if(this.gameData.mainPlayer.inhandItemId == 0)
            {
                return false;
            }
            else if(this.gameData.mainPlayer.inhandItemId != this.item)
            {
                return false;
            }
            else
            {
                return ScenarioRTL.Utility.Compare(this.gameData.mainPlayer.inhandItemCount, this.count, this.compare);
            }
        }
    }
}
