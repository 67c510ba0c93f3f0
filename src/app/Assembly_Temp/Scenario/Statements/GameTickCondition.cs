/*
 * Condition that compares GameMain.gameTick with parameter n, using comparison c. It returns false
 * when there is no game data or while a guide is running.
 */
using UnityEngine;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("GAME TICK")]
    public class GameTickCondition : ScenarioRTL.Condition
    {
        private ScenarioRTL.ECompare compare;
        private int tick;

        protected override void OnCreate()
        {
            this.compare = ScenarioRTL.Utility.ToCompare(this.parameters["c"]);
            this.tick = ScenarioRTL.Utility.ToInt(this.parameters["n"]);
        }

        public override bool Check()
        {
            if(GameMain.data == null)
            {
                return false;
            }
            else if(GameMain.data.guideRunning)
            {
                return false;
            }
            else
            {
                return ScenarioRTL.Utility.Compare(GameMain.gameTick, this.tick, this.compare);
            }
        }
    }
}
