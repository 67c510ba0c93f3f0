/*
 * Listener registered as ON LEAVE PLANET. It reads no parameters and subscribes to no event in
 * Listen or Close.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON LEAVE PLANET")]
    public class OnLeavePlanetListener : ScenarioRTL.EventListener
    {

        protected override void OnCreate()
        {
        }

        public override void Listen()
        {
        }

        public override void Close()
        {
        }
    }
}
