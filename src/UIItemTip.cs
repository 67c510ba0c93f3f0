/*
 * Fills and lays out a hover tooltip for either an item or, when given a negative id, a single
 * recipe. SetTip looks up the item or recipe for the id and writes the name, category and
 * description. It also fills two aligned columns of property names and values, then derives widths
 * and heights from the texts' preferred sizes. It stacks recipe rows below the text and sizes the
 * tip to fit. Finally it reparents the tip under the shared tip root and shifts it back inside
 * that root's bounds. Recipe row objects are kept in an array and reused between calls.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIItemTip : MonoBehaviour
{
    // item id or negtive recipe proto id denotes this tip is created
    //   to display dynamic building's recipe
    [System.NonSerialized]
    public int showingItemId = 0;

    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text categoryText;
    [SerializeField]
    private Text descText;
    [SerializeField]
    private Text propsText;
    [SerializeField]
    private Text valuesText;
    [SerializeField]
    private Text preTechText;
    [SerializeField]
    private Image iconImage;

    [SerializeField]
    private RectTransform sepLine;

    [SerializeField]
    private UIRecipeEntry recipeEntry;
    [SerializeField]
    private RectTransform trans;

    private UIRecipeEntry[] recipeEntryArr = null;

    private bool cannotHandmake = false;

    public void SetTip(int itemId, int corner, Vector2 offset, Transform parent, bool cannothand = false)
    {
        showingItemId = itemId;
        cannotHandmake = cannothand;

        // Positive ids are items, and negative ids are recipes with the sign flipped, e.g. -12
        // looks up recipe 12. Zero looks up id 0 in both tables.
        int protoId = itemId;
        int recipeId = itemId;
        if (itemId > 0)
        {
            protoId = itemId;
            recipeId = 0;
        }
        else if (itemId < 0)
        {
            protoId = 0;
            recipeId = -itemId;
        }
        else
        {
            protoId = 0;
            recipeId = 0;
        }
        
        // The tip is parented here with its world position kept, so the layout below is worked out
        // under the caller's parent before the final move to the tip root.
        trans.SetParent(parent, true);

        ItemProto itemProto = LDB.items.Select(protoId);
        RecipeProto dynamicFormula = LDB.recipes.Select(recipeId);

        if (dynamicFormula != null)
        {
            // The static list is shared by every tip and holds one slot, so a lone recipe goes
            // through the same recipe-row code as an item's recipe list.
            if (tmp_recipeList == null)
            {
                tmp_recipeList = new List<RecipeProto>();
                tmp_recipeList.Add(null);
            }
            tmp_recipeList[0] = dynamicFormula;
        }

        string name, category, desc, props = "", values = "", preTech = "";
        Sprite icon;
        int extraLines = 0, extraLines2 = 0;
        StringBuilder sbuilder = new StringBuilder("         ", 12);

        // Each field prefers the item, falls back to the recipe, and uses a placeholder when both
        // lookups fail.
        name = itemProto == null ? (dynamicFormula != null ? ("括号公式".Translate() + dynamicFormula.name) : "Unknown item") : itemProto.name;

        category = itemProto == null ? (dynamicFormula == null ? "Unknown type" : dynamicFormula.madeFromString) : itemProto.typeString;
        desc = itemProto == null ? (dynamicFormula == null ? string.Empty : dynamicFormula.description) : itemProto.description;
        icon = itemProto == null ? (dynamicFormula == null ? null : dynamicFormula.iconSprite) : itemProto.iconSprite;

        List<RecipeProto> recipeList = itemProto == null ? (dynamicFormula == null ? null : tmp_recipeList) : itemProto.recipes;

        if (itemProto != null)
        {
            if (itemProto.HeatValue > 0)
            {
                category += "顿号燃料".Translate();
            }

            // props and values grow in lockstep, one \r\n-terminated row each, so the two Text
            // columns line up. extraLines counts those rows and drives the height sums below.
            extraLines = itemProto.DescFields.Length;
            for (int i = 0; i < extraLines; i++)
            {
                props = props + itemProto.GetPropName(i) + "\r\n";
                values = values + itemProto.GetPropValue(i, sbuilder) + "\r\n";
            }
            if (itemProto.maincraft != null && !string.IsNullOrEmpty(itemProto.produceFrom))
            {
                props = props + "制造于".Translate() + "\r\n";
                values = values + itemProto.produceFrom + "\r\n";
                extraLines++;
            }
            // At most one handcraft row is added, and the cannot-handmake notice takes its place
            // whenever the flag is set. props gets an empty row so the value column stays aligned.
            if (cannotHandmake)
            {
                // No key based handcrafting
                props += "\r\n";
                values = values + "不能手动制造".Translate() + "\r\n";
                extraLines++;
            }
            else if (itemProto.handcraft != null)
            {
                props = props + "手动制造".Translate() + "\r\n";
                values = values + "合成面板".Translate() + "\r\n";
                extraLines++;
            }

            // The tech requirement appears only for locked items. extraLines2 counts its rows: two
            // for a named tech, one for the missing-tech notice, and 0 when nothing is shown,
            // which also blanks the text.
            if (!GameMain.history.ItemUnlocked(protoId))
            {
                if (itemProto.preTech != null)
                {
                    preTechText.text = "需要科技".Translate() + "\r\n" + itemProto.preTech.name;
                    extraLines2 = 2;
                }
                else if (itemProto.missingTech)
                {
                    preTechText.text = "该版本尚未加入".Translate();
                    extraLines2 = 1;
                }
            }
            if (extraLines2 == 0)
            {
                preTechText.text = string.Empty;
            }
        }
        else if (dynamicFormula != null)
        {
            // A recipe-only tip has no property rows, so only the cannot-handmake notice can add
            // one.
            extraLines = 0;
            extraLines2 = 0;
            preTechText.text = string.Empty;

            if (cannotHandmake)
            {
                // No key based handcrafting
                props += "\r\n";
                values = values + "不能手动制造".Translate() + "\r\n";
                extraLines++;
            }
        }

        nameText.text = name;
        categoryText.text = category;
        descText.text = desc;

        propsText.text = props;
        valuesText.text = values;
        iconImage.sprite = icon;

        // The tech line needs its text width plus 126, and the values column needs its text width
        // plus 230 of surrounding space.
        int preTechMinWidth = (int)preTechText.preferredWidth + 126;

        int valuesMinWidth = (int)valuesText.preferredWidth;
        // The values column is 166 wide unless its text is wider. For example, a preferred width
        // of 200 gives valuesOffset 34, a column width of 200 and valuesMinWidth 430.
        int valuesOffset = Mathf.Max(0, valuesMinWidth - 166);
        valuesText.rectTransform.sizeDelta = new Vector2(166 + valuesOffset, valuesText.rectTransform.sizeDelta.y);
        valuesMinWidth += 230;

        // The tip is at least 290 wide. widthOffset is how much wider it must get (a minWidth of
        // 430 gives 140), and it is added to the description width and the values column position.
        int minWidth = 290;
        if (minWidth < preTechMinWidth) minWidth = preTechMinWidth;
        if (minWidth < valuesMinWidth) minWidth = valuesMinWidth;
        int widthOffset = minWidth - 290;
        if (widthOffset < 0) widthOffset = 0;

        preTechText.rectTransform.sizeDelta = new Vector2((preTechText.preferredWidth + 1), preTechText.rectTransform.sizeDelta.y);

        Vector2 anchor, pivot;
        // corner picks which point of the parent the tip anchors to and which of its own points
        // sits there. Any value outside 1 to 9 centres it.
        switch (corner)
        {
            case 1: //左下
                anchor = new Vector2(0f, 0f);
                pivot = new Vector2(1f, 1f);
                break;
            case 2: //下
                anchor = new Vector2(0.5f, 0f);
                pivot = new Vector2(0.5f, 1f);
                break;
            case 3: //右下
                anchor = new Vector2(1f, 0f);
                pivot = new Vector2(0f, 1f);
                break;
            case 4: //左
                anchor = new Vector2(0f, 0.5f);
                pivot = new Vector2(1f, 0.5f);
                break;
            case 5: //中间
                anchor = new Vector2(0.5f, 0.5f);
                pivot = new Vector2(0.5f, 0.5f);
                break;
            case 6: //右
                anchor = new Vector2(1f, 0.5f);
                pivot = new Vector2(0f, 0.5f);
                break;
            case 7: //左上
                anchor = new Vector2(0f, 1f);
                pivot = new Vector2(0f, 1f);
                break;
            case 8: //上
                anchor = new Vector2(0.5f, 1f);
                pivot = new Vector2(0.5f, 0f);
                break;
            case 9: //右上
                anchor = new Vector2(1f, 1f);
                pivot = new Vector2(0f, 0f);
                break;
            default:
                anchor = new Vector2(0.5f, 0.5f);
                pivot = new Vector2(0.5f, 0.5f);
                break;
        }
        trans.anchorMin = anchor;
        trans.anchorMax = anchor;
        trans.pivot = pivot;
        // The caller's offset is measured from the chosen anchor.
        trans.anchoredPosition = offset;
        
        // With at most two extra rows, the description sits beside the icon at x 110. With more,
        // it spans from x 12 and the icon moves below it.
        bool narrow = extraLines + extraLines2 <= 2;
        if (narrow)
        {
            descText.rectTransform.anchoredPosition = new Vector2(110f, -47f);
            descText.rectTransform.sizeDelta = new Vector2(166 + widthOffset, 16f);
        }
        else
        {
            descText.rectTransform.anchoredPosition = new Vector2(12f, -47f);
            descText.rectTransform.sizeDelta = new Vector2(268 + widthOffset, 16f);
        }

        // An empty description takes no height. tipTopHeight is the header block: 61 plus the
        // description's height.
        int descHeight = string.IsNullOrEmpty(desc) ? 0 : ((int)descText.preferredHeight);
        int tipTopHeight = 61 + descHeight;
        int pictureY = narrow ? -50 : (-tipTopHeight + 11);
        iconImage.rectTransform.anchoredPosition = new Vector2(15f, pictureY);

        // tipYMax is the icon's bottom edge, 80 below its top.
        int tipYMax = pictureY - 80;

        // Each property or tech row is 17 high, and the tech block adds 6 of padding when shown.
        int tipBottomHeight = 17 * extraLines + tipTopHeight;
        int preTechTipAdd = extraLines2 == 0 ? 0 : (extraLines2 * 17 + 6);
        preTechText.gameObject.SetActive(extraLines2 > 0);

        int lowExtra = 0;
        int tipYMin = -(tipBottomHeight + preTechTipAdd);
        // If the text ends above the icon's bottom minus an 8 margin, the bottom is clamped there
        // and half the gap moves the text down to centre it beside the icon. Example: narrow, no
        // description and two rows give tipYMax -130 and tipYMin -95. That clamps to -138, with
        // lowExtra 43, then 21.
        if (tipYMin > (tipYMax - 8))
        {
            lowExtra = tipYMin - (tipYMax - 8);
            tipYMin = tipYMax - 8;
        }

        lowExtra /= 2;

        // 属性信息的文本坐标
        // x = 5 + 105(icon) = 110
        propsText.rectTransform.anchoredPosition = new Vector2(110f, -tipTopHeight + 11 - lowExtra);
        // The values column is pushed right by widthOffset and back left by its own growth, which
        // keeps its right edge at 276 + widthOffset.
        valuesText.rectTransform.anchoredPosition = new Vector2(110 + widthOffset - valuesOffset, -tipTopHeight + 11 - lowExtra);
        // The tech text keeps its x and sits just below the property rows.
        preTechText.rectTransform.anchoredPosition = new Vector2(preTechText.rectTransform.anchoredPosition.x, -tipBottomHeight + 6 - lowExtra);

        // 制造路线信息
        int recipeMaxWidth = 290;
        int recipeMaxStyle = 0;
        int recipeCount = 0;
        // Recipe rows start under a separator at tipYMin and step down 40 each. Slot 0 is the
        // serialized entry, and later slots are clones kept in recipeEntryArr for later calls.
        if (recipeList != null && recipeList.Count > 0)
        {
            if (recipeEntryArr == null)
            {
                recipeEntryArr = new UIRecipeEntry[32];
            }

            recipeEntryArr[0] = recipeEntry;
            // recipeMaxStyle is the widest row measured in icon slots: results plus ingredients
            // plus one.
            recipeMaxStyle = recipeList[0].Results.Length + recipeList[0].Items.Length + 1;
            for (int i = 1; i < recipeList.Count; i++)
            {
                if(recipeEntryArr[i] == null)
                {
                    recipeEntryArr[i] = Instantiate(recipeEntry, transform);
                }
                recipeEntryArr[i].SetRecipe(recipeList[i]);
                recipeEntryArr[i].rectTrans.anchoredPosition = new Vector2(12f, tipYMin - i * 40f - 8f);
                recipeEntryArr[i].gameObject.SetActive(true);

                int enp = recipeList[i].Results.Length + recipeList[i].Items.Length + 1;
                if (recipeMaxStyle < enp) recipeMaxStyle = enp;
            }
            recipeEntry.SetRecipe(recipeList[0]);
            recipeEntry.rectTrans.anchoredPosition = new Vector2(12f, tipYMin - 8f);
            recipeEntry.gameObject.SetActive(true);
            recipeCount = recipeList.Count;

            sepLine.gameObject.SetActive(true);
            sepLine.anchoredPosition = new Vector2(12f, tipYMin);
        }
        else
        {
            sepLine.gameObject.SetActive(false);
        }

        // Seven or more slots widen the tip to 40 per slot plus 30, e.g. 8 slots give 350.
        if (recipeMaxStyle >= 7)
        {
            recipeMaxWidth = recipeMaxStyle * 40 + 30;
        }

        if (recipeEntryArr != null)
        {
            // Hides entries left over from an earlier, longer list. With no recipes, this also
            // hides the serialized entry in slot 0.
            for (int i = recipeCount; i < recipeEntryArr.Length; i++)
            {
                if (recipeEntryArr[i] != null)
                {
                    recipeEntryArr[i].gameObject.SetActive(false);
                }
            }
        }

        // Height is the text block plus 40 per recipe and 20 of padding, or plus 4 with no
        // recipes. It is then rounded down to an even number, e.g. 139 becomes 138. The width is
        // floored at minWidth and made even the same way.
        int tipHeightMin = -tipYMin + (recipeCount == 0 ? (lowExtra > 0 ? 4 : 4) : (recipeCount * 40 + 20));
        tipHeightMin /= 2;
        tipHeightMin *= 2;

        if (recipeMaxWidth < minWidth)
        {
            recipeMaxWidth = minWidth;
        }
        recipeMaxWidth /= 2;
        recipeMaxWidth *= 2;

        trans.sizeDelta = new Vector2(recipeMaxWidth, tipHeightMin);

        //DoubleCheckForOutOfScreenBorder
        trans.SetParent(UIRoot.instance.itemTipTransform, true);
        // After reparenting with world position kept, the tip's rect is rebuilt in the root's
        // coordinates. anchorMin times the root size plus anchoredPosition gives the pivot, and
        // trans.rect is relative to that pivot. height holds the root's width and height1 holds
        // its height.
        Rect trans1 = UIRoot.instance.itemTipTransform.rect;
        float height = Mathf.RoundToInt(trans1.width);
        float height1 = Mathf.RoundToInt(trans1.height);
        float pivotX = trans.anchorMin.x * height + trans.anchoredPosition.x;
        float pivotY = trans.anchorMin.y * height1 + trans.anchoredPosition.y;

        Rect transRect = trans.rect;
        transRect.x += pivotX;
        transRect.y += pivotY;

        Vector2 anchoredOffset = Vector2.zero;
        // Each edge past the root's bounds adds a shift that moves that edge back inside.
        if (transRect.xMin < 0)
            anchoredOffset.x -= transRect.xMin;

        if (transRect.yMin < 0)
            anchoredOffset.y -= transRect.yMin;

        if (transRect.xMax > height)
            anchoredOffset.x -= transRect.xMax - height;

        if (transRect.yMax > height1)
            anchoredOffset.y -= transRect.yMax - height1;

        trans.anchoredPosition += anchoredOffset;

        // Truncates the position to whole pixels.
        trans.anchoredPosition = new Vector2((int)trans.anchoredPosition.x, (int)trans.anchoredPosition.y);

        // Reparenting with world position kept can change the local scale, so it is reset to 1.
        trans.localScale = new Vector3(1f, 1f, 1f);
    }

    public static UIItemTip Create(int itemId, int corner, Vector2 offset, Transform parent, bool cannothand = false)
    {
        // The prefab is instantiated under parent, and SetTip then moves it to the tip root once
        // it is laid out.
        UIItemTip itemTip = Instantiate(Configs.builtin.uiItemTipPrefab, parent);
        itemTip.SetTip(itemId, corner, offset, parent, cannothand);
        return itemTip;
    }

    static List<RecipeProto> tmp_recipeList;

    private void OnDisable()
    {
        // Clears the public item id and the flag so a disabled tip reports no item.
        showingItemId = 0;
        cannotHandmake = false;
    }
}
