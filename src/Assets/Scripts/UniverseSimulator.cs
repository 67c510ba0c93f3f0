/*
 * Holds the shared look settings that each StarSimulator samples: gradients, a light curve and one
 * flare per spectral class. It also owns the per-star simulators and the local star's planet
 * simulators. OnGameLoaded builds one StarSimulator per galaxy star plus the space audio, and
 * OnGameShut frees the audio. GameTick refreshes galaxy poses, then moves the background stars,
 * every star and every registered planet. SetLocalStar sizes the planet slot array that
 * SetPlanetSimulator fills and FindPlanetSimulator reads.
 */
using System;
using UnityEngine;

public class UniverseSimulator : MonoBehaviour
{
    public GalaxyData galaxyData;

    /// <summary>
    /// Indexed by star index and filled in OnGameLoaded.
    /// </summary>
    [NonSerialized]
    public StarSimulator[] starSimulators;

    /// <summary>
    /// Sized to the local star's planets by SetLocalStar; null when there is no local star.
    /// </summary>
    [NonSerialized]
    public PlanetSimulator[] planetSimulators;
    public StarSimulator starPrefab;
    public Transform backgroundStarsPrefab;

    [NonSerialized]
    public Transform backgroundStars;

    public Gradient sunBodyColor1;

    public Gradient sunBodyColor2;

    public Gradient sunHaloColor;

    public Gradient sunLightColor;

    public AnimationCurve sunLightMultiplier = AnimationCurve.Constant(0f, 1f, 1f);

    public Gradient sunsetColor0;

    public Gradient sunsetColor1;

    public Gradient sunsetColor2;

    public Gradient sunshaftColor;

    public Gradient sunAtmosColor;

    public Gradient sunriseAtmosColor;

    public Flare sunFlareM;

    public Flare sunFlareK;

    public Flare sunFlareG;

    public Flare sunFlareF;

    public Flare sunFlareA;

    public Flare sunFlareB;

    public Flare sunFlareO;

    public Flare sunFlareX;

    public Flare sunFlareN;

    public Flare sunFlareD;

    [NonSerialized]
    public SpaceAudio spaceAudio;

    /// <summary>
    /// Distances under 10,000 pass through unchanged with scale 1. Beyond that, the distance
    /// becomes 10,000 × (ln(d / 10,000) + 1), which is continuous at 10,000, and vscale is the
    /// ratio of new to old distance. Example: d = 100,000 maps to about 33,026, with vscale ≈
    /// 0.330.
    /// </summary>
    public static void VirtualMapping(double x, double y, double z, out Vector3 vpos, out float vscale)
    {
        double num = Math.Sqrt(x * x + y * y + z * z);
        if (num < 10000.0)
        {
            vpos.x = (float)x;
            vpos.y = (float)y;
            vpos.z = (float)z;
            vscale = 1f;
            return;
        }
        double num2 = (Math.Log(num / 10000.0) + 1.0) * 10000.0 / num;
        vpos.x = (float)(x * num2);
        vpos.y = (float)(y * num2);
        vpos.z = (float)(z * num2);
        vscale = (float)num2;
    }

    /// <summary>
    /// The same mapping, measured from campos: the offset is compressed and campos is added back,
    /// so objects near the camera keep their true position.
    /// </summary>
    public static void VirtualMapping(double x, double y, double z, Vector3 campos, out Vector3 vpos, out float vscale)
    {
        x -= (double)campos.x;
        y -= (double)campos.y;
        z -= (double)campos.z;
        double num = Math.Sqrt(x * x + y * y + z * z);
        if (num < 10000.0)
        {
            vpos.x = (float)(x + (double)campos.x);
            vpos.y = (float)(y + (double)campos.y);
            vpos.z = (float)(z + (double)campos.z);
            vscale = 1f;
            return;
        }
        double num2 = (Math.Log(num / 10000.0) + 1.0) * 10000.0 / num;
        vpos.x = (float)(x * num2 + (double)campos.x);
        vpos.y = (float)(y * num2 + (double)campos.y);
        vpos.z = (float)(z * num2 + (double)campos.z);
        vscale = (float)num2;
    }

