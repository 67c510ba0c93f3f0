/*
 * Condition that is true only in Globe view mode once that view mode is ready.
 */
using UnityEngine;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("IS PLANET VIEW")]
    public class IsPlanetViewCondition : ScenarioRTL.Condition
    {
        protected override void OnCreate()
        {
        }

        public override bool Check()
        {
            return UIGame.viewMode == EViewMode.Globe && UIGame.viewModeReady;
        }
    }
}
