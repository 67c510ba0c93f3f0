/*
 * Condition on the contents of the mecha's reactor storage. It compares the count of one item, or
 * of any item when item is -1, with count using comparison c. When b is set, the chamber must also
 * hold a single item type.
 */
using UnityEngine;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("FUEL CHAMBER")]
    public class FuelChamberCondition : ScenarioRTL.Condition
    {
        private int item;
        private ScenarioRTL.ECompare compare;
        private int count;
        /// <summary>
        /// When true, mixing two different item ids in the storage makes Check return false
        /// whatever the comparison.
        /// </summary>
        private bool b;

        protected override void OnCreate()
        {
            this.item = ScenarioRTL.Utility.ToInt(this.parameters["item"]);
            this.compare = ScenarioRTL.Utility.ToCompare(this.parameters["c"]);
            this.count = ScenarioRTL.Utility.ToInt(this.parameters["count"]);
            this.b = ScenarioRTL.Utility.ToBool(this.parameters["b"]);
        }

        public override bool Check()
        {
            StorageComponent storageComponent = this.gameData.mainPlayer.mecha.reactorStorage;
            // Tracks the first non-empty item id and bails out on a different one. For example,
            // grids holding A×10, an empty grid and A×5 give 15 with item -1, while A then B gives
            // false.
            if(this.b)
            {
                int singleItemCount = 0;
                int srcItem = 0;
                for(int i = 0; i < storageComponent.size; i++)
                {
                    if(storageComponent.grids[i].itemId != 0)
                    {
                        if(srcItem != 0 && srcItem != storageComponent.grids[i].itemId)
                        {
                            return false;
                        }
                        srcItem = storageComponent.grids[i].itemId;
                        // With a specific item, other fuel is not counted. A chamber holding only
                        // a different item compares 0 against count.
                        if(item == -1 || item == storageComponent.grids[i].itemId)
                        {
                            singleItemCount += storageComponent.grids[i].count;
                        }
                    }
                }
                return ScenarioRTL.Utility.Compare(singleItemCount, count, compare);
            }
            else
            {
                // Without the single-type rule, matching stacks are simply summed across every
                // grid.
                int totalItemCount = 0;
                for (int i = 0; i < storageComponent.size; i++)
                {
                    if (storageComponent.grids[i].itemId != 0)
                    {
                        if (item == -1 || item == storageComponent.grids[i].itemId)
                        {
                            totalItemCount += storageComponent.grids[i].count;
                        }
                    }
                }
                return ScenarioRTL.Utility.Compare(totalItemCount, count, compare);
            }
        }
    }
}
