/*
 * Condition that compares a solar sail count with count, using comparison c. When local is set, it
 * reads the local star's Dyson sphere; otherwise it sums the swarms of every Dyson sphere.
 */
using UnityEngine;
using ScenarioRTL;

namespace DSPScenario
{
    [ScenarioRTL.Statement("SOLARSAIL COUNT")]
    public class SolarsailCountCondition : ScenarioRTL.Condition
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
            // Without a local star, the result is false rather than a comparison of 0.
            if (this.local)
            {
                if(this.gameData.localStar == null)
                {
                    return false;
                }
                int c = 0;
                // The local star's index selects its sphere. A star without a sphere counts as 0
                // sails, so "less than" can still pass.
                DysonSphere dysonSphereLocal = this.gameData.dysonSpheres[this.gameData.localStar.index];
                if(dysonSphereLocal != null)
                {
                    c = dysonSphereLocal.swarm.sailCount;
                }
                return ScenarioRTL.Utility.Compare(c, this.count, this.compare);
            }
            else
            {
                // Null entries add nothing, so the total counts only existing spheres.
                int c = 0;
                DysonSphere[] dysonSpheres = this.gameData.dysonSpheres;
                for (int i = 0; i < dysonSpheres.Length; i++)
                {
                    DysonSphere dysonSphere = dysonSpheres[i];
                    if (dysonSphere != null)
                    {
                        c += dysonSphere.swarm.sailCount;
                    }
                }
                return ScenarioRTL.Utility.Compare(c, this.count, this.compare);

            }
        }
    }
}
