/*
 * Drives an inspection window for one belt splitter: a dedicated camera renders the splitter into
 * a render texture, and four slot circles, four filter circles and four arrows are laid out around
 * that picture, one set per connection slot A to D. Each frame _OnUpdate re-reads the splitter
 * from the cargo traffic pool and its four connections from the factory, moves the widgets so they
 * follow the main camera's yaw, and styles each slot through the SetCircle* helpers. Click
 * handlers change the splitter through SetPriority or outFilter and only adjust tooltips
 * themselves, so the visible state catches up on the next update. _OnOpen must cache factory and
 * traffic before any lookup works; without them every path closes the window or returns.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

/// <summary>
/// Lifecycle hooks come in pairs: _OnCreate and _OnDestroy own the render texture, while _OnOpen
/// and _OnClose own the cached factory, traffic and player references and the sixteen button event
/// subscriptions.
/// </summary>
public class UISplitterWindow : ManualBehaviour
{
	/// <summary>
	/// Index into traffic.splitterPool; 0 means no splitter is shown, and _OnUpdate closes the
	/// window whenever it sees 0.
	/// </summary>
	public int splitterId
	{
		get
		{
			return this._splitterId;
		}
		set
		{
			// Assigning the same id again does nothing, so OnSplitterIdChange (title, model and
			// layout choice) runs only when the inspected splitter really changes.
			if (this._splitterId != value)
			{
				this._splitterId = value;
				this.OnSplitterIdChange();
			}
		}
	}
	protected override void _OnCreate()
	{
		// The texture takes its pixel size from the image rect at creation time, truncated to int,
		// with a 24-bit depth buffer so the 3D model depth-sorts. A rect resized later keeps the
		// texture at its original resolution.
		this.rtex = new RenderTexture((int)this.splitterImageTrans.rect.width, (int)this.splitterImageTrans.rect.height, 24, RenderTextureFormat.ARGB32);
		// The camera draws into rtex and the RawImage shows the same texture, which is how the
		// live 3D view of the splitter appears inside the UI.
		this.splitterCamera.targetTexture = this.rtex;
		this.splitterImage.texture = this.rtex;
    }
	protected override void _OnDestroy()
	{
		// Both users are detached before the texture is destroyed, so neither the camera nor the
		// image keeps a reference to a destroyed object.
		this.splitterCamera.targetTexture = null;
		this.splitterImage.texture = null;
		if (this.rtex != null)
		{
			UnityEngine.Object.Destroy(this.rtex);
			this.rtex = null;
		}
	}

	protected override bool _OnInit()
	{
		return true;
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnOpen()
	{
		// factory, traffic and player are cached only when a local planet with a factory exists;
		// otherwise they stay null and the first _OnUpdate closes the window.
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			this.factory = GameMain.localPlanet.factory;
			this.traffic = this.factory.cargoTraffic;
			this.player = GameMain.mainPlayer;
			this.splitterShot.SetActive(true);
			// Now that factory and traffic are set, OnSplitterIdChange can resolve an id assigned
			// earlier and pick the model and layout for it.
			this.OnSplitterIdChange();
		}
		// Every += here has a matching -= in _OnClose; the same four handlers serve all slots and
		// get the slot index as their int argument.
		this.beltACircle.onClick += this.OnCircleClick;
		this.beltBCircle.onClick += this.OnCircleClick;
		this.beltCCircle.onClick += this.OnCircleClick;
		this.beltDCircle.onClick += this.OnCircleClick;
		this.beltACircle.onRightClick += this.OnCircleRightClick;
		this.beltBCircle.onRightClick += this.OnCircleRightClick;
		this.beltCCircle.onRightClick += this.OnCircleRightClick;
		this.beltDCircle.onRightClick += this.OnCircleRightClick;
		this.beltAFilterCircle.onClick += this.OnCircleFilterClick;
		this.beltBFilterCircle.onClick += this.OnCircleFilterClick;
		this.beltCFilterCircle.onClick += this.OnCircleFilterClick;
		this.beltDFilterCircle.onClick += this.OnCircleFilterClick;
		this.beltAFilterCircle.onRightClick += this.OnCircleFilterRightClick;
		this.beltBFilterCircle.onRightClick += this.OnCircleFilterRightClick;
		this.beltCFilterCircle.onRightClick += this.OnCircleFilterRightClick;
		this.beltDFilterCircle.onRightClick += this.OnCircleFilterRightClick;

		// Moves the window to the end of its parent's children so it draws above its sibling
		// windows.
		this.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		// The player's inspect target is cleared only when it is an entity whose splitterId
		// matches this window's splitter, so closing does not cancel an unrelated inspection.
		if (this.splitterId != 0)
		{
			PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
			// This check reads player and factory, so it has to run before those fields are set to
			// null a few lines below.
			if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && this.factory.entityPool[actionInspect.inspectId].splitterId == this.splitterId)
			{
				actionInspect.InspectNothing();
			}
		}
		// Resetting the id goes through the property, so the change hook can run; clearing the
		// cached references afterwards makes later handler calls fail their null guard and return.
		this.splitterId = 0;
		this.factory = null;
		this.traffic = null;
		this.player = null;
		// Hides whichever splitter model OnSplitterIdChange last activated together with the
		// render setup, so a reopened window starts with no model showing.
		this.splitterGo.SetActive(false);
		this.splitterShot.SetActive(false);
		this.beltACircle.onClick -= this.OnCircleClick;
		this.beltBCircle.onClick -= this.OnCircleClick;
		this.beltCCircle.onClick -= this.OnCircleClick;
		this.beltDCircle.onClick -= this.OnCircleClick;
		this.beltACircle.onRightClick -= this.OnCircleRightClick;
		this.beltBCircle.onRightClick -= this.OnCircleRightClick;
		this.beltCCircle.onRightClick -= this.OnCircleRightClick;
		this.beltDCircle.onRightClick -= this.OnCircleRightClick;
		this.beltAFilterCircle.onClick -= this.OnCircleFilterClick;
		this.beltBFilterCircle.onClick -= this.OnCircleFilterClick;
		this.beltCFilterCircle.onClick -= this.OnCircleFilterClick;
		this.beltDFilterCircle.onClick -= this.OnCircleFilterClick;
		this.beltAFilterCircle.onRightClick -= this.OnCircleFilterRightClick;
		this.beltBFilterCircle.onRightClick -= this.OnCircleFilterRightClick;
		this.beltCFilterCircle.onRightClick -= this.OnCircleFilterRightClick;
		this.beltDFilterCircle.onRightClick -= this.OnCircleFilterRightClick;
	}

	/// <summary>
	/// Per-frame refresh: validate the splitter, orient the preview camera, place the circles and
	/// arrows around the preview, then style each slot from its connection and the splitter's
	/// priority and filter state.
	/// </summary>
	protected override void _OnUpdate()
	{
		if (this.splitterId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		// A pool entry whose id differs from the requested index means the splitter at that index
		// is gone or the slot now holds something else, so the window closes instead of showing
		// stale data.
		SplitterComponent sp = this.traffic.splitterPool[this.splitterId];
		if (sp.id != this.splitterId)
		{
			this._Close();
			return;
		}
		// Multiplying the main camera rotation by the inverse of the splitter entity's rotation
		// gives the camera's rotation in the splitter's local frame, so the preview sees the
		// splitter from the same angle as the player.
		Quaternion rt2mn = GameCamera.main.transform.rotation;
		Quaternion lt2wd = this.factory.entityPool[this.traffic.splitterPool[this.splitterId].entityId].rot;
		Quaternion wd2lt = Quaternion.Inverse(lt2wd);
		rt2mn = wd2lt * rt2mn;
		this.splitterCamera.transform.localRotation = rt2mn;
		Vector3 mnEurAng = rt2mn.eulerAngles;
		// eulerAngles returns pitch in 0..360, and any pitch outside the open range 30..90 is
		// replaced by 30. For example, 45 stays 45, while 350 (looking slightly up) and exactly 90
		// both become 30, so the preview always looks down on the model.
		mnEurAng.x = ((mnEurAng.x > 30 && mnEurAng.x < 90) ? mnEurAng.x : 30);
		this.splitterCamera.transform.localRotation = Quaternion.Euler(mnEurAng);
		Vector3 fwd = this.splitterCamera.transform.forward;
		// Type 0 orbits at 0.25 up and 1.75 back along the camera forward; types 1 and 2 both take
		// the else branch with 0.35 up and 1.95 back.
		if (this.splitterType == 0)
		{
			this.splitterCamera.transform.localPosition = this.splitterGo.transform.up * 0.25f - fwd * 1.75f;
		}
		else
		{
			this.splitterCamera.transform.localPosition = this.splitterGo.transform.up * 0.35f - fwd * 1.95f;
		}
		// camYaw drives every widget angle below; the +90 puts slot A at the top of the circle
		// when the yaw is 0.
		float camYaw = this.splitterCamera.transform.localEulerAngles.y;
		float rotZ = camYaw + 90f;
		float cosA = 0f;
		float cosC = 0f;
		// Types 0 and 2 spread the slots at 90° steps going clockwise. With camYaw 0, aRad is π/2,
		// giving A at (0,119), B at (119,0), C at (0,-119) and D at (-119,0).
		if (this.splitterType == 0 || this.splitterType == 2)
		{
			float aRad = rotZ * Mathf.Deg2Rad;
			float bRad = aRad - 1.57079632679f;
			float cRad = bRad - 1.57079632679f;
			float dRad = cRad - 1.57079632679f;
			// The slot circles sit on a radius of 119, the same value as SMALL_RADIUS, and are
			// rounded to whole units so the UI lands on integer positions.
			this.beltACircleTrans.anchoredPosition = new Vector2(Mathf.Round(119 * Mathf.Cos(aRad)), Mathf.Round(119 * Mathf.Sin(aRad)));
			this.beltBCircleTrans.anchoredPosition = new Vector2(Mathf.Round(119 * Mathf.Cos(bRad)), Mathf.Round(119 * Mathf.Sin(bRad)));
			this.beltCCircleTrans.anchoredPosition = new Vector2(Mathf.Round(119 * Mathf.Cos(cRad)), Mathf.Round(119 * Mathf.Sin(cRad)));
			this.beltDCircleTrans.anchoredPosition = new Vector2(Mathf.Round(119 * Mathf.Cos(dRad)), Mathf.Round(119 * Mathf.Sin(dRad)));
			// The filter circles use the larger radius 136 (LARGE_RADIUS) along the same angles,
			// so each filter circle sits just outside its slot circle.
			this.beltAFilterCircleTrans.anchoredPosition = new Vector2(Mathf.Round(136 * Mathf.Cos(aRad)), Mathf.Round(136 * Mathf.Sin(aRad)));
			this.beltBFilterCircleTrans.anchoredPosition = new Vector2(Mathf.Round(136 * Mathf.Cos(bRad)), Mathf.Round(136 * Mathf.Sin(bRad)));
			this.beltCFilterCircleTrans.anchoredPosition = new Vector2(Mathf.Round(136 * Mathf.Cos(cRad)), Mathf.Round(136 * Mathf.Sin(cRad)));
			this.beltDFilterCircleTrans.anchoredPosition = new Vector2(Mathf.Round(136 * Mathf.Cos(dRad)), Mathf.Round(136 * Mathf.Sin(dRad)));
			// Arrows sit on the inner radius 88 (ARROW_RADIUS), between the preview and the
			// circles, at the same angle as their slot.
			this.arrowATrans.anchoredPosition = new Vector2(Mathf.Round(88 * Mathf.Cos(aRad)), Mathf.Round(88 * Mathf.Sin(aRad)));
			this.arrowBTrans.anchoredPosition = new Vector2(Mathf.Round(88 * Mathf.Cos(bRad)), Mathf.Round(88 * Mathf.Sin(bRad)));
			this.arrowCTrans.anchoredPosition = new Vector2(Mathf.Round(88 * Mathf.Cos(cRad)), Mathf.Round(88 * Mathf.Sin(cRad)));
			this.arrowDTrans.anchoredPosition = new Vector2(Mathf.Round(88 * Mathf.Cos(dRad)), Mathf.Round(88 * Mathf.Sin(dRad)));
		}
		else if (this.splitterType == 1)
		{
			// Type 1 puts two pairs on opposite sides: A and B share the side at aRad2, and C and
			// D share the side half a turn away.
			float aRad2 = rotZ * Mathf.Deg2Rad;
			float bRad2 = aRad2 - 3.14159265359f;
			// halfSpacing separates the two circles of a pair by one circle width plus a 24-unit
			// gap. For example, a 40-wide circle gives (40+24)*0.5 = 32, so A and B sit 64 apart
			// vertically.
			float halfSpacing = (this.beltACircleTrans.rect.width + 24f) * 0.5f;
			float radius = 164f;
			float radiusY = radius;
			// The ellipse is narrower than it is tall: radiusX is 0.85*164 = 139.4 and radiusY is
			// 164. At camYaw 0, side A is at about (0,164) and side C at about (0,-164).
			float radiusX = 0.85f * radius;
			// cosA and cosC are kept outside this branch because the type 1 arrow rotations
			// further down tilt by them; for the other types they stay 0.
			cosA = Mathf.Cos(aRad2);
			cosC = Mathf.Cos(bRad2);
			float sideAX = Mathf.Round(radiusX * cosA);
			float sideAY = Mathf.Round(radiusY * Mathf.Sin(aRad2));
			float sideCX = Mathf.Round(radiusX * cosC);
			float sideCY = Mathf.Round(radiusY * Mathf.Sin(bRad2));
			// Within each pair, the first slot (A or C) is shifted down by halfSpacing and the
			// second (B or D) up by it, around the shared side point.
			Vector2 posA = new Vector2(sideAX, sideAY - halfSpacing);
			Vector2 posB = new Vector2(sideAX, sideAY + halfSpacing);
			Vector2 posC = new Vector2(sideCX, sideCY - halfSpacing);
			Vector2 posD = new Vector2(sideCX, sideCY + halfSpacing);
			this.beltACircleTrans.anchoredPosition = posA;
			this.beltBCircleTrans.anchoredPosition = posB;
			this.beltCCircleTrans.anchoredPosition = posC;
			this.beltDCircleTrans.anchoredPosition = posD;
			// In this layout each filter circle takes exactly the same position as its slot
			// circle, with no larger radius.
			this.beltAFilterCircleTrans.anchoredPosition = new Vector2(sideAX, sideAY - halfSpacing);
			this.beltBFilterCircleTrans.anchoredPosition = new Vector2(sideAX, sideAY + halfSpacing);
			this.beltCFilterCircleTrans.anchoredPosition = new Vector2(sideCX, sideCY - halfSpacing);
			this.beltDFilterCircleTrans.anchoredPosition = new Vector2(sideCX, sideCY + halfSpacing);
			float arrowRadius = 88f;
			// Each arrow keeps its slot's direction from the center but is pulled in to radius 88,
			// so the arrows stay inside the circle ring whatever the pair offsets are.
			Vector2 arrowPosA = posA.normalized * arrowRadius;
			Vector2 arrowPosB = posB.normalized * arrowRadius;
			Vector2 arrowPosC = posC.normalized * arrowRadius;
			Vector2 arrowPosD = posD.normalized * arrowRadius;
			this.arrowATrans.anchoredPosition = arrowPosA;
			this.arrowBTrans.anchoredPosition = arrowPosB;
			this.arrowCTrans.anchoredPosition = arrowPosC;
			this.arrowDTrans.anchoredPosition = arrowPosD;
		}
		int beltA;
		int beltB;
		int beltC;
		int beltD;
		bool driving0;
		bool driving2;
		bool driving4;
		bool driving6;
		int otherSlot;
		// Connection slots 0..3 map to belts A..D. A belt id above 0 means the slot is connected,
		// and the driving flag puts the slot on the output path below and its absence on the input
		// path.
		this.factory.ReadObjectConn(sp.entityId, 0, out driving0, out beltA, out otherSlot);
		this.factory.ReadObjectConn(sp.entityId, 1, out driving2, out beltB, out otherSlot);
		this.factory.ReadObjectConn(sp.entityId, 2, out driving4, out beltC, out otherSlot);
		this.factory.ReadObjectConn(sp.entityId, 3, out driving6, out beltD, out otherSlot);
		int slot = 0;
		bool hasInput = false;
		bool hasOutput = false;
		// Type 1 arrows turn by up to 12° depending on the cosine of their side's angle, so they
		// lean as the pairs swing around the ellipse.
		float arrowTilt = 12f;
		if (beltA > 0)
		{
			slot = 0;
			if (driving0)
			{
				hasOutput = true;
				// A slot counts as output priority only if it is output0 and outPriority is set; a
				// non-zero outFilter then shows the item icon instead of the plain priority mark.
				if (sp.output0 == sp.beltA && sp.outPriority)
				{
					if (sp.outFilter == 0)
					{
						this.SetCircleOutputPriority(slot);
					}
					else
					{
						this.SetCircleOutputFilter(slot, sp.outFilter);
					}
					// The slot index is stored in the button that the priority or filter styling
					// shows, matching the argument the click handlers expect.
					this.beltAFilterCircle.data = slot;
				}
				else
				{
					this.SetCircleOutput(slot);
					this.beltACircle.data = slot;
				}
				// For types 0 and 2 the output angle follows 90 + camYaw − 90·slot (A 90, B 0, C
				// −90, D −180), and the input angle is 180° from it, so input and output arrows
				// point in opposite directions along the same spoke.
				if (this.splitterType == 1)
				{
					this.arrowATrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -270f + camYaw - cosA * arrowTilt));
				}
				else
				{
					this.arrowATrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -270f + camYaw));
				}
			}
			else
			{
				hasInput = true;
				// Input priority is shown when this slot's belt is input0 and inPriority is set;
				// in both branches the slot index goes into the main circle's data.
				if (sp.input0 == sp.beltA && sp.inPriority)
				{
					this.SetCircleInputPriority(slot);
					this.beltACircle.data = slot;
				}
				else
				{
					this.SetCircleInput(slot);
					this.beltACircle.data = slot;
				}
				if (this.splitterType == 1)
				{
					this.arrowATrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -90f + camYaw - cosA * arrowTilt));
				}
				else
				{
					this.arrowATrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -90f + camYaw));
				}
			}
			// Both buttons of a connected slot are marked updating, whichever of the two is
			// visible.
			this.beltACircle.updating = true;
			this.beltAFilterCircle.updating = true;
		}
		else
		{
			slot = 0;
			// An unconnected slot hides its circle, its filter circle and its arrow; hasInput and
			// hasOutput are left unchanged.
			this.SetCircleNoConn(slot);
		}
		// Slot B follows the same logic as A with belt B. In type 1 its tilt has the opposite sign
		// from A's because it shares A's side.
		if (beltB > 0)
		{
			slot = 1;
			if (driving2)
			{
				hasOutput = true;
				if (sp.output0 == sp.beltB && sp.outPriority)
				{
					if (sp.outFilter == 0)
					{
						this.SetCircleOutputPriority(slot);
					}
					else
					{
						this.SetCircleOutputFilter(slot, sp.outFilter);
					}
					this.beltBFilterCircle.data = slot;
				}
				else
				{
					this.SetCircleOutput(slot);
					this.beltBCircle.data = slot;
				}
				if (this.splitterType == 1)
				{
					this.arrowBTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -270f + camYaw + cosA * arrowTilt));
				}
				else
				{
					this.arrowBTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, camYaw));
				}
			}
			else
			{
				hasInput = true;
				if (sp.input0 == sp.beltB && sp.inPriority)
				{
					this.SetCircleInputPriority(slot);
					this.beltBCircle.data = slot;
				}
				else
				{
					this.SetCircleInput(slot);
					this.beltBCircle.data = slot;
				}
				if (this.splitterType == 1)
				{
					this.arrowBTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -90f + camYaw + cosA * arrowTilt));
				}
				else
				{
					this.arrowBTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -180f + camYaw));
				}
			}
			this.beltBCircle.updating = true;
			this.beltBFilterCircle.updating = true;
		}
		else
		{
			slot = 1;
			this.SetCircleNoConn(slot);
		}
		// Slot C's angles are A's turned by 180° (output −90, input −270) because in both layouts
		// C sits half a turn from A; its type 1 tilt uses cosC.
		if (beltC > 0)
		{
			slot = 2;
			if (driving4)
			{
				hasOutput = true;
				if (sp.output0 == sp.beltC && sp.outPriority)
				{
					if (sp.outFilter == 0)
					{
						this.SetCircleOutputPriority(slot);
					}
					else
					{
						this.SetCircleOutputFilter(slot, sp.outFilter);
					}
					this.beltCFilterCircle.data = slot;
				}
				else
				{
					this.SetCircleOutput(slot);
					this.beltCCircle.data = slot;
				}
				if (this.splitterType == 1)
				{
					this.arrowCTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -90f + camYaw - cosC * arrowTilt));
				}
				else
				{
					this.arrowCTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -90f + camYaw));
				}
			}
			else
			{
				hasInput = true;
				if (sp.input0 == sp.beltC && sp.inPriority)
				{
					this.SetCircleInputPriority(slot);
					this.beltCCircle.data = slot;
				}
				else
				{
					this.SetCircleInput(slot);
					this.beltCCircle.data = slot;
				}
				if (this.splitterType == 1)
				{
					this.arrowCTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -270f + camYaw - cosC * arrowTilt));
				}
				else
				{
					this.arrowCTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -270f + camYaw));
				}
			}
			this.beltCCircle.updating = true;
			this.beltCFilterCircle.updating = true;
		}
		else
		{
			slot = 2;
			this.SetCircleNoConn(slot);
		}
		// Slot D uses the −180/0 pair, a full step clockwise from C, and its type 1 tilt has the
		// opposite sign from C's because it shares C's side.
		if (beltD > 0)
		{
			slot = 3;
			if (driving6)
			{
				hasOutput = true;
				if (sp.output0 == sp.beltD && sp.outPriority)
				{
					if (sp.outFilter == 0)
					{
						this.SetCircleOutputPriority(slot);
					}
					else
					{
						this.SetCircleOutputFilter(slot, sp.outFilter);
					}
					this.beltDFilterCircle.data = slot;
				}
				else
				{
					this.SetCircleOutput(slot);
					this.beltDCircle.data = slot;
				}
				if (this.splitterType == 1)
				{
					this.arrowDTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -90f + camYaw + cosC * arrowTilt));
				}
				else
				{
					this.arrowDTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -180f + camYaw));
				}
			}
			else
			{
				hasInput = true;
				if (sp.input0 == sp.beltD && sp.inPriority)
				{
					this.SetCircleInputPriority(slot);
					this.beltDCircle.data = slot;
				}
				else
				{
					this.SetCircleInput(slot);
					this.beltDCircle.data = slot;
				}
				if (this.splitterType == 1)
				{
					this.arrowDTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -270f + camYaw + cosC * arrowTilt));
				}
				else
				{
					this.arrowDTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, camYaw));
				}
			}
			this.beltDCircle.updating = true;
			this.beltDFilterCircle.updating = true;
		}
		else
		{
			slot = 3;
			this.SetCircleNoConn(slot);
		}
		// Legend 1 shows when at least one connected slot is an input; otherwise it is hidden and
		// the legend3 text is enabled. Legends 2 and 4 do the same for outputs.
		if (hasInput)
		{
			this.legend1.gameObject.SetActive(true);
			this.legend3.enabled = false;
		}
		else
		{
			this.legend1.gameObject.SetActive(false);
			this.legend3.enabled = true;
		}
		if (hasOutput)
		{
			this.legend2.gameObject.SetActive(true);
			this.legend4.enabled = false;
			// This early return skips the two lines after the block, which run only when no slot
			// is an output.
			return;
		}
		this.legend2.gameObject.SetActive(false);
		this.legend4.enabled = true;
	}

	/// <summary>
	/// Styles slot 0..3 as a plain input. Any other slot value changes nothing, and the same holds
	/// for every SetCircle* helper.
	/// </summary>
	public void SetCircleInput(int slot)
	{
		if (slot == 0)
		{
			if (this.filterCircleA.activeSelf)
			{
				this.filterCircleA.SetActive(false);
			}
			// The arrow is enabled only when the circle was hidden, which works because
			// SetCircleNoConn always hides the circle and the arrow together.
			if (!this.circleA.activeSelf)
			{
				this.circleA.SetActive(true);
				this.arrowA.enabled = true;
			}
			this.arrowA.color = this.inputColor;
			// Every transition of the button gets the input colours, so normal, hover and pressed
			// states all match the arrow.
			for (int i = 0; i < this.beltACircle.transitions.Length; i++)
			{
				this.beltACircle.transitions[i].normalColor = this.inputColor;
				this.beltACircle.transitions[i].mouseoverColor = this.inputMouseoverColor;
				this.beltACircle.transitions[i].pressedColor = this.inputPressedColor;
			}
			this.beltACircle.tips.tipText = this.inputString;
			return;
		}
		else if (slot == 1)
		{
			if (this.filterCircleB.activeSelf)
			{
				this.filterCircleB.SetActive(false);
			}
			if (!this.circleB.activeSelf)
			{
				this.circleB.SetActive(true);
				this.arrowB.enabled = true;
			}
			this.arrowB.color = this.inputColor;
			for (int j = 0; j < this.beltBCircle.transitions.Length; j++)
			{
				this.beltBCircle.transitions[j].normalColor = this.inputColor;
				this.beltBCircle.transitions[j].mouseoverColor = this.inputMouseoverColor;
				this.beltBCircle.transitions[j].pressedColor = this.inputPressedColor;
			}
			this.beltBCircle.tips.tipText = this.inputString;
			return;
		}
		else if (slot == 2)
		{
			if (this.filterCircleC.activeSelf)
			{
				this.filterCircleC.SetActive(false);
			}
			if (!this.circleC.activeSelf)
			{
				this.circleC.SetActive(true);
				this.arrowC.enabled = true;
			}
			this.arrowC.color = this.inputColor;
			for (int k = 0; k < this.beltCCircle.transitions.Length; k++)
			{
				this.beltCCircle.transitions[k].normalColor = this.inputColor;
				this.beltCCircle.transitions[k].mouseoverColor = this.inputMouseoverColor;
				this.beltCCircle.transitions[k].pressedColor = this.inputPressedColor;
			}
			this.beltCCircle.tips.tipText = this.inputString;
			return;
		}
		else
		{
			if (slot != 3)
			{
				return;
			}
			if (this.filterCircleD.activeSelf)
			{
				this.filterCircleD.SetActive(false);
			}
			if (!this.circleD.activeSelf)
			{
				this.circleD.SetActive(true);
				this.arrowD.enabled = true;
			}
			this.arrowD.color = this.inputColor;
			for (int l = 0; l < this.beltDCircle.transitions.Length; l++)
			{
				this.beltDCircle.transitions[l].normalColor = this.inputColor;
				this.beltDCircle.transitions[l].mouseoverColor = this.inputMouseoverColor;
				this.beltDCircle.transitions[l].pressedColor = this.inputPressedColor;
			}
			this.beltDCircle.tips.tipText = this.inputString;
			return;
		}
	}

	/// <summary>
	/// Same steps as SetCircleInput, using the output colours and outputString.
	/// </summary>
	public void SetCircleOutput(int slot)
	{
		if (slot == 0)
		{
			if (this.filterCircleA.activeSelf)
			{
				this.filterCircleA.SetActive(false);
			}
			if (!this.circleA.activeSelf)
			{
				this.circleA.SetActive(true);
				this.arrowA.enabled = true;
			}
			this.arrowA.color = this.outputColor;
			for (int i = 0; i < this.beltACircle.transitions.Length; i++)
			{
				this.beltACircle.transitions[i].normalColor = this.outputColor;
				this.beltACircle.transitions[i].mouseoverColor = this.outputMouseoverColor;
				this.beltACircle.transitions[i].pressedColor = this.outputPressedColor;
			}
			this.beltACircle.tips.tipText = this.outputString;
			return;
		}
		else if (slot == 1)
		{
			if (this.filterCircleB.activeSelf)
			{
				this.filterCircleB.SetActive(false);
			}
			if (!this.circleB.activeSelf)
			{
				this.circleB.SetActive(true);
				this.arrowB.enabled = true;
			}
			this.arrowB.color = this.outputColor;
			for (int j = 0; j < this.beltBCircle.transitions.Length; j++)
			{
				this.beltBCircle.transitions[j].normalColor = this.outputColor;
				this.beltBCircle.transitions[j].mouseoverColor = this.outputMouseoverColor;
				this.beltBCircle.transitions[j].pressedColor = this.outputPressedColor;
			}
			this.beltBCircle.tips.tipText = this.outputString;
			return;
		}
		else if (slot == 2)
		{
			if (this.filterCircleC.activeSelf)
			{
				this.filterCircleC.SetActive(false);
			}
			if (!this.circleC.activeSelf)
			{
				this.circleC.SetActive(true);
				this.arrowC.enabled = true;
			}
			this.arrowC.color = this.outputColor;
			for (int k = 0; k < this.beltCCircle.transitions.Length; k++)
			{
				this.beltCCircle.transitions[k].normalColor = this.outputColor;
				this.beltCCircle.transitions[k].mouseoverColor = this.outputMouseoverColor;
				this.beltCCircle.transitions[k].pressedColor = this.outputPressedColor;
			}
			this.beltCCircle.tips.tipText = this.outputString;
			return;
		}
		else
		{
			if (slot != 3)
			{
				return;
			}
			if (this.filterCircleD.activeSelf)
			{
				this.filterCircleD.SetActive(false);
			}
			if (!this.circleD.activeSelf)
			{
				this.circleD.SetActive(true);
				this.arrowD.enabled = true;
			}
			this.arrowD.color = this.outputColor;
			for (int l = 0; l < this.beltDCircle.transitions.Length; l++)
			{
				this.beltDCircle.transitions[l].normalColor = this.outputColor;
				this.beltDCircle.transitions[l].mouseoverColor = this.outputMouseoverColor;
				this.beltDCircle.transitions[l].pressedColor = this.outputPressedColor;
			}
			this.beltDCircle.tips.tipText = this.outputString;
			return;
		}
	}

	/// <summary>
	/// Same as SetCircleInput except that the resting colour is inPriorityColor, while hover and
	/// press keep the input colours. The tooltip goes on both the slot button and the filter
	/// button.
	/// </summary>
	public void SetCircleInputPriority(int slot)
	{
		if (slot == 0)
		{
			if (this.filterCircleA.activeSelf)
			{
				this.filterCircleA.SetActive(false);
			}
			if (!this.circleA.activeSelf)
			{
				this.circleA.SetActive(true);
				this.arrowA.enabled = true;
			}
			this.arrowA.color = this.inPriorityColor;
			for (int i = 0; i < this.beltACircle.transitions.Length; i++)
			{
				this.beltACircle.transitions[i].normalColor = this.inPriorityColor;
				this.beltACircle.transitions[i].mouseoverColor = this.inputMouseoverColor;
				this.beltACircle.transitions[i].pressedColor = this.inputPressedColor;
			}
			this.beltACircle.tips.tipText = this.priorityString;
			this.beltAFilterCircle.tips.tipText = this.priorityString;
			return;
		}
		else if (slot == 1)
		{
			if (this.filterCircleB.activeSelf)
			{
				this.filterCircleB.SetActive(false);
			}
			if (!this.circleB.activeSelf)
			{
				this.circleB.SetActive(true);
				this.arrowB.enabled = true;
			}
			this.arrowB.color = this.inPriorityColor;
			for (int j = 0; j < this.beltBCircle.transitions.Length; j++)
			{
				this.beltBCircle.transitions[j].normalColor = this.inPriorityColor;
				this.beltBCircle.transitions[j].mouseoverColor = this.inputMouseoverColor;
				this.beltBCircle.transitions[j].pressedColor = this.inputPressedColor;
			}
			this.beltBCircle.tips.tipText = this.priorityString;
			this.beltBFilterCircle.tips.tipText = this.priorityString;
			return;
		}
		else if (slot == 2)
		{
			if (this.filterCircleC.activeSelf)
			{
				this.filterCircleC.SetActive(false);
			}
			if (!this.circleC.activeSelf)
			{
				this.circleC.SetActive(true);
				this.arrowC.enabled = true;
			}
			this.arrowC.color = this.inPriorityColor;
			for (int k = 0; k < this.beltCCircle.transitions.Length; k++)
			{
				this.beltCCircle.transitions[k].normalColor = this.inPriorityColor;
				this.beltCCircle.transitions[k].mouseoverColor = this.inputMouseoverColor;
				this.beltCCircle.transitions[k].pressedColor = this.inputPressedColor;
			}
			this.beltCCircle.tips.tipText = this.priorityString;
			this.beltCFilterCircle.tips.tipText = this.priorityString;
			return;
		}
		else
		{
			if (slot != 3)
			{
				return;
			}
			if (this.filterCircleD.activeSelf)
			{
				this.filterCircleD.SetActive(false);
			}
			if (!this.circleD.activeSelf)
			{
				this.circleD.SetActive(true);
				this.arrowD.enabled = true;
			}
			this.arrowD.color = this.inPriorityColor;
			for (int l = 0; l < this.beltDCircle.transitions.Length; l++)
			{
				this.beltDCircle.transitions[l].normalColor = this.inPriorityColor;
				this.beltDCircle.transitions[l].mouseoverColor = this.inputMouseoverColor;
				this.beltDCircle.transitions[l].pressedColor = this.inputPressedColor;
			}
			this.beltDCircle.tips.tipText = this.priorityString;
			this.beltDFilterCircle.tips.tipText = this.priorityString;
			return;
		}
	}

	/// <summary>
	/// Output priority is drawn with the filter circle rather than the slot circle, with the text
	/// shown and the icon hidden. The slot button's transitions are not recoloured because that
	/// circle is hidden.
	/// </summary>
	public void SetCircleOutputPriority(int slot)
	{
		if (slot == 0)
		{
			if (this.circleA.activeSelf)
			{
				this.circleA.SetActive(false);
			}
			this.filterAIcon.enabled = false;
			if (!this.filterCircleA.activeSelf)
			{
				this.filterCircleA.SetActive(true);
			}
			this.filterAText.enabled = true;
			this.arrowA.enabled = true;
			this.arrowA.color = this.outPriorityColor;
			this.beltACircle.tips.tipText = this.priorityString;
			this.beltAFilterCircle.tips.tipText = this.priorityString;
			return;
		}
		else if (slot == 1)
		{
			if (this.circleB.activeSelf)
			{
				this.circleB.SetActive(false);
			}
			this.filterBIcon.enabled = false;
			if (!this.filterCircleB.activeSelf)
			{
				this.filterCircleB.SetActive(true);
			}
			this.filterBText.enabled = true;
			this.arrowB.enabled = true;
			this.arrowB.color = this.outPriorityColor;
			this.beltBCircle.tips.tipText = this.priorityString;
			this.beltBFilterCircle.tips.tipText = this.priorityString;
			return;
		}
		else if (slot == 2)
		{
			if (this.circleC.activeSelf)
			{
				this.circleC.SetActive(false);
			}
			this.filterCIcon.enabled = false;
			if (!this.filterCircleC.activeSelf)
			{
				this.filterCircleC.SetActive(true);
			}
			this.filterCText.enabled = true;
			this.arrowC.enabled = true;
			this.arrowC.color = this.outPriorityColor;
			this.beltCCircle.tips.tipText = this.priorityString;
			this.beltCFilterCircle.tips.tipText = this.priorityString;
			return;
		}
		else
		{
			if (slot != 3)
			{
				return;
			}
			if (this.circleD.activeSelf)
			{
				this.circleD.SetActive(false);
			}
			this.filterDIcon.enabled = false;
			if (!this.filterCircleD.activeSelf)
			{
				this.filterCircleD.SetActive(true);
			}
			this.filterDText.enabled = true;
			this.arrowD.enabled = true;
			this.arrowD.color = this.outPriorityColor;
			this.beltDCircle.tips.tipText = this.priorityString;
			this.beltDFilterCircle.tips.tipText = this.priorityString;
			return;
		}
	}

	/// <summary>
	/// Unlike the other helpers, the circles are switched without checking activeSelf, and the
	/// filter text is replaced by the icon of item itemId.
	/// </summary>
	public void SetCircleOutputFilter(int slot, int itemId)
	{
		if (slot == 0)
		{
			this.circleA.SetActive(false);
			this.filterCircleA.SetActive(true);
			this.filterAText.enabled = false;
			this.filterAIcon.enabled = true;
			// An item id that LDB.items.Select does not resolve to a proto leaves the icon with a
			// null sprite instead of throwing.
			ItemProto itemProto = LDB.items.Select(itemId);
			this.filterAIcon.sprite = ((itemProto == null) ? null : itemProto.iconSprite);
			this.arrowA.enabled = true;
			this.arrowA.color = this.outPriorityColor;
			this.beltAFilterCircle.tips.tipText = this.filterString;
			return;
		}
		else if (slot == 1)
		{
			this.circleB.SetActive(false);
			this.filterCircleB.SetActive(true);
			this.filterBText.enabled = false;
			this.filterBIcon.enabled = true;
			ItemProto itemProto2 = LDB.items.Select(itemId);
			this.filterBIcon.sprite = ((itemProto2 == null) ? null : itemProto2.iconSprite);
			this.arrowB.enabled = true;
			this.arrowB.color = this.outPriorityColor;
			this.beltBFilterCircle.tips.tipText = this.filterString;
			return;
		}
		else if (slot == 2)
		{
			this.circleC.SetActive(false);
			this.filterCircleC.SetActive(true);
			this.filterCText.enabled = false;
			this.filterCIcon.enabled = true;
			ItemProto itemProto3 = LDB.items.Select(itemId);
			this.filterCIcon.sprite = ((itemProto3 == null) ? null : itemProto3.iconSprite);
			this.arrowC.enabled = true;
			this.arrowC.color = this.outPriorityColor;
			this.beltCFilterCircle.tips.tipText = this.filterString;
			return;
		}
		else
		{
			if (slot != 3)
			{
				return;
			}
			this.circleD.SetActive(false);
			this.filterCircleD.SetActive(true);
			this.filterDText.enabled = false;
			this.filterDIcon.enabled = true;
			ItemProto itemProto4 = LDB.items.Select(itemId);
			this.filterDIcon.sprite = ((itemProto4 == null) ? null : itemProto4.iconSprite);
			this.arrowD.enabled = true;
			this.arrowD.color = this.outPriorityColor;
			this.beltDFilterCircle.tips.tipText = this.filterString;
			return;
		}
	}

	/// <summary>
	/// Hides everything for the slot. SetCircleInput, SetCircleOutput and SetCircleInputPriority
	/// later re-enable the arrow only because the circle is hidden here.
	/// </summary>
	public void SetCircleNoConn(int slot)
	{
		if (slot == 0)
		{
			this.circleA.SetActive(false);
			this.filterCircleA.SetActive(false);
			this.arrowA.enabled = false;
			return;
		}
		if (slot == 1)
		{
			this.circleB.SetActive(false);
			this.filterCircleB.SetActive(false);
			this.arrowB.enabled = false;
			return;
		}
		if (slot == 2)
		{
			this.circleC.SetActive(false);
			this.filterCircleC.SetActive(false);
			this.arrowC.enabled = false;
			return;
		}
		if (slot != 3)
		{
			return;
		}
		this.circleD.SetActive(false);
		this.filterCircleD.SetActive(false);
		this.arrowD.enabled = false;
	}

	/// <summary>
	/// Left click on a slot circle asks the splitter to make that slot its priority. It repeats the
	/// update's validity checks and closes the window if the splitter has vanished.
	/// </summary>
	public void OnCircleClick(int slot)
	{
		if (this.splitterId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		SplitterComponent splitterComponent = this.traffic.splitterPool[this.splitterId];
		if (splitterComponent.id != this.splitterId)
		{
			this._Close();
			return;
		}
		int connA;
		int connB;
		int connC;
		int connD;
		bool isOutputA;
		bool isOutputB;
		bool isOutputC;
		bool isOutputD;
		int otherSlot;
		this.factory.ReadObjectConn(splitterComponent.entityId, 0, out isOutputA, out connA, out otherSlot);
		this.factory.ReadObjectConn(splitterComponent.entityId, 1, out isOutputB, out connB, out otherSlot);
		this.factory.ReadObjectConn(splitterComponent.entityId, 2, out isOutputC, out connC, out otherSlot);
		this.factory.ReadObjectConn(splitterComponent.entityId, 3, out isOutputD, out connD, out otherSlot);
		// Each slot branch quits if its belt is not connected, then checks whether the slot
		// already holds input or output priority; clicking such a slot does nothing.
		if (slot == 0)
		{
			if (connA <= 0)
			{
				return;
			}
			if ((splitterComponent.input0 == splitterComponent.beltA && splitterComponent.inPriority) || (splitterComponent.output0 == splitterComponent.beltA && splitterComponent.outPriority))
			{
				return;
			}
			// The call goes through the pool index rather than the local splitterComponent and
			// passes the current outFilter instead of 0.
			this.traffic.splitterPool[this.splitterId].SetPriority(slot, true, splitterComponent.outFilter);
			// Only tooltips change here. The isOutput flag read above decides whether the filter
			// button's tooltip (filter or priority text) or the slot button's tooltip is set; the
			// circles restyle on the next _OnUpdate.
			if (isOutputA)
			{
				if (splitterComponent.outFilter > 0)
				{
					this.beltAFilterCircle.tips.tipText = this.filterString;
				}
				else
				{
					this.beltAFilterCircle.tips.tipText = this.priorityString;
				}
			}
			else
			{
				this.beltACircle.tips.tipText = this.priorityString;
			}
			// Refreshes the slot button's tooltip so a hovering pointer sees the new text without
			// moving.
			this.beltACircle.UpdateTip();
			return;
		}
		else if (slot == 1)
		{
			if (connB <= 0)
			{
				return;
			}
			if ((splitterComponent.input0 == splitterComponent.beltB && splitterComponent.inPriority) || (splitterComponent.output0 == splitterComponent.beltB && splitterComponent.outPriority))
			{
				return;
			}
			this.traffic.splitterPool[this.splitterId].SetPriority(slot, true, splitterComponent.outFilter);
			if (isOutputB)
			{
				if (splitterComponent.outFilter > 0)
				{
					this.beltBFilterCircle.tips.tipText = this.filterString;
				}
				else
				{
					this.beltBFilterCircle.tips.tipText = this.priorityString;
				}
			}
			else
			{
				this.beltBCircle.tips.tipText = this.priorityString;
			}
			this.beltBCircle.UpdateTip();
			return;
		}
		else if (slot == 2)
		{
			if (connC <= 0)
			{
				return;
			}
			if ((splitterComponent.input0 == splitterComponent.beltC && splitterComponent.inPriority) || (splitterComponent.output0 == splitterComponent.beltC && splitterComponent.outPriority))
			{
				return;
			}
			this.traffic.splitterPool[this.splitterId].SetPriority(slot, true, splitterComponent.outFilter);
			if (isOutputC)
			{
				if (splitterComponent.outFilter > 0)
				{
					this.beltCFilterCircle.tips.tipText = this.filterString;
				}
				else
				{
					this.beltCFilterCircle.tips.tipText = this.priorityString;
				}
			}
			else
			{
				this.beltCCircle.tips.tipText = this.priorityString;
			}
			this.beltCCircle.UpdateTip();
			return;
		}
		else
		{
			if (slot != 3)
			{
				return;
			}
			if (connD <= 0)
			{
				return;
			}
			if ((splitterComponent.input0 == splitterComponent.beltD && splitterComponent.inPriority) || (splitterComponent.output0 == splitterComponent.beltD && splitterComponent.outPriority))
			{
				return;
			}
			this.traffic.splitterPool[this.splitterId].SetPriority(slot, true, splitterComponent.outFilter);
			if (isOutputD)
			{
				if (splitterComponent.outFilter > 0)
				{
					this.beltDFilterCircle.tips.tipText = this.filterString;
				}
				else
				{
					this.beltDFilterCircle.tips.tipText = this.priorityString;
				}
			}
			else
			{
				this.beltDCircle.tips.tipText = this.priorityString;
			}
			this.beltDCircle.UpdateTip();
			return;
		}
	}

	/// <summary>
	/// Clicking a filter circle opens the item picker, or closes it if it is already open. Unlike
	/// the other handlers, an invalid splitter only returns here and does not close the window.
	/// </summary>
	public void OnCircleFilterClick(int slot)
	{
		if (this.splitterId == 0 || this.factory == null)
		{
			return;
		}
		SplitterComponent splitterComponent = this.traffic.splitterPool[this.splitterId];
		if (splitterComponent.id != this.splitterId)
		{
			return;
		}
		if (UIItemPicker.isOpened)
		{
			UIItemPicker.Close();
		}
		else
		{
			// The picker appears at the window's anchored position offset by (-305, 225), and its
			// choice comes back through OnItemPickerReturn.
			UIItemPicker.Popup(this.windowTrans.anchoredPosition + new Vector2(-305f, 225f), new Action<ItemProto>(this.OnItemPickerReturn));
		}
		// The tooltip change is keyed by slot, but the picker result itself does not depend on the
		// slot: it sets the splitter's single outFilter.
		if (slot == 0)
		{
			this.beltAFilterCircle.tips.tipText = this.filterString;
			this.beltAFilterCircle.UpdateTip();
			return;
		}
		if (slot == 1)
		{
			this.beltBFilterCircle.tips.tipText = this.filterString;
			this.beltBFilterCircle.UpdateTip();
			return;
		}
		if (slot == 2)
		{
			this.beltCFilterCircle.tips.tipText = this.filterString;
			this.beltCFilterCircle.UpdateTip();
			return;
		}
		if (slot != 3)
		{
			return;
		}
		this.beltDFilterCircle.tips.tipText = this.filterString;
		this.beltDFilterCircle.UpdateTip();
	}

	/// <summary>
	/// Writes the picked item's ID into the splitter's outFilter after re-checking that the
	/// splitter still exists, since the picker can return well after it opened.
	/// </summary>
	private void OnItemPickerReturn(ItemProto item)
	{
		if (this.splitterId == 0 || this.factory == null)
		{
			return;
		}
		SplitterComponent splitterComponent = this.traffic.splitterPool[this.splitterId];
		if (splitterComponent.id != this.splitterId)
		{
			return;
		}
		// A null item returns early, so a picker that closes without a choice leaves the current
		// filter in place.
		if (item == null)
		{
			return;
		}
		this.traffic.splitterPool[this.splitterId].outFilter = ((item == null) ? 0 : item.ID);
	}

	/// <summary>
	/// Right click on a slot circle calls SetPriority with false and 0 for the slot. It acts only
	/// when the slot's belt is connected and is the splitter's input0.
	/// </summary>
	public void OnCircleRightClick(int slot)
	{
		if (this.splitterId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		SplitterComponent splitterComponent = this.traffic.splitterPool[this.splitterId];
		if (splitterComponent.id != this.splitterId)
		{
			this._Close();
			return;
		}
		int connA;
		int connB;
		int connC;
		int connD;
		bool isOutputA;
		bool isOutputB;
		bool isOutputC;
		bool isOutputD;
		int otherSlot;
		this.factory.ReadObjectConn(splitterComponent.entityId, 0, out isOutputA, out connA, out otherSlot);
		this.factory.ReadObjectConn(splitterComponent.entityId, 1, out isOutputB, out connB, out otherSlot);
		this.factory.ReadObjectConn(splitterComponent.entityId, 2, out isOutputC, out connC, out otherSlot);
		this.factory.ReadObjectConn(splitterComponent.entityId, 3, out isOutputD, out connD, out otherSlot);
		if (slot == 0)
		{
			if (connA <= 0)
			{
				return;
			}
			// The slot's belt must be input0. A slot that is only output0 is skipped here, because
			// output priority is cleared from the filter circle instead.
			if (splitterComponent.input0 != splitterComponent.beltA)
			{
				return;
			}
			this.traffic.splitterPool[this.splitterId].SetPriority(slot, false, 0);
			if (isOutputA)
			{
				this.beltACircle.tips.tipText = this.outputString;
			}
			else
			{
				// The tooltip falls back to the plain input or output text according to the slot's
				// connection direction read above.
				this.beltACircle.tips.tipText = this.inputString;
			}
			this.beltACircle.UpdateTip();
			return;
		}
		else if (slot == 1)
		{
			if (connB <= 0)
			{
				return;
			}
			if (splitterComponent.input0 != splitterComponent.beltB)
			{
				return;
			}
			this.traffic.splitterPool[this.splitterId].SetPriority(slot, false, 0);
			if (isOutputB)
			{
				this.beltBCircle.tips.tipText = this.outputString;
			}
			else
			{
				this.beltBCircle.tips.tipText = this.inputString;
			}
			this.beltBCircle.UpdateTip();
			return;
		}
		else if (slot == 2)
		{
			if (connC <= 0)
			{
				return;
			}
			if (splitterComponent.input0 != splitterComponent.beltC)
			{
				return;
			}
			this.traffic.splitterPool[this.splitterId].SetPriority(slot, false, 0);
			if (isOutputC)
			{
				this.beltCCircle.tips.tipText = this.outputString;
			}
			else
			{
				this.beltCCircle.tips.tipText = this.inputString;
			}
			this.beltCCircle.UpdateTip();
			return;
		}
		else
		{
			if (slot != 3)
			{
				return;
			}
			if (connD <= 0)
			{
				return;
			}
			if (splitterComponent.input0 != splitterComponent.beltD)
			{
				return;
			}
			this.traffic.splitterPool[this.splitterId].SetPriority(slot, false, 0);
			if (isOutputD)
			{
				this.beltDCircle.tips.tipText = this.outputString;
			}
			else
			{
				this.beltDCircle.tips.tipText = this.inputString;
			}
			this.beltDCircle.UpdateTip();
			return;
		}
	}

	/// <summary>
	/// Right click on a filter circle works in two steps on the output0 slot: a set filter is
	/// cleared first while priority is kept, and a second right click with no filter removes the
	/// priority.
	/// </summary>
	public void OnCircleFilterRightClick(int slot)
	{
		if (this.splitterId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		SplitterComponent splitterComponent = this.traffic.splitterPool[this.splitterId];
		if (splitterComponent.id != this.splitterId)
		{
			this._Close();
			return;
		}
		int connA;
		int connB;
		int connC;
		int connD;
		bool isOutputA;
		bool isOutputB;
		bool isOutputC;
		bool isOutputD;
		int otherSlot;
		this.factory.ReadObjectConn(splitterComponent.entityId, 0, out isOutputA, out connA, out otherSlot);
		this.factory.ReadObjectConn(splitterComponent.entityId, 1, out isOutputB, out connB, out otherSlot);
		this.factory.ReadObjectConn(splitterComponent.entityId, 2, out isOutputC, out connC, out otherSlot);
		this.factory.ReadObjectConn(splitterComponent.entityId, 3, out isOutputD, out connD, out otherSlot);
		if (slot == 0)
		{
			if (connA <= 0)
			{
				return;
			}
			if (splitterComponent.output0 != splitterComponent.beltA)
			{
				return;
			}
			// With no filter left, SetPriority gets false and 0; otherwise only outFilter is
			// zeroed and the tooltip returns to the priority text.
			if (splitterComponent.outFilter == 0)
			{
				this.traffic.splitterPool[this.splitterId].SetPriority(slot, false, 0);
				this.beltACircle.tips.tipText = this.outputString;
			}
			else
			{
				this.traffic.splitterPool[this.splitterId].outFilter = 0;
				this.beltAFilterCircle.tips.tipText = this.priorityString;
			}
			// The filter button's tooltip is refreshed in both cases, even when the no-filter case
			// changed the slot button's text.
			this.beltAFilterCircle.UpdateTip();
			return;
		}
		else if (slot == 1)
		{
			if (connB <= 0)
			{
				return;
			}
			if (splitterComponent.output0 != splitterComponent.beltB)
			{
				return;
			}
			if (splitterComponent.outFilter == 0)
			{
				this.traffic.splitterPool[this.splitterId].SetPriority(slot, false, 0);
				this.beltBCircle.tips.tipText = this.outputString;
			}
			else
			{
				this.traffic.splitterPool[this.splitterId].outFilter = 0;
				this.beltBFilterCircle.tips.tipText = this.priorityString;
			}
			this.beltBFilterCircle.UpdateTip();
			return;
		}
		else if (slot == 2)
		{
			if (connC <= 0)
			{
				return;
			}
			if (splitterComponent.output0 != splitterComponent.beltC)
			{
				return;
			}
			if (splitterComponent.outFilter == 0)
			{
				this.traffic.splitterPool[this.splitterId].SetPriority(slot, false, 0);
				this.beltCCircle.tips.tipText = this.outputString;
			}
			else
			{
				this.traffic.splitterPool[this.splitterId].outFilter = 0;
				this.beltCFilterCircle.tips.tipText = this.priorityString;
			}
			this.beltCFilterCircle.UpdateTip();
			return;
		}
		else
		{
			if (slot != 3)
			{
				return;
			}
			if (connD <= 0)
			{
				return;
			}
			if (splitterComponent.output0 != splitterComponent.beltD)
			{
				return;
			}
			if (splitterComponent.outFilter == 0)
			{
				this.traffic.splitterPool[this.splitterId].SetPriority(slot, false, 0);
				this.beltDCircle.tips.tipText = this.outputString;
			}
			else
			{
				this.traffic.splitterPool[this.splitterId].outFilter = 0;
				this.beltDFilterCircle.tips.tipText = this.priorityString;
			}
			this.beltDFilterCircle.UpdateTip();
			return;
		}
	}

	/// <summary>
	/// Runs after splitterId changes and from _OnOpen. It sets the title and picks one of three
	/// preview models and window layouts.
	/// </summary>
	public void OnSplitterIdChange()
	{
		// While the window is inactive the change is ignored; _OnOpen calls this again once the
		// factory is cached.
		if (!this.active)
		{
			return;
		}
		if (this.splitterId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		SplitterComponent splitterComponent = this.traffic.splitterPool[this.splitterId];
		if (splitterComponent.id != this.splitterId)
		{
			this._Close();
			return;
		}
		// The title is the display name of the item proto matching the splitter entity's protoId.
		ItemProto itemProto = LDB.items.Select((int)this.factory.entityPool[splitterComponent.entityId].protoId);
		this.titleText.text = itemProto.name;
		// splitterType is the entity's modelIndex minus 38, so the valid values are 0, 1 and 2. It
		// drives both this layout choice and the geometry in _OnUpdate.
		this.splitterType = (int)(this.factory.entityPool[splitterComponent.entityId].modelIndex - 38);
		// The previous model is hidden first, so only one preview model is active after a switch.
		if (this.splitterGo != null)
		{
			this.splitterGo.SetActive(false);
		}
		// Types 0 and 2 share the 390×438 window with everything centred. A type outside 0..2
		// keeps the previous splitterGo, which is then shown again below.
		if (this.splitterType == 0)
		{
			this.splitterGo = this.splitter_a_ui;
			this.windowTrans.sizeDelta = new Vector2(390f, 438f);
			this.legendsTrans.anchoredPosition = Vector2.zero;
			this.splitterCircleTrans.anchoredPosition = Vector2.zero;
			this.splitterImageTrans.anchoredPosition = Vector2.zero;
		}
		else if (this.splitterType == 1)
		{
			this.splitterGo = this.splitter_b_ui;
			// Type 1 needs a taller 420×588 window. The preview and circles move down 75 and the
			// legends move down 150 to make room for the elliptical pair layout.
			this.windowTrans.sizeDelta = new Vector2(420f, 588f);
			this.legendsTrans.anchoredPosition = new Vector2(0f, -150f);
			this.splitterCircleTrans.anchoredPosition = new Vector2(0f, -75f);
			this.splitterImageTrans.anchoredPosition = new Vector2(0f, -75f);
		}
		else if (this.splitterType == 2)
		{
			this.splitterGo = this.splitter_c_ui;
			this.windowTrans.sizeDelta = new Vector2(390f, 438f);
			this.legendsTrans.anchoredPosition = Vector2.zero;
			this.splitterCircleTrans.anchoredPosition = Vector2.zero;
			this.splitterImageTrans.anchoredPosition = Vector2.zero;
		}
		this.splitterGo.SetActive(true);
	}

	/// <summary>
	/// Window root; its size changes per layout, and its anchored position places the item picker.
	/// </summary>
	[SerializeField]
	private RectTransform windowTrans;

	[SerializeField]
	private Text titleText;

	/// <summary>
	/// Each slot has two buttons: a circle for input, output and input priority, and a filter
	/// circle for output priority and filter display.
	/// </summary>
	[SerializeField]
	private UIButton beltACircle;

	[SerializeField]
	private UIButton beltAFilterCircle;

	[SerializeField]
	private UIButton beltBCircle;

	[SerializeField]
	private UIButton beltBFilterCircle;

	[SerializeField]
	private UIButton beltCCircle;

	[SerializeField]
	private UIButton beltCFilterCircle;

	[SerializeField]
	private UIButton beltDCircle;

	[SerializeField]
	private UIButton beltDFilterCircle;

	/// <summary>
	/// Parent of the circle ring; it is shifted with the preview image for type 1.
	/// </summary>
	[SerializeField]
	private RectTransform splitterCircleTrans;

	/// <summary>
	/// These positions are rewritten every frame in _OnUpdate from the camera yaw.
	/// </summary>
	[SerializeField]
	private RectTransform beltACircleTrans;

	[SerializeField]
	private RectTransform beltAFilterCircleTrans;

	[SerializeField]
	private RectTransform beltBCircleTrans;

	[SerializeField]
	private RectTransform beltBFilterCircleTrans;

	[SerializeField]
	private RectTransform beltCCircleTrans;

	[SerializeField]
	private RectTransform beltCFilterCircleTrans;

	[SerializeField]
	private RectTransform beltDCircleTrans;

	[SerializeField]
	private RectTransform beltDFilterCircleTrans;

	/// <summary>
	/// GameObjects toggled to choose which of the two buttons of a slot is visible.
	/// </summary>
	[SerializeField]
	private GameObject circleA;

	[SerializeField]
	private GameObject filterCircleA;

	[SerializeField]
	private GameObject circleB;

	[SerializeField]
	private GameObject filterCircleB;

	[SerializeField]
	private GameObject circleC;

	[SerializeField]
	private GameObject filterCircleC;

	[SerializeField]
	private GameObject circleD;

	[SerializeField]
	private GameObject filterCircleD;

	/// <summary>
	/// Shown for output priority without a filter; it swaps places with the matching icon when a
	/// filter item is set.
	/// </summary>
	[SerializeField]
	private Text filterAText;

	[SerializeField]
	private Text filterBText;

	[SerializeField]
	private Text filterCText;

	[SerializeField]
	private Text filterDText;

	/// <summary>
	/// Shows the filter item's icon sprite when outFilter is non-zero.
	/// </summary>
	[SerializeField]
	private Image filterAIcon;

	[SerializeField]
	private Image filterBIcon;

	[SerializeField]
	private Image filterCIcon;

	[SerializeField]
	private Image filterDIcon;

	/// <summary>
	/// Arrow images are coloured by role and disabled for unconnected slots.
	/// </summary>
	[SerializeField]
	private Image arrowA;

	[SerializeField]
	private Image arrowB;

	[SerializeField]
	private Image arrowC;

	[SerializeField]
	private Image arrowD;

	/// <summary>
	/// Arrow transforms are placed and rotated every frame in _OnUpdate.
	/// </summary>
	[SerializeField]
	private RectTransform arrowATrans;

	[SerializeField]
	private RectTransform arrowBTrans;

	[SerializeField]
	private RectTransform arrowCTrans;

	[SerializeField]
	private RectTransform arrowDTrans;

	/// <summary>
	/// Its rect size sets the render texture resolution in _OnCreate, and its position follows the
	/// layout.
	/// </summary>
	[SerializeField]
	private RectTransform splitterImageTrans;

	[SerializeField]
	private RawImage splitterImage;

	[SerializeField]
	private RectTransform legendsTrans;

	/// <summary>
	/// legend1 and legend2 are shown when some slot is an input or an output respectively; legend3
	/// and legend4 are enabled in their place otherwise.
	/// </summary>
	[SerializeField]
	private Image legend1;

	[SerializeField]
	private Image legend2;

	[SerializeField]
	private Text legend3;

	[SerializeField]
	private Text legend4;

	/// <summary>
	/// The resting colours for each role; the hover and press colours come only from the input and
	/// output pairs.
	/// </summary>
	[SerializeField]
	private Color inputColor;

	[SerializeField]
	private Color outputColor;

	[SerializeField]
	private Color inPriorityColor;

	[SerializeField]
	private Color outPriorityColor;

	[SerializeField]
	private Color inputMouseoverColor;

	[SerializeField]
	private Color inputPressedColor;

	[SerializeField]
	private Color outputMouseoverColor;

	[SerializeField]
	private Color outputPressedColor;

	/// <summary>
	/// Cached in _OnOpen from the local planet and main player, and cleared in _OnClose; every
	/// handler checks factory before using traffic.
	/// </summary>
	public PlanetFactory factory;
	public CargoTraffic traffic;
	public Player player;

	/// <summary>
	/// Activated in _OnOpen only when a factory exists, and deactivated in _OnClose.
	/// </summary>
	[SerializeField]
	private GameObject splitterShot;

	/// <summary>
	/// Renders into rtex, and its local rotation and position are recomputed every frame relative
	/// to the splitter.
	/// </summary>
	[SerializeField]
	private Camera splitterCamera;

	/// <summary>
	/// One preview model per splitterType, chosen in OnSplitterIdChange.
	/// </summary>
	[SerializeField]
	private GameObject splitter_a_ui;

	[SerializeField]
	private GameObject splitter_b_ui;

	[SerializeField]
	private GameObject splitter_c_ui;

	/// <summary>
	/// Set from modelIndex in OnSplitterIdChange, and read every frame for camera offset and widget
	/// geometry.
	/// </summary>
	private int splitterType;

	/// <summary>
	/// The currently active preview model; null until the first layout is chosen.
	/// </summary>
	private GameObject splitterGo;

	/// <summary>
	/// Backing field for splitterId; write through the property so the change hook runs.
	/// </summary>
	private int _splitterId;

	/// <summary>
	/// Created in _OnCreate and destroyed in _OnDestroy; this window is its only owner.
	/// </summary>
	private RenderTexture rtex;

	/// <summary>
	/// These values match the literals 119, 136 and 88 that _OnUpdate uses for circle,
	/// filter-circle and arrow radii.
	/// </summary>
	public const float SMALL_RADIUS = 119f;
	public const float LARGE_RADIUS = 136f;
	public const float ARROW_RADIUS = 88f;
	/// <summary>
	/// Tooltip texts assigned to the buttons by role: input, output, priority and filter.
	/// </summary>
	private string inputString = "接口输入";
	private string outputString = "接口输出";
	private string priorityString = "接口取消优先";
	private string filterString = "取消过滤器";
}
