/*
 * Places navigation markers each frame for stars, the local star's planets and nearby logistic
 * ships, taking them from a pool of UISpaceGuideEntry objects. _OnInit caches game references.
 * _OnLateUpdate picks candidates, drops those hidden behind bodies of the local system through
 * CheckVisible, and passes each remaining one to SetEntry, which reuses or creates the pool slot
 * at index guidecnt and increments it. ClipEntryPool then closes slots left over from the previous
 * frame before each open entry gets its _LateUpdate. Star pins are stored as feature keys in the
 * game history.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UISpaceGuide : ManualBehaviour
{
    [SerializeField]
    public RectTransform rectTrans;  
    [SerializeField]
    private UISpaceGuideEntry entryPrefab;
    private List<UISpaceGuideEntry> entryPool;
    /// <summary>
    /// Count of pool entries at the front that are open; entries beyond it are closed.
    /// </summary>
    private int entryOpenedCount;
    [NonSerialized]
    public UIGame uiGame;
    [NonSerialized]
    public GameData gameData;
    [NonSerialized]
    public GameHistoryData history;
    [NonSerialized]
    public Player player;
    [NonSerialized]
    public Camera gameCamera;
    [NonSerialized]
    public AstroPose[] astroPoses;
    [NonSerialized]
    public GalaxyData galaxy;
    [NonSerialized]
    public LogisticShipRenderer shipRenderer;

    protected override bool _OnInit()
    {
        this.entryPool = new List<UISpaceGuideEntry>();
        this.uiGame = UIRoot.instance.uiGame;
        this.gameData = (this.data as GameData);
        this.history = this.gameData.history;
        this.player = this.gameData.mainPlayer;
        this.gameCamera = GameCamera.main;
        this.astroPoses = this.gameData.galaxy.astroPoses;
        this.galaxy = this.gameData.galaxy;
        this.shipRenderer = this.gameData.galacticTransport.shipRenderer;
        this.relPos = VectorLF3.zero;
        this.relRot = UnityEngine.Quaternion.identity;
        return true;
    }

    protected override void _OnFree()
    {
        // Entries are destroyed before the list is cleared and the cached references are dropped.
        this.DestroyAllEntries();
        this.entryPool.Clear();
        this.entryOpenedCount = 0;
        this.mouseInStar = 0;
        this.entryPool = null;
        this.uiGame = null;
        this.gameData = null;
        this.history = null;
        this.player = null;
        this.gameCamera = null;
        this.astroPoses = null;
        this.galaxy = null;
        this.shipRenderer = null;
        this.relPos = VectorLF3.zero;
        this.relRot = UnityEngine.Quaternion.identity;
    }

    VectorLF3 relPos = VectorLF3.zero;
    UnityEngine.Quaternion relRot = UnityEngine.Quaternion.identity;

    /// <summary>
    /// Squared ship distances from the scene origin, indexed like the ship array; zero marks a ship
    /// that is not a candidate.
    /// </summary>
    float[] shipDistArray = new float[kMaxObjectCnt];

    /// <summary>
    /// A star whose marker is kept whatever the other tests say; zero matches no star, since the
    /// star loop starts at 1.
    /// </summary>
    [NonSerialized]
    public int mouseInStar;
    private const int kMaxObjectCnt = 1024;

    protected override void _OnLateUpdate()
    {
        bool flag2false = this.player.sailing;
        int guidecnt = 0;

        bool isGuideMissionComplete = false;
        if (this.gameData.guideComplete)
        {
            isGuideMissionComplete = true;
        }
        else
        {
            // Until the guide is complete, markers appear only once the guide mission's elapsed
            // time exceeds 36.
            isGuideMissionComplete = this.gameData.guideMission.elapseTime > 36f;
        }

        if (!VFInput.inFullscreenGUI && isGuideMissionComplete)
        {
            // Astro ids of the local system start at star id times 100, so star 7 gives 700 with
            // planets from 701; with no local star this is 0, which makes CheckVisible skip
            // occlusion.
            int pId0 = (this.gameData.localStar == null) ? 0 : (this.gameData.localStar.id * 100);

            relPos = gameData.relativePos;
            relRot = gameData.relativeRot;
            UnityEngine.Vector3 vector2 = this.gameCamera.transform.position;
            // A scene position becomes universe space as relPos plus the position rotated by
            // relRot; markers use the reverse, rotating universe minus relPos by the inverse.
            VectorLF3 camUPos = relPos + Maths.QRotateLF(relRot, vector2);
            
            // 下面垂直主要用于鼠标状态检测。
            VectorLF3 lhs = Maths.QRotateLF(relRot, this.gameCamera.ScreenPointToRay(Input.mousePosition).direction);
            // While the pointer is over the GUI, the hover test below is skipped.
            bool flag3 = VFInput.onGUI || VFInput.onGUIOperate;

            for (int i = 1; i <= this.galaxy.starCount; i++)
            {
                StarData starData = this.galaxy.StarById(i);

                if (starData == null)
                {
                    continue;
                }

                UnityEngine.Vector3 starPos = UnityEngine.Vector3.zero;

                // 是否需要呈现本恒星空间节点？
                bool flag5 = false;

                if (this.uiGame.dfSpaceGuideOn)
                {
                    if (this.gameData.localStar == starData)
                    {
                        flag5 = true;
                    }

                    if (!flag5 && IsStarPinned(i))
                    {
                        flag5 = true;
                    }

                    if (!flag5)
                    {
                        // A squared-distance test, so the star must lie within about 9.6 million
                        // units of the player (9.6e6 squared is 9.216e13).
                        if ((starData.uPosition - this.player.uPosition).sqrMagnitude < 9.216E+13)
                        {
                            flag5 = true;
                        }
                    }
                }

                if (!flag5 && !flag3)
                {
                    // 以下用于判断玩家的鼠标是否在空间导航中的星球上悬浮。
                    VectorLF3 lhs2 = starData.uPosition - camUPos;
                    // Dot product of the unit mouse ray with the vector to the star; divided by
                    // that vector's length it becomes the cosine of the angle between them, and
                    // above 0.99994 means within roughly 0.6 degrees of the cursor. Stars behind
                    // the camera give a non-positive value and are skipped.
                    double num = lhs.x * lhs2.x + lhs.y * lhs2.y + lhs.z * lhs2.z;
                    if (num > 0.0)
                    {
                        num /= lhs2.magnitude;
                        if (num > 0.99994)
                        {
                            flag5 = true;
                        }
                    }
                }

                if (mouseInStar == i)
                {
                    flag5 = true;
                }

                if (flag5)
                {
                    starPos = (UnityEngine.Vector3)Maths.QInvRotateLF(relRot, starData.uPosition - relPos);
                }

                if (flag5)
                {
                    // Passing the star's astro id keeps the local star from being tested against
                    // itself.
                    flag5 = this.CheckVisible(pId0, i * 100,starData.uPosition, camUPos);
                }

                if (flag5)
                {
                    // The marker gets the scene-space position and a radius 120 less than the
                    // star's view radius.
                    this.SetEntry(ref guidecnt, ESpaceGuideType.Star, i, 0, starPos,starData.viewRadius - 120f);
                }
            }

            if (this.gameData.localStar != null)
            {
                // Checks at most ten planets, stopping at the first slot whose radius is below 1.
                for (int j = pId0 + 1; j <= pId0 + 10; j++)
                {
                    if (this.astroPoses[j].uRadius < 1f)
                    {
                        break;
                    }
                    UnityEngine.Vector3 planetPos = UnityEngine.Vector3.zero;
                    bool flag5 = this.uiGame.dfSpaceGuideOn;
                    if (flag5)
                    {
                        planetPos = (UnityEngine.Vector3)Maths.QInvRotateLF(relRot, this.astroPoses[j].uPos - relPos);
                        
                        // Hides planets farther from the scene origin than systemRadius × 6 ×
                        // 40000; a systemRadius of 2 gives 480000.
                        if (planetPos.magnitude > this.gameData.localStar.systemRadius * 6f * 40000.0)
                        {
                            flag5 = false;
                        }

                        // When not sailing, the planet the player is on gets no marker of its own.
                        if (!flag2false && this.gameData.localPlanet != null && this.gameData.localPlanet.id == j)
                        {
                            flag5 = false;
                        }
                    }

                    if (flag5)
                    {
                        flag5 = this.CheckVisible(pId0, j, this.astroPoses[j].uPos, camUPos);
                    }

                    if (flag5)
                    {
                        this.SetEntry(ref guidecnt, ESpaceGuideType.Planet, j, 0, planetPos, this.astroPoses[j].uRadius);
                    }
                }
            }


            // 检测物流船
            System.Array.Clear(shipDistArray, 0, kMaxObjectCnt);
            // shipDistArray has just been cleared, so nothing from last frame's ships remains;
            // ships are considered only with the guide switch on and a renderer present.
            if (this.uiGame.dfSpaceGuideOn && this.shipRenderer!=null)
            {
                int shipOnArrIdx = 0;
                int shipCount = this.shipRenderer.shipCount;
                if (shipCount > kMaxObjectCnt)
                {
                    shipCount = kMaxObjectCnt;
                }

                 
                ShipRenderingData[] shipsArr = this.shipRenderer.shipsArr;

                VectorLF3 pos;

                float nearestShipDist = float.MaxValue;

                for (int k = 0; k < shipCount; k++)
                {
                    // Only ships whose anim.z is above 0.95 are candidates.
                    if (shipsArr[k].anim.z > 0.95f)
                    {
                        shipDistArray[k] = shipsArr[k].pos.sqrMagnitude;

                        // Keeps ships whose squared distance lies between 160000 and 4e10 (up to
                        // 200000 units) and tracks the nearest; shipOnArrIdx ends one past the
                        // last kept ship and bounds the second pass.
                        if (shipDistArray[k] < 160000 || shipDistArray[k] > 40000000000f)
                        {// 最小观察距离为400.0f。
                            shipDistArray[k] = 0;
                        }
                        else
                        {
                            shipOnArrIdx = k + 1;
                            if (shipDistArray[k] < nearestShipDist)
                            {
                                nearestShipDist = shipDistArray[k];
                            }
                        }
                    }
                    else
                    {
                        shipDistArray[k] = 0;
                    }
                }
                int shipCnt = 4;
                // Multiplying a squared distance by 2.25 admits ships up to 1.5 times the nearest
                // distance: a nearest of 1000 gives 2250000, so ships closer than 1500.
                nearestShipDist = nearestShipDist * 2.25f;

                for (int k = 0; k < shipOnArrIdx; k++)
                {
                    // Zeroed slots fall below 160000 and are skipped.
                    if (shipDistArray[k] < 160000 || shipDistArray[k] >= nearestShipDist)
                        continue;

                    // Ship positions are in scene space, so they are turned into universe space
                    // for the occlusion test while the marker gets the scene position.
                    pos = relPos + Maths.QRotateLF(relRot, shipsArr[k].pos);
                            
                   // Astro id 0 matches no body, so any body of the local system can hide a ship.
                   if(!this.CheckVisible(pId0, 0, pos, camUPos))
                    {
                        continue;
                    }

                    // 这个地方添加物流船，一次最多4个。
                    SetEntry(ref guidecnt, ESpaceGuideType.Ship, 0, shipsArr[k].itemId, shipsArr[k].pos, 3f);
                    // Stops after four ship markers, taken in array order rather than nearest
                    // first.
                    if (--shipCnt == 0)
                    {
                        break;
                    }
                }
            }
        }

        ClipEntryPool(guidecnt);
        for (int l = 0; l < entryOpenedCount; l++)
        {
            entryPool[l]._LateUpdate();
        }
    }

    private bool CheckVisible(int pId0, int astroId, VectorLF3 upos, VectorLF3 camUPos)
    {
        // With no local star nothing is tested, and every target counts as visible.
        if (pId0 <= 99)
        {
            return true;
        }
        VectorLF3 a = upos - camUPos;
        double num = a.magnitude;
        // a becomes the unit direction from camera to target, and num keeps the distance.
        a /= num;
        for (int i = pId0; i < pId0 + 10; i++)
        {
            if (i == astroId)
            {
                continue;
            }
            float num2 = astroPoses[i].uRadius;
            if (num2 < 1f)
            {
                break;
            }
            // Bodies get a 2.5 unit margin, and the star at pId0 a further 5 percent.
            num2 += 2.5f;
            if (i == pId0)
            {
                num2 *= 1.05f;
            }
            VectorLF3 b2 = astroPoses[i].uPos - camUPos;
            double num3 = b2.x * a.x + b2.y * a.y + b2.z * a.z;
            // A body whose projection lies beyond the target or behind the camera can't block it.
            if (num3 >= num)
            {
                continue;
            }
            if (num3 < 0.0)
            {
                continue;
            }
            // Squared perpendicular distance from the body's centre to the sight line; below the
            // padded radius squared, the target is hidden.
            if (b2.x * b2.x + b2.y * b2.y + b2.z * b2.z - num3 * num3 < (double)(num2 * num2))
            {
                return false;
            }
        }
        return true;
    }

    private void SetEntry(ref int _guidecnt, ESpaceGuideType _guideType, int _objId, int _itemId, Vector3 _rpos, float _radius)
    {
        UISpaceGuideEntry uispaceGuideEntry = null;
        // Grows the pool by one when the index reaches its size; the new copy sits beside the
        // prefab and is created and initialised before use.
        if (this.entryPool.Count <= _guidecnt)
        {
            uispaceGuideEntry = Instantiate<UISpaceGuideEntry>(this.entryPrefab, this.entryPrefab.transform.parent);
            uispaceGuideEntry._Create();
            uispaceGuideEntry._Init(this.data);
            this.entryPool.Add(uispaceGuideEntry);
        }
        uispaceGuideEntry = this.entryPool[_guidecnt];
        // Every used slot is opened and set again each frame, whether new or reused.
        uispaceGuideEntry._Open();
        uispaceGuideEntry.Set(_guideType, _objId, _itemId, _rpos, _radius);
        _guidecnt++;
    }

    private void ClipEntryPool(int _guidecnt,bool all =false)
    {
        // Closes slots from the new count up to the old open count, or the whole pool when all is
        // set; going from 7 open to 4 closes 4, 5 and 6, and a frame with no markers closes every
        // open entry.
        for (int i = all? this.entryPool.Count:this.entryOpenedCount, j = _guidecnt; j < i; j++)
        {
            this.entryPool[j]._Close();
        }
        this.entryOpenedCount = _guidecnt;
    }

    private void CloseAllEntries()
    {
        for (int i = 0; i < this.entryPool.Count; i++)
        {
            this.entryPool[i]._Close();
        }
        this.entryOpenedCount = 0;
        this.mouseInStar = 0;
    }

    private void DestroyAllEntries()
    {
        for (int i = 0; i < this.entryPool.Count; i++)
        {
            this.entryPool[i]._Destroy();
        }
        this.entryOpenedCount = 0;
        this.mouseInStar = 0;
    }
 
    public bool IsStarPinned(int starId)
    {
        // Keys are offset by 1010000, so star 5 uses 1010005.
        return this.history.HasFeatureKey(1010000 + starId);
    }

    public void SetStarPin(int starId, bool pin)
    {
        if (pin)
        {
            this.history.RegFeatureKey(1010000 + starId);
        }
        else
        {
            this.history.UnregFeatureKey(1010000 + starId);
        }
    }

    public void ToggleStarPin(int starId)
    {
        int code = 1010000 + starId;
        // Registers the key when it is absent, otherwise unregisters it.
        if (!this.history.HasFeatureKey(code))
        {
            this.history.RegFeatureKey(code);
        }
        else
        {
            this.history.UnregFeatureKey(code);
        }
    }
}