    public void OnGameLoaded()
    {
        this.backgroundStars = UnityEngine.Object.Instantiate<Transform>(this.backgroundStarsPrefab, base.transform);
        // Slot i holds galaxyData.stars[i]. The lookups by star.index elsewhere rely on each
        // star's index equalling its position in stars.
        this.starSimulators = new StarSimulator[galaxyData.starCount];
        for (int i = 0; i < galaxyData.starCount; i++)
        {
            StarData star = galaxyData.stars[i];
            this.starSimulators[i] = Instantiate<StarSimulator>(this.starPrefab, base.transform);
            // The owner must be set before SetStarData, which samples its gradients and flares.
            this.starSimulators[i].universeSimulator = this;
            this.starSimulators[i].SetStarData(star);
            this.starSimulators[i].gameObject.name = star.displayName;
            this.starSimulators[i].gameObject.layer = 24;
            this.starSimulators[i].gameObject.SetActive(true);
        }
        GameObject gameObject = new GameObject("Space Audio");
        gameObject.transform.parent = base.transform;
        this.spaceAudio = gameObject.AddComponent<SpaceAudio>();
        this.spaceAudio.Init();
    }

    public void OnGameBegin()
    {
    }

    public void OnGameEnd()
    {
    }

    public void OnGameShut()
    {
        this.spaceAudio.Free();
        this.spaceAudio = null;
    }

    public StarSimulator FindStarSimulator(StarData star)
    {
        // Returns null before the simulators are built or when star is null.
        if (this.starSimulators != null && star != null)
        {
            return this.starSimulators[star.index];
        }
        return null;
    }

    public PlanetSimulator FindPlanetSimulator(PlanetData planet)
    {
        // Only planets of the current local star are found. The bounds check and the match on
        // planetData make a missing or outdated slot return null.
        if (planet != null && this.planetSimulators != null && GameMain.localStar == planet.star && this.planetSimulators.Length > planet.index)
        {
            PlanetSimulator planetSimulator = this.planetSimulators[planet.index];
            if (planetSimulator != null && planetSimulator.planetData == planet)
            {
                return planetSimulator;
            }
        }
        return null;
    }

    public StarSimulator LocalStarSimulator()
    {
        if (this.starSimulators != null && GameMain.localStar != null)
        {
            return this.starSimulators[GameMain.localStar.index];
        }
        return null;
    }

    public void SetLocalStar(StarData star)
    {
        if (star == null)
        {
            this.planetSimulators = null;
            return;
        }
        // Replacing the array drops any simulators registered for the previous local star.
        this.planetSimulators = new PlanetSimulator[star.planetCount];
    }

    public void SetPlanetSimulator(PlanetSimulator sim, PlanetData planet)
    {
        // Planet data is always applied. The simulator is registered only when a slot array exists
        // and its planet belongs to the local star.
        sim.SetPlanetData(planet);
        if (this.planetSimulators != null && planet.star == GameMain.localStar)
        {
            this.planetSimulators[planet.index] = sim;
        }
    }

    public void OnUpdate()
    {
    }

    public void GameTick(double time)
    {
        // Background stars sit at the camera position. On a planet they take the inverse planet
        // rotation; in space they are unrotated.
        this.backgroundStars.position = Camera.main.transform.position;
        if (GameMain.localPlanet != null)
        {
            this.backgroundStars.rotation = Quaternion.Inverse(GameMain.localPlanet.runtimeRotation);
        }
        else
        {
            this.backgroundStars.rotation = Quaternion.identity;
        }
        // UpdatePoses runs before the star and planet updates below, which read universe
        // positions.
        this.galaxyData.UpdatePoses(time);
        Vector3 position = GameMain.mainPlayer.position;
        VectorLF3 uPosition = GameMain.mainPlayer.uPosition;
        Vector3 position2 = GameCamera.main.transform.position;
        Quaternion rotation = GameCamera.main.transform.rotation;
        // Every star receives the same snapshot of player and camera for this tick; empty planet
        // slots are skipped.
        for (int i = 0; i < this.starSimulators.Length; i++)
        {
            this.starSimulators[i].UpdateUniversalPosition(position, uPosition, position2, rotation);
        }
        if (this.planetSimulators != null)
        {
            for (int j = 0; j < this.planetSimulators.Length; j++)
            {
                if (this.planetSimulators[j] != null)
                {
                    this.planetSimulators[j].UpdateUniversalPosition(position, uPosition, position2);
                }
            }
        }
    }

    public void OnProcedureDraw()
    {
    }
}
