/*
 * Plays a positional build sound for each entity the local planet's factory reports as built,
 * chosen by entity size, while the player is on that planet in a running non-demo game. Init and
 * Free add and remove the factory's onBuild handler and must be called as a pair.
 */
using UnityEngine;

public class FactoryAudio : MonoBehaviour
{
    public PlanetData planet;

    /// <summary>
    /// True only while this planet is the local one, its factory is loaded, and a real game is
    /// running.
    /// </summary>
    public bool onPlanet
    {
        get { return this.planet != null &&
                    GameMain.localPlanet == planet &&
                    this.planet.factoryLoaded &&
                    GameMain.isRunning &&
                    GameMain.instance.isMenuDemo == false;
            }
    }

    public void Init()
    {
        Assert.NotNull(planet.factory);
        if(planet.factory != null)
        {
            planet.factory.onBuild += this.OnEntityBuild;
        }
    }

    public void Free()
    {
        Assert.NotNull(planet.factory);
        if(planet.factory != null)
        {
            planet.factory.onBuild -= this.OnEntityBuild;
        }
    }

    private void Update()
    {
        if(this.onPlanet == false)
        {
            return;
        }
    }

    private void OnEntityBuild(int entityId)
    {
        if(this.onPlanet == false || planet.physics == null)
        {
            return;
        }
        // An item missing from the tables leaves a default collider with zero extents, which
        // selects the medium sound.
        EntityData entity = planet.factory.entityPool[entityId];
        var item = LDB.items.Select(entity.protoId);
        var collider = new ColliderData();
        if(item != null)
        {
            PrefabDesc prefab = item.prefabDesc;
            collider = prefab.buildCollider;
        }
        
        // Belts and inserters use the small sound; other entities use the large sound when
        // collider extents x plus z exceed 3.3 (e.g. 2 + 1.5), otherwise the medium one.
        if(entity.beltId > 0)
        {
            VFAudio.Create("build-small", null, entity.pos, true);
        }
        else if(entity.inserterId > 0)
        {
            VFAudio.Create("build-small", null, entity.pos, true);
        }
        else if(collider.ext.x + collider.ext.z > 3.3f)
        {
            VFAudio.Create("build-large", null, entity.pos, true);
        }
        else
        {
            VFAudio.Create("build-medium", null, entity.pos, true);
        }
    }

}
