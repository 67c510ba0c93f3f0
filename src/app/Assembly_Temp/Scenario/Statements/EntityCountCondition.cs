/*
 * Condition that compares an entity count with parameter count, using comparison c. When local is
 * set, it counts the loaded factory of the local planet only; otherwise it sums every factory in
 * the game data.
 */
using UnityEngine;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("ENTITY COUNT")]
    public class EntityCountCondition : ScenarioRTL.Condition
    {
        private ScenarioRTL.ECompare compare;
        private int count;
        private bool local;

        protected override void OnCreate()
        {
            this.compare = ScenarioRTL.Utility.ToCompare(this.parameters["c"]);
            this.count = ScenarioRTL.Utility.ToInt(this.parameters["count"]);
            this.local = ScenarioRTL.Utility.ToBool(this.parameters["local"]);
        }

        public override bool Check()
        {
            // Returns false, not a comparison result, when there is no game data.
            if(GameMain.data == null)
            {
                return false;
            }
            // When there is no local planet, or its factory is not loaded, the result is false
            // even for comparisons that a count of 0 would satisfy.
            if(this.local)
            {
                if(GameMain.localPlanet == null)
                {
                    return false;
                }
                if (!GameMain.localPlanet.factoryLoaded)
                {
                    return false;
                }
                int c = GameMain.localPlanet.factory.entityCount;
                return ScenarioRTL.Utility.Compare(c, this.count, this.compare);
            }
            else
            {
                // Null factory slots add nothing, so the global total counts only factories that
                // exist.
                int c = 0;
                foreach (PlanetFactory planetFactory in this.gameData.factories)
                {
                    if (planetFactory != null)
                    {
                        c += planetFactory.entityCount;
                    }
                }
                return ScenarioRTL.Utility.Compare(c, this.count, this.compare);
            }
        }
    }
}
