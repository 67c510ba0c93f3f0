/*
 * Condition that matches whether the main player is on the birth planet against flag b.
 */
using UnityEngine;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("IS BIRTH PLANET")]
    public class IsBirthPlanetCondition : ScenarioRTL.Condition
    {
        public bool b;

        protected override void OnCreate()
        {
            this.b = ScenarioRTL.Utility.ToBool(this.parameters["b"]);
        }

        public override bool Check()
        {
            // The chained == evaluates as (planetId == birthPlanetId) == b.
            return this.gameData.mainPlayer.planetId == this.gameData.galaxy.birthPlanetId == this.b;
        }
    }
}
