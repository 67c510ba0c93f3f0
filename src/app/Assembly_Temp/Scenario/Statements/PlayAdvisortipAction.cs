/*
 * Action that requests the advisor tip numbered by parameter tip from the game UI, and completes
 * on its first Logic call.
 */
using UnityEngine;
using System;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("PLAY ADVISORTIP", true)]
    public class PlayAdvisortipAction : ScenarioRTL.Action
    {
        private int tip;

        protected override void OnCreate()
        {
            this.tip = ScenarioRTL.Utility.ToInt(this.parameters["tip"]);
        }

        public override bool Logic()
        {
            UIRoot.instance.uiGame.RequestAdvisorTip(this.tip);
            return true;
        }
    }
}
