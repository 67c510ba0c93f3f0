/*
 * Action that stays unfinished for f Logic calls. Logic returns false until the call count reaches
 * f and returns true from then on.
 */
using System;
using UnityEngine;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("WAIT")]
    public class WaitAction : ScenarioRTL.Action
    {
        private int f;
        private int cur;

        protected override void OnCreate()
        {
            this.f = ScenarioRTL.Utility.ToInt(this.parameters["f"]);
        }

        public override bool Logic()
        {
            this.cur++;
            // For example, with f = 3 the calls return false, false, true. cur is clamped to f and
            // never reset, so later calls keep returning true, and an f of 0 or less finishes on
            // the first call.
            if (this.cur >= this.f)
            {
                this.cur = this.f;
                return true;
            }
            return false;
        }
    }
}
