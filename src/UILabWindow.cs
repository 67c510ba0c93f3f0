/*
 * Drives the inspection window for one research lab in the local planet's factory, which runs in
 * one of three modes: making matrices from ingredients, researching with loaded matrices, or no
 * function chosen yet. Opening binds the factory, power system and player, and setting labId
 * retitles the window. Each frame _OnUpdate reloads the lab from the pool by labId, closes the
 * window if the entry no longer matches, then redraws power, progress, slots and state for the
 * current mode. Button clicks and the player's transfer intent read the same pool entry and write
 * changes back through factorySystem.labPool, then sync lab functions where the mode changes.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UILabWindow : ManualBehaviour
{
  public int labId
  {
    get
    {
      return this._labId;
    }
    set
    {
      // The setter stores the id and then refreshes the title; the refresh does nothing while the
      // window is inactive, so _OnOpen calls it again once the factory is bound.
      this._labId = value;
      this.OnLabIdChange();
    }
  }

  protected override void _OnCreate()
  {
    // The builder is created once with a fixed template and reused; _OnUpdate writes the wattage
    // and percent into fixed offsets of this text on every frame.
    this.powerServedSB = new StringBuilder("         W     %", 20);
  }

  protected override void _OnDestroy()
  {
  }

  protected override bool _OnInit()
  {
    this.history = GameMain.history;
    // matrixProtos and matrixRecipes are parallel to LabComponent.matrixIds: index i holds the
    // matrix item and its maincraft recipe, and that same index is the slot index of itemButtons
    // in research and unselected modes.
    int[] matrixIds = LabComponent.matrixIds;
    this.matrixProtos = new ItemProto[matrixIds.Length];
    this.matrixRecipes = new RecipeProto[matrixIds.Length];
    for (var i = 0; i < matrixIds.Length; i++)
    {
      this.matrixProtos[i] = LDB.items.Select(matrixIds[i]);
      // maincraft may be null; every later read of matrixRecipes checks for null before using an
      // ID.
      this.matrixRecipes[i] = this.matrixProtos[i].maincraft;
    }

    this.uiGame = UIRoot.instance.uiGame;
    return true;
  }

  protected override void _OnFree()
  {
    this.history = null;
    this.matrixProtos = null;
    this.matrixRecipes = null;
    this.uiGame = null;
  }

  protected override void _OnRegEvent()
  {
    for (var i = 0; i < this.itemButtons.Length; i++)
    {
      // Storing the slot index in data is how OnItemButtonClick learns which slot was pressed.
      this.itemButtons[i].data = i;
      this.itemButtons[i].onClick += this.OnItemButtonClick;
    }

    this.backButton.button.onClick.AddListener(this.OnBackButtonClick);
    this.productButton.button.onClick.AddListener(this.OnProductButtonClick);
  }

  protected override void _OnUnregEvent()
  {
    for (var i = 0; i < this.itemButtons.Length; i++)
    {
      // Unregistering resets the index and detaches the handler so a later registration does not
      // add a second subscription.
      this.itemButtons[i].data = 0;
      this.itemButtons[i].onClick -= this.OnItemButtonClick;
    }

    this.backButton.button.onClick.RemoveAllListeners();
    this.productButton.button.onClick.RemoveAllListeners();
  }

  protected override void _OnOpen()
  {
    // Without a local factory nothing is bound, factory stays null, and the first _OnUpdate closes
    // the window.
    if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
    {
      this.factory = GameMain.localPlanet.factory;
      this.factorySystem = this.factory.factorySystem;
      this.powerSystem = this.factory.powerSystem;
      this.player = GameMain.mainPlayer;
      // Clearing the hand on open means the slot handlers start from an empty hand rather than
      // whatever the player held before.
      this.player.SetHandItems(0, 0, 0);
      this.OnLabIdChange();
      // The handler is detached in _OnClose; it turns the player's intent to transfer an item into
      // a click on the matching slot.
      this.player.onIntendToTransferItems += this.OnPlayerIntendToTransferItems;
    }

    // Moving the window to last sibling draws it above its sibling UI elements.
    base.transform.SetAsLastSibling();
  }

  protected override void _OnClose()
  {
    if (this.player != null)
    {
      this.player.onIntendToTransferItems -= this.OnPlayerIntendToTransferItems;
    }

    if (this.labId != 0)
    {
      PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
      // The inspect target is cleared only when it is an entity whose labId is the lab this window
      // shows, so inspecting something else is left untouched.
      if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity &&
          this.factory.entityPool[actionInspect.inspectId].labId == this.labId)
      {
        actionInspect.InspectNothing();
      }
    }

    // The backing field is cleared directly so the setter's OnLabIdChange, which would try to
    // close the window again, is not triggered.
    this._labId = 0;
    this.factory = null;
    this.factorySystem = null;
    this.powerSystem = null;
    this.player = null;
  }

  /// <summary>
  /// Runs from the labId setter and from _OnOpen; it closes the window when the id is 0, no factory
  /// is bound, or the pool entry's id no longer equals labId, such as when the lab was removed.
  /// </summary>
  private void OnLabIdChange()
  {
    if (!this.active)
    {
      return;
    }

    if (this.labId == 0 || this.factory == null)
    {
      this._Close();
      return;
    }

    LabComponent labComponent = this.factorySystem.labPool[this.labId];
    if (labComponent.id != this.labId)
    {
      this._Close();
      return;
    }

    // The title is the name of the entity's prototype item, found through the lab's entityId.
    ItemProto itemProto = LDB.items.Select(this.factory.entityPool[labComponent.entityId].protoId);
    this.titleText.text = itemProto.name;
  }

  protected override void _OnUpdate()
  {
    // The same validity checks as OnLabIdChange run every frame, so a lab removed while the window
    // is open closes it on the next update.
    if (this.labId == 0 || this.factory == null)
    {
      this._Close();
      return;
    }

    LabComponent labComponent = this.factorySystem.labPool[this.labId];
    if (labComponent.id != this.labId)
    {
      this._Close();
      return;
    }

    // centerObjs are shown only if a sixth matrix exists and its recipe is unlocked; with five or
    // fewer matrices their visibility is left as it was.
    if (this.matrixRecipes.Length > 5)
    {
      RecipeProto recipeProto = this.matrixRecipes[5];
      foreach (var obj in this.centerObjs)
      {
        obj.gameObject.SetActive(recipeProto != null && this.history.RecipeUnlocked(recipeProto.ID));
      }
    }

    this.backButton.gameObject.SetActive(labComponent.researchMode || labComponent.matrixMode);
    // The product button is clickable only once the cooldown has reached exactly zero; the clamp
    // below ensures the decrement cannot leave it slightly negative and locked for good.
    this.productButton.button.interactable = this.productButtonCdTime == 0f;
    if (this.productButtonCdTime > 0f)
    {
      this.productButtonCdTime -= Time.deltaTime;
    }

    if (this.productButtonCdTime < 0f)
    {
      this.productButtonCdTime = 0f;
    }

    PowerConsumerComponent powerConsumerComponent = this.powerSystem.consumerPool[labComponent.pcId];
    int networkId = powerConsumerComponent.networkId;
    PowerNetwork powerNetwork = this.powerSystem.netPool[networkId];
    // num is the power satisfaction ratio of the lab's network, or 0 when the consumer has no
    // network; it drives the power text, the speed and every state branch below.
    float num = powerNetwork != null && networkId > 0 ? (float)powerNetwork.consumerRatio : 0f;
    double num2 = (double)(powerConsumerComponent.requiredEnergy * 60L);
    // Served power is the required energy times 60 scaled by the ratio; for example requiredEnergy
    // 1000 at ratio 0.5 gives 60000 * 0.5 = 30000.
    long value = (long)(num2 * (double)num);
    StringBuilderUtility.WriteKMG(this.powerServedSB, 8, value, false);
    // The ratio is written as a percent into offset 12, three characters wide, so 0.5 becomes 50
    // in the fixed template.
    StringBuilderUtility.WriteUInt(this.powerServedSB, 12, 3, (uint)(num * 100f), 1, ' ');
    // Exact equality is used, so a ratio just under 1 is shown as low power; at or below 0.1 the
    // wattage is replaced by the unpowered text and the icon is hidden.
    if (num == 1f)
    {
      this.powerText.text = this.powerServedSB.ToString();
      this.powerIcon.color = this.powerNormalIconColor;
      this.powerText.color = this.powerNormalColor;
    }
    else if (num > 0.1f)
    {
      this.powerText.text = this.powerServedSB.ToString();
      this.powerIcon.color = this.powerLowIconColor;
      this.powerText.color = this.powerLowColor;
    }
    else
    {
      this.powerText.text = "未供电".Translate();
      this.powerIcon.color = Color.clear;
      this.powerText.color = this.powerOffColor;
    }

    // Matrix mode lists the ingredient slots from requires and served, shows the product count,
    // and computes a per-minute production rate.
    if (labComponent.matrixMode)
    {
      this.speedGroup.gameObject.SetActive(true);
      this.tipsGroup.gameObject.SetActive(false);
      foreach (var tips in this.noTechTips)
      {
        tips.gameObject.SetActive(false);
      }

      // The asserts flag a matrix-mode lab without products or requires, and the frame's remaining
      // UI update is skipped instead of indexing a null array.
      if (labComponent.products == null)
      {
        Assert.NotNull(labComponent.products);
        return;
      }

      if (labComponent.requires == null)
      {
        Assert.NotNull(labComponent.requires);
        return;
      }

      ItemProto itemProto = LDB.items.Select(labComponent.products[0]);
      this.productButton.tips.tipText = string.Empty;
      this.productButton.tips.tipTitle = string.Empty;
      this.productButton.tips.itemId = labComponent.products[0];
      this.productIcon.sprite = ((itemProto != null) ? itemProto.iconSprite : null);
      this.productIcon.enabled = true;
      this.productCountText.text = labComponent.produced[0].ToString();
      this.productLevelText.text = string.Empty;
      // The number of active slots follows served.Length; any extra buttons are cleared and
      // disabled so leftovers from another mode do not show.
      int num3 = labComponent.served.Length;
      for (var i = 0; i < this.itemButtons.Length; i++)
      {
        if (i < num3)
        {
          this.itemButtons[i].tips.itemId = labComponent.requires[i];
          this.itemButtons[i].button.interactable = true;
          ItemProto itemProto2 = LDB.items.Select(labComponent.requires[i]);
          this.itemIcons[i].sprite = ((itemProto2 != null) ? itemProto2.iconSprite : null);
          this.itemIcons[i].enabled = true;
          this.itemIcons[i].rectTransform.sizeDelta = new Vector2(40f, 40f);
          this.itemPercents[i].fillAmount = 0f;
          this.itemCountTexts[i].text = labComponent.served[i].ToString();
          this.itemLocks[i].enabled = false;
        }
        else
        {
          this.itemButtons[i].tips.itemId = 0;
          this.itemButtons[i].button.interactable = false;
          this.itemIcons[i].sprite = null;
          this.itemIcons[i].enabled = false;
          this.itemIcons[i].rectTransform.sizeDelta = new Vector2(40f, 40f);
          this.itemPercents[i].fillAmount = 0f;
          this.itemCountTexts[i].text = string.Empty;
          this.itemLocks[i].enabled = false;
        }
      }

      // For example timeSpend 1,200,000 gives num4 = 2, so num5 = 60 / 2 = 30 per minute at full
      // power, scaled by the power ratio and forced to 0 when the lab is not replicating or is
      // blocked by output.
      float num4 = (float)((double)labComponent.timeSpend / 600000.0);
      float num5 = 60f / num4;
      float num6 = num;
      if (!labComponent.replicating || labComponent.outputing)
      {
        num6 = 0f;
      }

      num5 *= num6;
      this.speedText.text = num5.ToString("0.0") + "每分钟".Translate();
      float num7 = Mathf.Clamp01((float)((double)labComponent.time / (double)labComponent.timeSpend));
      this.productPercent.fillAmount = num7;
      // The 0.999 factor keeps full progress on the last arrow instead of wrapping to the first:
      // with 4 arrows, progress 1.0 gives (int)3.996 = 3.
      int num8 = (int)(num7 * 0.999f * this.speedArrows.Length) % this.speedArrows.Length;
      for (var j = 0; j < this.speedArrows.Length; j++)
      {
        // Only one arrow is lit, and only while the lab is replicating, not blocked on output, and
        // powered above 0.1.
        this.speedArrows[j].color = j == num8 && labComponent.replicating && !labComponent.outputing && num > 0.1f
            ? this.marqueeOnColor
            : this.marqueeOffColor;
      }

      // State priority is output blocked, then replicating with the power tiers, then idle, where
      // missing ingredients take precedence over power.
      if (labComponent.outputing)
      {
        this.stateText.text = "产物堆积".Translate();
        this.stateText.color = this.workStoppedColor;
      }
      else if (labComponent.replicating)
      {
        if (num == 1f)
        {
          this.stateText.text = "正常运转".Translate();
          this.stateText.color = this.workNormalColor;
        }
        else if (num > 0.1f)
        {
          this.stateText.text = "电力不足".Translate();
          this.stateText.color = this.powerLowColor;
        }
        else
        {
          this.stateText.text = "停止运转".Translate();
          this.stateText.color = this.powerOffColor;
        }
      }
      else
      {
        var flag = false;
        // Idle is reported as missing material if any served count is below its required count;
        // only then the power tiers decide between standby, low power and stopped.
        for (var k = 0; k < labComponent.requireCounts.Length; k++)
        {
          if (labComponent.served[k] < labComponent.requireCounts[k])
          {
            flag = true;
            break;
          }
        }

        if (flag)
        {
          this.stateText.text = "缺少原材料".Translate();
          this.stateText.color = this.workStoppedColor;
        }
        else if (num == 1f)
        {
          this.stateText.text = "待机".Translate();
          this.stateText.color = this.idleColor;
        }
        else if (num > 0.1f)
        {
          this.stateText.text = "电力不足".Translate();
          this.stateText.color = this.powerLowColor;
        }
        else
        {
          this.stateText.text = "停止运转".Translate();
          this.stateText.color = this.powerOffColor;
        }
      }

      this.productPercent.gameObject.SetActive(true);
      this.lackOfItemTip.gameObject.SetActive(false);
      Color color = this.productIcon.color;
      this.productIcon.color = new Color(color.r, color.g, color.b, 1f);
      // The share text, lack-of-item tip and icon fade belong to research mode, so matrix mode
      // resets them to visible progress and full alpha.
      this.labShareText.gameObject.SetActive(false);
      return;
    }

    // Research mode shows one slot per matrix type, with whole items and a partial fill derived
    // from matrixServed, and a hash rate instead of a per-minute rate.
    if (labComponent.researchMode)
    {
      this.speedGroup.gameObject.SetActive(true);
      this.tipsGroup.gameObject.SetActive(false);
      for (var l = 0; l < this.itemButtons.Length; l++)
      {
        bool flag2 = this.matrixRecipes[l] != null && this.history.RecipeUnlocked(this.matrixRecipes[l].ID);
        // matrixServed counts 3600 units per whole matrix: 9000 units shows 2 items and a fill of
        // 1800 / 3600 = 0.5 from the line below.
        int num9 = labComponent.matrixServed[l] / 3600;
        this.itemButtons[l].tips.itemId = this.matrixProtos[l].ID;
        this.itemButtons[l].button.interactable = flag2;
        this.itemIcons[l].sprite = this.matrixProtos[l].iconSprite;
        this.itemIcons[l].enabled = flag2;
        this.itemIcons[l].rectTransform.sizeDelta = new Vector2(40f, 40f);
        this.itemPercents[l].fillAmount = 0.00027777778f * (float)(int)(labComponent.matrixServed[l] % 3600);
        // A locked slot with no whole items shows no count; an unlocked slot shows its count even
        // when it is 0.
        this.itemCountTexts[l].text = (num9 == 0 && !flag2) ? string.Empty : num9.ToString();
        this.itemLocks[l].enabled = !flag2;
      }

      // Hash rate is the power ratio times the tech speed times 60, zeroed when the lab is idle or
      // blocked on output.
      float num10 = num * this.history.techSpeed * 60f;
      if (!labComponent.replicating || labComponent.outputing)
      {
        num10 = 0f;
      }

      this.speedText.text = num10.ToString("0") + "哈希每秒".Translate();
      // The marquee phase accumulates over time instead of following progress: at 60 hashes it
      // advances one unit per second, moving through every arrow once per second.
      this.researchMarqTime += num10 / 60f * Time.deltaTime;
      int num11 = (int)(this.researchMarqTime * this.speedArrows.Length) % this.speedArrows.Length;
      for (var m = 0; m < this.speedArrows.Length; m++)
      {
        this.speedArrows[m].color = m == num11 && labComponent.replicating && !labComponent.outputing && num > 0.1f
            ? this.marqueeOnColor
            : this.marqueeOffColor;
      }

      // flag3 marks a replicating lab with power above 0.1 and turns on progress, the share text
      // and a fully opaque icon; flag4 marks missing matrices and shows the lack-of-item tip.
      bool flag3 = false;
      bool flag4 = false;
      if (labComponent.outputing)
      {
        this.stateText.text = "？？？？";
        this.stateText.color = this.workStoppedColor;
      }
      else if (labComponent.replicating)
      {
        if (num == 1f)
        {
          this.stateText.text = "正常运转".Translate();
          this.stateText.color = this.workNormalColor;
          flag3 = true;
        }
        else if (num > 0.1f)
        {
          this.stateText.text = "电力不足".Translate();
          this.stateText.color = this.powerLowColor;
          flag3 = true;
        }
        else
        {
          this.stateText.text = "停止运转".Translate();
          this.stateText.color = this.powerOffColor;
        }
      }
      else
      {
        var flag5 = false;
        // Idle research reports missing matrices when any matrixServed value is below its
        // matrixPoints entry; otherwise a lab with techId 0 shows the waiting-for-tech text.
        for (var n = 0; n < labComponent.matrixServed.Length; n++)
        {
          if (labComponent.matrixServed[n] < labComponent.matrixPoints[n])
          {
            flag5 = true;
            break;
          }
        }

        if (flag5)
        {
          this.stateText.text = "矩阵不足".Translate();
          this.stateText.color = this.workStoppedColor;
          flag4 = true;
        }
        else if (num == 1f)
        {
          this.stateText.text = ((labComponent.techId == 0) ? "等待科技".Translate() : "待机".Translate());
          this.stateText.color = this.idleColor;
        }
        else if (num > 0.1f)
        {
          this.stateText.text = "电力不足".Translate();
          this.stateText.color = this.powerLowColor;
        }
        else
        {
          this.stateText.text = "停止运转".Translate();
          this.stateText.color = this.powerOffColor;
        }
      }

      this.productPercent.gameObject.SetActive(flag3);
      this.lackOfItemTip.gameObject.SetActive(flag4);
      this.labShareText.gameObject.SetActive(flag3);
      this.labShareText.text = string.Format("研究站贡献值".Translate(), num10);
      Color color2 = this.productIcon.color;
      // When not actively researching, the tech icon is dimmed to alpha 0.05 rather than hidden.
      this.productIcon.color = new Color(color2.r, color2.g, color2.b, flag3 ? 1f : 0.05f);
      TechProto techProto = LDB.techs.Select(this.history.currentTech);
      // Only a current tech that is a lab tech is shown with its upload progress, hashUploaded /
      // hashNeeded, and level; otherwise the button offers the tech tree and the no-tech tips
      // appear.
      if (techProto != null && techProto.IsLabTech)
      {
        foreach (var tips2 in this.noTechTips)
        {
          tips2.gameObject.SetActive(false);
        }

        TechState techState = this.history.TechState(this.history.currentTech);
        this.productButton.tips.itemId = 0;
        this.productButton.tips.tipTitle = techProto.name;
        this.productButton.tips.tipText = techProto.description;
        this.productIcon.sprite = techProto.iconSprite;
        this.productIcon.enabled = true;
        this.productPercent.fillAmount = (float)((double)techState.hashUploaded / (double)techState.hashNeeded);
        this.productCountText.text = string.Empty;
        if (techState.curLevel > 0)
        {
          this.productLevelText.text = "等级".Translate() + techState.curLevel;
        }
        else
        {
          this.productLevelText.text = string.Empty;
        }
      }
      else
      {
        foreach (var tips3 in this.noTechTips)
        {
          tips3.gameObject.SetActive(true);
        }

        this.productButton.tips.itemId = 0;
        this.productButton.tips.tipTitle = "科技树".Translate();
        this.productButton.tips.tipText = "点击打开科技树".Translate();
        this.productIcon.sprite = this.defaultTechIcon;
        this.productIcon.enabled = false;
        this.productPercent.fillAmount = 0f;
        this.productCountText.text = string.Empty;
        this.productLevelText.text = string.Empty;
      }

      return;
    }

    foreach (var tips4 in this.noTechTips)
    {
      tips4.gameObject.SetActive(false);
    }

    // With no function chosen, each slot offers building one matrix type with 80 by 80 icons;
    // unlocked recipes show the craft label and locked ones show the lock.
    for (var num12 = 0; num12 < this.itemButtons.Length; num12++)
    {
      bool flag6 = this.matrixRecipes[num12] != null && this.history.RecipeUnlocked(this.matrixRecipes[num12].ID);
      this.itemButtons[num12].tips.itemId = ((this.matrixProtos[num12] != null) ? this.matrixProtos[num12].ID : 0);
      this.itemButtons[num12].button.interactable = flag6;
      this.itemIcons[num12].sprite = ((this.matrixProtos[num12] != null) ? this.matrixProtos[num12].iconSprite : null);
      this.itemIcons[num12].enabled = flag6;
      this.itemIcons[num12].rectTransform.sizeDelta = new Vector2(80f, 80f);
      this.itemPercents[num12].fillAmount = 0f;
      this.itemCountTexts[num12].text = (flag6 ? "制造".Translate() : string.Empty);
      this.itemLocks[num12].enabled = !flag6;
    }

    this.stateText.text = "待机".Translate();
    this.stateText.color = this.idleColor;
    this.productButton.tips.itemId = 0;
    this.productButton.tips.tipTitle = "选择科研模式".Translate();
    this.productButton.tips.tipText = "自动研究当前科技".Translate();
    this.productIcon.sprite = this.defaultTechIcon;
    this.productIcon.enabled = true;
    this.productPercent.fillAmount = 0f;
    this.productCountText.text = string.Empty;
    this.speedGroup.gameObject.SetActive(false);
    this.tipsGroup.gameObject.SetActive(true);
    this.productPercent.gameObject.SetActive(false);
    this.lackOfItemTip.gameObject.SetActive(false);
    this.labShareText.gameObject.SetActive(false);
    Color color3 = this.productIcon.color;
    this.productIcon.color = new Color(color3.r, color3.g, color3.b, 1f);
  }

  /// <summary>
  /// The product button does three things by mode: opens the tech tree in research mode, moves
  /// finished products to the inventory in matrix mode, or switches an unset lab to research.
  /// </summary>
  private void OnProductButtonClick()
  {
    if (this.labId == 0 || this.factory == null)
    {
      return;
    }

    LabComponent labComponent = this.factorySystem.labPool[this.labId];
    if (labComponent.id != this.labId)
    {
      return;
    }

    // Any item in hand blocks the click and shows a popup, in every mode.
    if (this.player.inhandItemId > 0)
    {
      UIRealtimeTip.Popup("不能手动放入物品".Translate());
      return;
    }

    if (labComponent.researchMode)
    {
      this.uiGame.On_T_Switch();
      return;
    }

    if (labComponent.matrixMode)
    {
      if (labComponent.products == null)
      {
        Assert.NotNull(labComponent.products);
        return;
      }

      if (labComponent.products.Length == 0)
      {
        return;
      }

      if (labComponent.produced[0] <= 0)
      {
        return;
      }

      int num = labComponent.produced[0];
      // AddItemStacked returns how many items fit; only that many are removed from the lab, so if
      // 10 are produced and 7 fit, 3 stay and the popup reports the shortfall.
      int num2 = this.player.package.AddItemStacked(labComponent.products[0], num);
      this.factorySystem.labPool[this.labId].produced[0] -= num2;
      if (num != num2)
      {
        UIRealtimeTip.Popup("无法添加物品".Translate());
      }

      // The clamp keeps the produced count from going below zero after the subtraction.
      if (this.factorySystem.labPool[this.labId].produced[0] <= 0)
      {
        this.factorySystem.labPool[this.labId].produced[0] = 0;
      }

      UIItemup.Up(labComponent.products[0], num2);
      return;
    }
    else
    {
      // Sets the lab to research with the current tech and syncs lab functions through the
      // player's package; the 0.6 second cooldown keeps the button disabled in _OnUpdate to stop
      // repeated clicks.
      this.factorySystem.labPool[this.labId].SetFunction(true, 0, this.history.currentTech,
                                                         this.factory.entitySignPool);
      this.factorySystem.SyncLabFunctions(this.player.package, this.labId);
      this.productButtonCdTime = 0.6f;
      return;
    }
  }

  private void OnBackButtonClick()
  {
    if (this.labId == 0 || this.factory == null)
    {
      return;
    }

    LabComponent labComponent = this.factorySystem.labPool[this.labId];
    if (labComponent.id != this.labId)
    {
      return;
    }

    // Returns the lab's items to the player's package before syncing its functions.
    this.factorySystem.TakeBackItems_Lab(this.player.package, this.labId);
    this.factorySystem.SyncLabFunctions(this.player.package, this.labId);
  }

  /// <summary>
  /// Handles a slot click by mode: research mode moves matrices between hand and matrixServed,
  /// matrix mode moves ingredients between hand and served, and with no mode chosen it picks a
  /// matrix recipe.
  /// </summary>
  private void OnItemButtonClick(int index)
  {
    if (index < 0 || index >= this.matrixProtos.Length)
    {
      Assert.CannotBeReached();
      return;
    }

    if (this.labId == 0 || this.factory == null)
    {
      return;
    }

    LabComponent labComponent = this.factorySystem.labPool[this.labId];
    if (labComponent.id != this.labId)
    {
      return;
    }

    if (labComponent.researchMode)
    {
      if (labComponent.matrixServed == null)
      {
        Assert.NotNull(labComponent.matrixServed);
        return;
      }

      if (labComponent.matrixServed.Length <= index)
      {
        Assert.NotNull(labComponent.matrixServed);
        return;
      }

      // A hand with an item id but a count of 0 is cleared and the click ends there.
      if (this.player.inhandItemId > 0 && this.player.inhandItemCount == 0)
      {
        this.player.SetHandItems(0, 0, 0);
        return;
      }

      if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
      {
        int num = this.matrixProtos[index].ID;
        if (this.player.inhandItemId != num)
        {
          UIRealtimeTip.Popup("只能放入".Translate() + this.matrixProtos[index].name);
          return;
        }

        // Insertion is capped at 100 whole items per slot: with 97 stored and 10 in hand, room is
        // 3, so 3 * 3600 units go in and 7 stay in hand.
        int num2 = labComponent.matrixServed[index] / 3600;
        int num3 = 100 - num2;
        if (num3 < 0)
        {
          num3 = 0;
        }

        int num4 = (this.player.inhandItemCount < num3) ? this.player.inhandItemCount : num3;
        if (num4 <= 0)
        {
          UIRealtimeTip.Popup("栏位已满".Translate());
          return;
        }

        this.factorySystem.labPool[this.labId].matrixServed[index] += num4 * 3600;
        // When the hand reaches zero, its id is cleared too, so an item id is never left with no
        // count.
        this.player.AddHandItemCount_Unsafe(-num4);
        if (this.player.inhandItemCount <= 0)
        {
          this.player.SetHandItemId_Unsafe(0);
          this.player.SetHandItemCount_Unsafe(0);
          return;
        }

        return;
      }
      else if (this.player.inhandItemId == 0 && this.player.inhandItemCount == 0)
      {
        int num5 = labComponent.matrixServed[index] / 3600;
        int num6 = num5;
        if (num5 <= 0)
        {
          return;
        }

        // Shift or control sends whole items to the package and removes only what fit; a plain
        // click puts all whole items in hand. Either way the partial remainder below 3600 stays in
        // the slot.
        if (VFInput.shift || VFInput.control)
        {
          num6 = this.player.package.AddItemStacked(this.matrixProtos[index].ID, num5);
          if (num5 != num6)
          {
            UIRealtimeTip.Popup("无法添加物品".Translate());
          }

          UIItemup.Up(this.matrixProtos[index].ID, num6);
        }
        else
        {
          this.player.SetHandItemId_Unsafe(this.matrixProtos[index].ID);
          this.player.SetHandItemCount_Unsafe(num5);
        }

        // A negative result cannot come from the subtraction above; the assert flags it and the
        // slot is clamped to 0.
        this.factorySystem.labPool[this.labId].matrixServed[index] -= num6 * 3600;
        if (this.factorySystem.labPool[this.labId].matrixServed[index] < 0)
        {
          Assert.CannotBeReached();
          this.factorySystem.labPool[this.labId].matrixServed[index] = 0;
        }

        return;
      }
      else
      {
        return;
      }
    }
    else
    {
      if (labComponent.matrixMode)
      {
        if (labComponent.requires == null)
        {
          Assert.NotNull(labComponent.requires);
          return;
        }

        // An index past the requires list is ignored, since the buttons beyond it are disabled in
        // matrix mode.
        if (labComponent.requires.Length <= index)
        {
          return;
        }

        if (this.player.inhandItemId > 0 && this.player.inhandItemCount == 0)
        {
          this.player.SetHandItems(0, 0, 0);
          return;
        }

        if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
        {
          int num7 = labComponent.requires[index];
          ItemProto itemProto = LDB.items.Select(num7);
          if (itemProto == null)
          {
            return;
          }

          if (this.player.inhandItemId != num7)
          {
            UIRealtimeTip.Popup("只能放入".Translate() + itemProto.name);
            return;
          }

          int num8 = labComponent.served[index];
          // Ingredient slots also hold at most 100, counted in whole items rather than 3600-unit
          // blocks.
          int num9 = 100 - num8;
          if (num9 < 0)
          {
            num9 = 0;
          }

          int num10 = (this.player.inhandItemCount < num9) ? this.player.inhandItemCount : num9;
          if (num10 <= 0)
          {
            UIRealtimeTip.Popup("栏位已满".Translate());
            return;
          }

          this.factorySystem.labPool[this.labId].served[index] += num10;
          this.player.AddHandItemCount_Unsafe(-num10);
          if (this.player.inhandItemCount <= 0)
          {
            this.player.SetHandItemId_Unsafe(0);
            this.player.SetHandItemCount_Unsafe(0);
            return;
          }

          return;
        }
        else if (this.player.inhandItemId == 0 && this.player.inhandItemCount == 0)
        {
          if (labComponent.served[index] <= 0)
          {
            return;
          }

          // Pickup mirrors research mode: modifier keys move what fits into the package, otherwise
          // the whole stack goes to hand.
          int num11 = labComponent.served[index];
          int num12 = num11;
          if (VFInput.shift || VFInput.control)
          {
            num12 = this.player.package.AddItemStacked(labComponent.requires[index], num11);
            if (num11 != num12)
            {
              UIRealtimeTip.Popup("无法添加物品".Translate());
            }

            UIItemup.Up(labComponent.requires[index], num12);
          }
          else
          {
            this.player.SetHandItemId_Unsafe(labComponent.requires[index]);
            this.player.SetHandItemCount_Unsafe(num11);
          }

          this.factorySystem.labPool[this.labId].served[index] -= num12;
          if (this.factorySystem.labPool[this.labId].served[index] < 0)
          {
            Assert.CannotBeReached();
            this.factorySystem.labPool[this.labId].served[index] = 0;
          }

          return;
        }
        else
        {
          return;
        }
      }
      else
      {
        if (this.player.inhandItemId > 0)
        {
          UIRealtimeTip.Popup("不能手动放入物品".Translate());
          return;
        }

        // Choosing a slot while no mode is set makes the lab build that matrix; a null recipe
        // passes 0 as the recipe id.
        RecipeProto recipeProto = this.matrixRecipes[index];
        this.factorySystem.labPool[this.labId].SetFunction(false, (recipeProto != null) ? recipeProto.ID : 0, 0,
                                                           this.factory.entitySignPool);
        this.factorySystem.SyncLabFunctions(this.player.package, this.labId);
        return;
      }
    }
  }

  /// <summary>
  /// Finds the slot matching the item the player wants to transfer and runs the same click logic,
  /// but only when that slot's button is interactable; items with no matching slot are ignored.
  /// </summary>
  private void OnPlayerIntendToTransferItems(int _itemId, int _itemCount)
  {
    if (this.labId == 0 || this.factory == null)
    {
      return;
    }

    LabComponent labComponent = this.factorySystem.labPool[this.labId];
    if (labComponent.id != this.labId)
    {
      return;
    }

    if (labComponent.researchMode)
    {
      for (var i = 0; i < this.matrixProtos.Length; i++)
      {
        if (_itemId == this.matrixProtos[i].ID)
        {
          if (this.itemButtons[i].button.interactable)
          {
            // Research mode reaches this only with an unlocked recipe, since _OnUpdate sets
            // interactable from RecipeUnlocked.
            this.OnItemButtonClick(i);
          }

          break;
        }
      }

      return;
    }

    if (labComponent.matrixMode)
    {
      for (var j = 0; j < labComponent.requires.Length; j++)
      {
        if (_itemId == labComponent.requires[j])
        {
          if (this.itemButtons[j].button.interactable)
          {
            this.OnItemButtonClick(j);
          }

          return;
        }
      }
    }
  }

  [SerializeField] private RectTransform windowTrans;
  [SerializeField] private Text titleText;
  [SerializeField] private Image powerIcon;
  [SerializeField] private Text powerText;
  [SerializeField] private Text stateText;

  [SerializeField] private RectTransform tipsGroup;

  [SerializeField] private RectTransform speedGroup;

  [SerializeField] private GameObject[] centerObjs;

  [SerializeField] private Image[] speedArrows;

  [SerializeField] private Text speedText;

  [SerializeField] private UIButton[] itemButtons;

  [SerializeField] private Image[] itemIcons;

  [SerializeField] private Image[] itemPercents;

  [SerializeField] private Text[] itemCountTexts;

  [SerializeField] private Image[] itemLocks;

  [SerializeField] private UIButton backButton;

  [SerializeField] private UIButton productButton;

  [SerializeField] private Image productIcon;

  [SerializeField] private Image productPercent;

  [SerializeField] private Text productCountText;

  [SerializeField] private Text productLevelText;

  [SerializeField] private Text[] noTechTips;

  [SerializeField] private Text lackOfItemTip;

  [SerializeField] private Text labShareText;

  [Header("Colors & Settings")] [SerializeField] private Color powerNormalColor;

  [SerializeField] private Color powerLowColor;

  [SerializeField] private Color powerNormalIconColor;

  [SerializeField] private Color powerLowIconColor;

  [SerializeField] private Color powerOffColor;

  [SerializeField] private Color idleColor;

  [SerializeField] private Color workNormalColor;

  [SerializeField] private Color workStoppedColor;

  [SerializeField] private Color marqueeOnColor;

  [SerializeField] private Color marqueeOffColor;

  [SerializeField] private Sprite defaultTechIcon;

  /// <summary>
  /// 0 means no lab; the handlers and _OnUpdate treat it as closed.
  /// </summary>
  private int _labId;

  private PlanetFactory factory;

  private FactorySystem factorySystem;

  private PowerSystem powerSystem;

  private Player player;

  private GameHistoryData history;

  private ItemProto[] matrixProtos;

  private RecipeProto[] matrixRecipes;

  private UIGame uiGame;

  private StringBuilder powerServedSB;

  /// <summary>
  /// Seconds left before the product button can be clicked again, counted down by _OnUpdate.
  /// </summary>
  private float productButtonCdTime;

  /// <summary>
  /// Keeps increasing while research runs; only its fractional part times the arrow count picks the
  /// lit arrow.
  /// </summary>
  private float researchMarqTime;
}
