/*
 * Listener registered as ON LAND PLANET. It reads no parameters and subscribes to no event in
 * Listen or Close.
 */
using UnityEngine;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ON LAND PLANET")]
    public class OnLandPlanetListener : ScenarioRTL.EventListener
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
