/*
 * Action that writes parameter log to the Unity console with Debug.Log. It completes on its first
 * Logic call.
 */
using System;
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("LOG", true)]
    public class LogAction : ScenarioRTL.Action
    {
        public string log;

        protected override void OnCreate()
        {
            this.log = this.parameters["log"];
        }

        public override bool Logic()
        {   
            Debug.Log(this.log);
            return true;
        }
    }
}
