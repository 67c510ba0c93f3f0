/*
 * Condition that checks whether the first build preview is out of reach, and matches the result
 * against flag b.
 */
using System.Collections.Generic;
using UnityEngine;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("OUT OF BUILD RANGE")]
    public class OutOfBuildRangeCondition : ScenarioRTL.Condition
    {
        private bool b;

        protected override void OnCreate()
        {
            this.b = ScenarioRTL.Utility.ToBool(this.parameters["b"]);
        }

        public override bool Check()
        {
            PlayerController controller = this.gameData.mainPlayer.controller;
            // Returns false outside the Build command for either value of b.
            if(controller.cmd.type != ECommand.Build)
            {
                return false;
            }
            // Only modes 1 and -1 are examined; any other mode returns false.
            if(controller.cmd.mode == 1 || controller.cmd.mode == -1)
            {
                List<BuildPreview> buildPreviews = this.gameData.mainPlayer.controller.actionBuild.buildPreviews;
                // With no previews, there is nothing to test, so the result is false.
                if ((buildPreviews.Count == 0))
                {
                    return false;
                }
                BuildPreview buildPreview = buildPreviews[0];
                // Only the first preview decides the result: (condition == OutOfReach) is compared
                // with b.
                return buildPreviews[0].condition == EBuildCondition.OutOfReach == this.b;
            }
            return false;
        }
    }
}
