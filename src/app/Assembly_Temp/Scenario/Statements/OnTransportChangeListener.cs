using UnityEngine;

namespace DSPScenario
{
    /// <summary>
    /// Subscribes to nothing, so this listener never posts.
    /// </summary>
    [ScenarioRTL.Statement("ON TRANSPORT CHANGE")]
    public class OnTransportChangeListener : ScenarioRTL.EventListener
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
