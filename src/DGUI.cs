/*
 * Immediate-mode debug drawing helpers built on Unity's GUI and GUILayout, meant to be called from
 * OnGUI. A caller opens a scrolling panel with BeginDebugPanel, then emits labels, fields, paged
 * arrays and object pools, and closes the panel with EndDebugPanel. Indent blocks nest inside the
 * panel and must be paired the same way. All state is static and shared by every caller: scroll
 * positions per panel id, the background size, the current indent width, one saved color, and
 * per-collection page offsets and selections keyed by the collection object. This state persists
 * across frames, so paging and selection survive redraws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class DGUI
{
    /// <summary>
    /// Width of the label column for Field. Field subtracts the current indent so values line up:
    /// inside one indent block the label is 130 - 16 = 114 pixels, which plus the 16-pixel indent
    /// space puts the value at the same x as at top level.
    /// </summary>
    public static int fieldWidth = 130;
    /// <summary>
    /// Total pixels of indentation currently open. BeginIndentBlock adds 16 and EndIndentBlock
    /// subtracts 16, so the value is only correct when the calls are paired.
    /// </summary>
    static int indented = 0;
    /// <summary>
    /// Single saved color slot for MarkColor and RevertColor. It is not a stack, so a second
    /// MarkColor before RevertColor overwrites the first.
    /// </summary>
    static Color markedColor = Color.white;

    /// <summary>
    /// Size of the dark background drawn behind debug panels. BeginDebugPanel draws it using the
    /// size measured by an earlier EndDebugPanel. It only ever grows, so it does not shrink when a
    /// panel gets smaller, and one rect is shared by all panel ids.
    /// </summary>
    static Rect backrect = new Rect(0, 0, 0, 0);

    public static Color color {
        get { return GUI.color; }
        set { GUI.color = value; }
    }
    /// <summary>
    /// Sets only the red, green and blue channels, keeping the current alpha.
    /// </summary>
    public static Color rgb {
        get { return GUI.color; }
        set { Color c = value; c.a = GUI.color.a; GUI.color = c; }
    }
    /// <summary>
    /// Reads or sets only the alpha channel, leaving the color channels unchanged.
    /// </summary>
    public static float alpha {
        get { return GUI.color.a; }
        set { Color c = GUI.color; c.a = value; GUI.color = c; }
    }
    /// <summary>
    /// Saves the current GUI color so RevertColor can restore it after temporary tints.
    /// </summary>
    public static void MarkColor() {
        markedColor = GUI.color;
    }
    public static void RevertColor() {
        GUI.color = markedColor;
    }

    /// <summary>
    /// Scroll position of each debug panel, keyed by the id passed to BeginDebugPanel, so scrolling
    /// persists between frames.
    /// </summary>
    static Dictionary<int, Vector2> svDebugPanels;

    /// <summary>
    /// Opens a full-height scrolling panel at the upper left. The caller draws its contents and
    /// must then call EndDebugPanel, which closes the five layout groups opened here in reverse
    /// order.
    /// </summary>
    public static void BeginDebugPanel(int id)
    {
        if (svDebugPanels == null) {
            svDebugPanels = new Dictionary<int, Vector2>();
        }

        // --- display a background box
        Color p = GUI.color;
        // Temporarily switch to translucent black so the white texture renders as a dark backdrop,
        // then restore the previous color.
        GUI.color = new Color(0f, 0f, 0f, 0.8f);
        GUI.DrawTexture(backrect, Texture2D.whiteTexture);
        GUI.color = p;

        // --- create a panel at the upper left corner
        GUILayout.BeginHorizontal(GUILayout.MinHeight(Screen.height));
        GUILayout.Space(8);
        GUILayout.BeginVertical();
        GUILayout.Space(6);
        Vector2 pos = Vector2.zero;
        // For a new id, TryGetValue leaves pos at zero, so the panel starts scrolled to the top.
        // The scroll position returned by BeginScrollView is stored back on each call.
        svDebugPanels.TryGetValue(id, out pos);
        svDebugPanels[id] = GUILayout.BeginScrollView(pos);
        GUILayout.BeginHorizontal();
        GUILayout.BeginVertical();
    }
    public static void EndDebugPanel()
    {
        GUILayout.EndVertical();
        GUILayout.Space(8);
        GUILayout.EndHorizontal();
        GUILayout.EndScrollView();
        GUILayout.Space(6);
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();

        // GetLastRect now returns the outer horizontal group just closed. Its width plus 10, and
        // its height, enlarge the shared background for the next BeginDebugPanel but never reduce
        // it.
        Rect last = GUILayoutUtility.GetLastRect();
        last.width += 10;
        if (last.width > backrect.width) { backrect.width = last.width; }
        if (last.height > backrect.height) { backrect.height = last.height; }
    }

    /// <summary>
    /// Draws a box labelled tip near the screen projection of a world point; ofs is an offset
    /// rectangle relative to that point.
    /// </summary>
    public static void Tip3D(Vector3 pos, Rect ofs, string tip)
    {
        // Nothing is drawn without a main camera.
        Camera cam = Camera.main;
        if (cam == null) {
            return;
        }
        Vector3 screenPos = cam.WorldToScreenPoint(pos);
        // Points behind the camera, or nearer than 0.1 along its view axis, have small or negative
        // z and are skipped.
        if (screenPos.z < 0.1f) {
            return;
        }
        ofs.x += screenPos.x;
        // WorldToScreenPoint measures y upward from the bottom while GUI measures it downward from
        // the top, so y is flipped against Screen.height.
        ofs.y += Screen.height - screenPos.y;
        GUI.Box(ofs, tip);
    }
    /// <summary>
    /// Same projection, with a fixed 30 by 16 box centered on the point (offset -15, -8) showing
    /// the number.
    /// </summary>
    public static void Tip3D(Vector3 pos, int tip)
    {
        Rect ofs = new Rect(-15, -8, 30, 16);
        Camera cam = Camera.main;
        if (cam == null) {
            GUI.BeginGroup(new Rect(-500, -500, 0, 0));
            GUI.EndGroup();
            return;
        }
        Vector3 screenPos = cam.WorldToScreenPoint(pos);
        if (screenPos.z < 0.1f) {
            GUI.BeginGroup(new Rect(-500, -500, 0, 0));
            GUI.EndGroup();
            return;
        }
        ofs.x += screenPos.x;
        ofs.y += Screen.height - screenPos.y;
        GUI.Box(ofs, tip.ToString());
    }

    /// <summary>
    /// Indents the following layout content by 16 pixels with 6 pixels of top padding; must be
    /// closed by EndIndentBlock.
    /// </summary>
    public static void BeginIndentBlock()
    {
        GUILayout.BeginHorizontal();
        GUILayout.Space(16);
        GUILayout.BeginVertical();
        GUILayout.Space(6);
        indented += 16;
    }
    /// <summary>
    /// When bg is true, a box is drawn behind the vertical group just closed. The box is widened by
    /// 4 pixels on each side and shrunk by 4 at top and bottom.
    /// </summary>
    public static void EndIndentBlock(bool bg = false)
    {
        GUILayout.Space(6);
        GUILayout.EndVertical();
        if (bg) {
            Rect rect = GUILayoutUtility.GetLastRect();
            rect.x -= 4;
            rect.width += 8;
            rect.y += 4;
            rect.height -= 8;
            GUI.Box(rect, string.Empty);
        }
        GUILayout.Space(6);
        GUILayout.EndHorizontal();
        indented -= 16;
    }

    public static void Label(string label)
    {
        GUILayout.Label(label);
    }
    public static bool Button(string label)
    {
        return GUILayout.Button(label);
    }
    /// <summary>
    /// The text is bold only if the label style renders rich text; otherwise the tags show
    /// literally.
    /// </summary>
    public static void Title(string label)
    {
        GUILayout.Label("<b>" + label + "</b>");
    }
    public static void Space(int pixel)
    {
        GUILayout.Space(pixel);
    }
    /// <summary>
    /// Draws a label column and a value on one row. Vector3 values are shown with three decimals
    /// per component, so (1, 2.5, 0) becomes 1.000, 2.500, 0.000. Any other value uses its
    /// ToString.
    /// </summary>
    public static void Field(string label, object value)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(label, GUILayout.Width((float)(fieldWidth - indented)));
        string content = string.Empty;
        if (value is Vector3) {
            Vector3 v = (Vector3)value;
            content = v.x.ToString("0.000") + ", " + v.y.ToString("0.000") + ", " + v.z.ToString("0.000");
        }
        else {
            content = value.ToString();
        }
        GUILayout.Label(content);
        GUILayout.EndHorizontal();
    }
    /// <summary>
    /// Shows a belt segment as a half-open range with its absolute pivot. For begin 100, length 20
    /// and pivotOfs 5 the text is [100, 120) at 105. Id 0 draws nothing.
    /// </summary>
    public static void BeltSegField(int id, int begin, int pivotOfs, int length)
    {
        if(id == 0) { return; }
        GUILayout.BeginHorizontal();
        string content = "On path " + id + " : [" + begin + ", " + (begin + length) + ")   at " + (begin + pivotOfs);
        GUILayout.Label(content, GUILayout.Width(230)); 
        GUILayout.EndHorizontal();
    }
    /// <summary>
    /// Current page start of each paged collection, keyed by the collection object and shared by
    /// both Array overloads and Pool. Entries are added on first display and never removed.
    /// </summary>
    static Dictionary<object, int> arrayOffsets;
    /// <summary>
    /// Shows a count line, then up to 20 elements per page as buttons in rows of 10. Prev/next
    /// paging appears only when there are more than 20 elements.
    /// </summary>
    public static void Array(string name, Array arr)
    {
        if (arrayOffsets == null) {
            arrayOffsets = new Dictionary<object, int>();
        }
        Field(name, arr.Length + " element(s)");
        if (!arrayOffsets.ContainsKey(arr)) {
            arrayOffsets[arr] = 0;
        }
        if (arr.Length == 0) {
            return;
        }
        int pageCount = 20;
        int total = arr.Length;
        // Start of the last page, rounded down to a multiple of 20. For 45 elements, (44 / 20) *
        // 20 = 40, so the pages are 0-19, 20-39 and 40-44.
        int lastPageBegin = (total - 1) / pageCount; lastPageBegin *= pageCount;
        // This end is only used for the range text. A click can change the offset, so end is
        // recomputed below for the elements actually drawn.
        int end = arrayOffsets[arr] + pageCount - 1;
        if (end >= total) {
            end = total - 1;
        }
        GUILayout.Space(2);
        if (total > pageCount) {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("prev", GUILayout.MaxWidth(40))) {
                arrayOffsets[arr] -= pageCount;
                if (arrayOffsets[arr] < 0) {
                    arrayOffsets[arr] = 0;
                }
            }
            // The range is drawn as a button only for its look; its click result is ignored.
            GUILayout.Button(arrayOffsets[arr] + " - " + end + " of " + total);
            if (GUILayout.Button("next", GUILayout.MaxWidth(40))) {
                arrayOffsets[arr] += pageCount;
                if (arrayOffsets[arr] > lastPageBegin) {
                    arrayOffsets[arr] = lastPageBegin;
                }
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.BeginVertical(GUILayout.Width(309));
        int begin = arrayOffsets[arr];
        end = arrayOffsets[arr] + pageCount - 1;
        if (end >= total) {
            end = total - 1;
        }
        // Offsets only change by 20 and are clamped to 0 or lastPageBegin, so every page starts at
        // a multiple of 10. As a result, each row opened at i % 10 == 0 is closed at i % 10 == 9
        // or at the last element.
        for (int i = begin; i <= end; ++i) {
            if (i % 10 == 0) {
                GUILayout.BeginHorizontal(GUILayout.MinWidth(309));
            }
            GUILayout.Button(arr.GetValue(i).ToString(), GUILayout.MinWidth(30), GUILayout.MaxWidth(30));
            if (i % 10 == 9 || i == end) {
                GUILayout.EndHorizontal();
            }
        }
        GUILayout.EndVertical();
    }
    /// <summary>
    /// Same paging and layout as the Array overload above, for lists read by index.
    /// </summary>
    public static void Array(string name, System.Collections.IList arr)
    {
        if (arrayOffsets == null) {
            arrayOffsets = new Dictionary<object, int>();
        }
        Field(name, arr.Count + " element(s)");
        if (!arrayOffsets.ContainsKey(arr)) {
            arrayOffsets[arr] = 0;
        }
        if (arr.Count == 0) {
            return;
        }
        int pageCount = 20;
        int total = arr.Count;
        int lastPageBegin = (total - 1) / pageCount; lastPageBegin *= pageCount;
        int end = arrayOffsets[arr] + pageCount - 1;
        if (end >= total) {
            end = total - 1;
        }
        GUILayout.Space(2);
        if (total > pageCount) {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("prev", GUILayout.MaxWidth(40))) {
                arrayOffsets[arr] -= pageCount;
                if (arrayOffsets[arr] < 0) {
                    arrayOffsets[arr] = 0;
                }
            }
            GUILayout.Button(arrayOffsets[arr] + " - " + end + " of " + total);
            if (GUILayout.Button("next", GUILayout.MaxWidth(40))) {
                arrayOffsets[arr] += pageCount;
                if (arrayOffsets[arr] > lastPageBegin) {
                    arrayOffsets[arr] = lastPageBegin;
                }
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.BeginVertical(GUILayout.Width(309));
        int begin = arrayOffsets[arr];
        end = arrayOffsets[arr] + pageCount - 1;
        if (end >= total) {
            end = total - 1;
        }
        for (int i = begin; i <= end; ++i) {
            if (i % 10 == 0) {
                GUILayout.BeginHorizontal(GUILayout.MinWidth(309));
            }
            GUILayout.Button(arr[i].ToString(), GUILayout.MinWidth(30), GUILayout.MaxWidth(30));
            if (i % 10 == 9 || i == end) {
                GUILayout.EndHorizontal();
            }
        }
        GUILayout.EndVertical();
    }

    /// <summary>
    /// Selected slot index of each pool, keyed by the pool array; -1 means nothing is selected.
    /// </summary>
    static Dictionary<object, int> arrayWatch;
    /// <summary>
    /// Shows a pool as pages of 50 numbered slot buttons, dimming slots judged inactive and marking
    /// inconsistent ones red. It then shows the details of the selected slot, followed by the
    /// recycle list as pages of 10 with its live range highlighted. Clicking a slot selects it, and
    /// clicking it again clears the selection.
    /// </summary>
    public static void Pool(string name, Array pool, int poolCapacity, int poolCursor, int[] recycle, int recycleBegin, int recycleEnd)
    {
        if (arrayOffsets == null) {
            arrayOffsets = new Dictionary<object, int>();
        }
        if (!arrayOffsets.ContainsKey(pool)) {
            arrayOffsets[pool] = 0;
        }
        if (arrayWatch == null) {
            arrayWatch = new Dictionary<object, int>();
        }
        if (!arrayWatch.ContainsKey(pool)) {
            arrayWatch[pool] = -1;
        }
        int pageCount = 50;
        int total = pool.Length;
        int lastPageBegin = (total - 1) / pageCount; lastPageBegin *= pageCount;
        int end = arrayOffsets[pool] + pageCount - 1;
        if (end >= total) {
            end = total - 1;
        }

        GUILayout.Label("<b>" + name + "</b>");
        GUILayout.Label("<b>Pool</b>");
        BeginIndentBlock();
        Field("Pool Cursor", poolCursor);
        Field("Pool Capacity", poolCapacity);
        // An empty pool closes the indent block and stops here, before the color is marked, so no
        // color needs restoring.
        if (poolCapacity == 0) { EndIndentBlock(); return; }
        MarkColor();
        // Alpha at entry. Dimmed buttons use 30% of it, and each button restores it afterwards.
        float f = alpha;
        GUILayout.Space(2);
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("prev", GUILayout.MaxWidth(40))) {
            arrayOffsets[pool] -= pageCount;
            if (arrayOffsets[pool] < 0) {
                arrayOffsets[pool] = 0;
            }
        }
        GUILayout.Button(arrayOffsets[pool] + " - " + end + " of " + total);
        if (GUILayout.Button("next", GUILayout.MaxWidth(40))) {
            arrayOffsets[pool] += pageCount;
            if (arrayOffsets[pool] > lastPageBegin) {
                arrayOffsets[pool] = lastPageBegin;
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.BeginVertical(GUILayout.Width(309));
        int begin = arrayOffsets[pool];
        end = arrayOffsets[pool] + pageCount - 1;
        if (end >= total) {
            end = total - 1;
        }
        for (int i = begin; i <= end; ++i) {
            if (i % 10 == 0) {
                GUILayout.BeginHorizontal(GUILayout.MinWidth(309));
            }
            object obj = pool.GetValue(i);
            bool active = false;
            bool error = false;
            // A slot is active when the object's id equals its index and is positive (for
            // PowerNetwork, non-negative). It is an error when the id is nonzero but differs from
            // the index, e.g. slot 7 holding id 5. Cargo slots are active when item is positive,
            // and other types stay inactive.
            if (obj != null) {
                if (obj is Cargo) {
                    active = ((Cargo)obj).item > 0;
                }
                else if (obj is EntityData) {
                    EntityData certain = (EntityData)obj;
                    active = certain.id == i && certain.id > 0;
                    error = certain.id != i && certain.id != 0;
                }
                else if (obj is BeltComponent) {
                    BeltComponent certain = (BeltComponent)obj;
                    active = certain.id == i && certain.id > 0;
                    error = certain.id != i && certain.id != 0;
                }
                else if (obj is CargoPath) {
                    CargoPath certain = obj as CargoPath;
                    active = certain.id == i && certain.id > 0;
                    error = certain.id != i && certain.id != 0;
                }
                else if (obj is PowerNodeComponent) {
                    PowerNodeComponent certain = (PowerNodeComponent)obj;
                    active = certain.id == i && certain.id > 0;
                    error = certain.id != i && certain.id != 0;
                }
                else if (obj is PowerGeneratorComponent) {
                    PowerGeneratorComponent certain = (PowerGeneratorComponent)obj;
                    active = certain.id == i && certain.id > 0;
                    error = certain.id != i && certain.id != 0;
                }
                else if (obj is PowerConsumerComponent) {
                    PowerConsumerComponent certain = (PowerConsumerComponent)obj;
                    active = certain.id == i && certain.id > 0;
                    error = certain.id != i && certain.id != 0;
                }
                else if (obj is PowerAccumulatorComponent) {
                    PowerAccumulatorComponent certain = (PowerAccumulatorComponent)obj;
                    active = certain.id == i && certain.id > 0;
                    error = certain.id != i && certain.id != 0;
                }
                else if (obj is PowerNetwork) {
                    PowerNetwork certain = obj as PowerNetwork;
                    active = certain.id == i && certain.id >= 0;
                    error = certain.id != i && certain.id != 0;
                }
            }
            // Slots at or past the cursor are never shown as active, whatever they hold.
            if (i >= poolCursor) {
                active = false;
            }
            if (!active) {
                alpha = f * 0.3f;
            }
            Color originColor = GUI.color;
            // The selected slot turns yellow if active and translucent white otherwise; red for an
            // error overrides both.
            if (i == arrayWatch[pool]) {
                GUI.color = active ? Color.yellow : new Color(1, 1, 1, 0.6f);
            }
            if (error) {
                GUI.color = Color.red;
            }
            if (GUILayout.Button(i.ToString(), GUILayout.Width(30))) {
                arrayWatch[pool] = arrayWatch[pool] == i ? -1 : i;
            }
            GUI.color = originColor;
            alpha = f;
            if (i % 10 == 9 || i == end) {
                GUILayout.EndHorizontal();
            }
        }
        GUILayout.EndVertical();
        EndIndentBlock();

        // A selection outside the pool bounds is cleared.
        int watching = arrayWatch[pool];
        object watchingObject = null;
        if (watching >= 0 && watching < pool.Length) {
            watchingObject = pool.GetValue(watching);
        }
        else {
            arrayWatch[pool] = -1;
        }
        if (watchingObject != null) {
            BeginIndentBlock();
            Title("Selected [" + watching + "]");
            if (watchingObject is Cargo) {
                Cargo c = (Cargo)watchingObject;
                Field("Item", c.item);
                Field("Position", c.position);
                Field("Rotation", c.rotation);
            }
            else if (watchingObject is EntityData) {
                EntityData c = (EntityData)watchingObject;
                Field("ID", c.id);
                Field("Proto ID", c.protoId);
                Field("Position", c.pos);
                Field("Rotation", c.rot.eulerAngles);
                Title("Components");
                Field("Belt", c.beltId);
            }
            else if (watchingObject is BeltComponent) {
                ((BeltComponent)watchingObject).DebugGUI();
            }
            else if (watchingObject is CargoPath) {
                CargoPath c = watchingObject as CargoPath;
                c.DebugGUI();
            }
            else if (watchingObject is PowerNodeComponent) {
                PowerNodeComponent c = (PowerNodeComponent)watchingObject;
                Field("ID", c.id);
                Field("Entity Id", c.entityId);
                Field("Network Id", c.networkId);
                // The node's network is looked up in the local planet's power system by networkId.
                // The node with the same id is then searched in that network's node list, and its
                // connection and consumer lists are paged with Array.
                PowerNetwork network = GameMain.localPlanet.factory.powerSystem.netPool[c.networkId];
                if (network != null) {
                    PowerNetworkStructures.Node node =
                        network.nodes.Find(iter => iter.id == c.id);
                    if (node != null) {
                        Field("Gen Id", node.genId);
                        Field("Acc Id", node.accId);
                        Array("Conns", node.conns);
                        Array("Consumers", node.consumers);
                        Field("Flag", node.flag);
                    }
                }
            }
            else if (watchingObject is PowerConsumerComponent) {
                PowerConsumerComponent c = (PowerConsumerComponent)watchingObject;
                Field("ID", c.id);
                Field("Entity Id", c.entityId);
                Field("Network Id", c.networkId);
                Field("Required Energy", c.requiredEnergy);
                Field("Served Energy", c.servedEnergy);
            }
            else if (watchingObject is PowerGeneratorComponent) {
                PowerGeneratorComponent c = (PowerGeneratorComponent)watchingObject;
                Field("ID", c.id);
                Field("Entity Id", c.entityId);
                Field("Network Id", c.networkId);
                Field("Generates", c.genEnergyPerTick);
            }
            else if (watchingObject is PowerAccumulatorComponent) {
                PowerAccumulatorComponent c = (PowerAccumulatorComponent)watchingObject;
                Field("ID", c.id);
                Field("Entity Id", c.entityId);
                Field("Network Id", c.networkId);
                Field("Current Energy", c.curEnergy);
                Field("Max Energy", c.maxEnergy);
            }
            else if (watchingObject is PowerNetwork) {
                PowerNetwork c = watchingObject as PowerNetwork;
                Field("ID", c.id);
                Array("Nodes", c.nodes);
                Array("Gens", c.generators);
                Array("Accs", c.accumulators);
                Array("Cons", c.consumers);
                Field("保障功率", c.energyCapacity * 60);
                Field("需求功率", c.energyRequired * 60);
                Field("实际功率", c.energyServed * 60);
                // The accumulated value is shown under one of two labels depending on its sign,
                // always as a non-negative number: positive values directly, zero or negative
                // values negated.
                if (c.energyAccumulated > 0) {
                    Field("蓄电功率", c.energyAccumulated * 60);
                } else {
                    Field("放电功率", -c.energyAccumulated * 60);
                }
                Field("总蓄电", c.energyStored);
                Field("供电率", c.consumerRatio * 100);
                Field("用电率", c.generaterRatio * 100);
            }
            EndIndentBlock(true);
        }

        GUILayout.Label("<b>Recycle</b>");
        BeginIndentBlock();
        Field("Recycle Begin", recycleBegin);
        Field("Recycle End", recycleEnd);
        if (!arrayOffsets.ContainsKey(recycle)) {
            arrayOffsets[recycle] = 0;
        }
        int pg = 10;
        // Last page start for a page size of 10, computed as above. An empty list gives 0 and an
        // end of -1, so no buttons are drawn.
        int cl = recycle.Length; lastPageBegin = (cl - 1) / pg; lastPageBegin *= pg;
        end = arrayOffsets[recycle] + pg - 1;
        if (end >= cl) {
            end = cl - 1;
        }
        GUILayout.Space(2);
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("prev", GUILayout.MaxWidth(40))) {
            arrayOffsets[recycle] -= pg;
            if (arrayOffsets[recycle] < 0) {
                arrayOffsets[recycle] = 0;
            }
        }
        GUILayout.Button(arrayOffsets[recycle] + " - " + end + " of " + cl);
        if (GUILayout.Button("next", GUILayout.MaxWidth(40))) {
            arrayOffsets[recycle] += pg;
            if (arrayOffsets[recycle] > lastPageBegin) {
                arrayOffsets[recycle] = lastPageBegin;
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.BeginVertical(GUILayout.Width(309));
        begin = arrayOffsets[recycle];
        end = arrayOffsets[recycle] + pg - 1;
        if (end >= cl) {
            end = cl - 1;
        }
        for (int i = begin; i <= end; ++i) {
            if (i % 10 == 0) {
                GUILayout.BeginHorizontal(GUILayout.MinWidth(309));
            }
            // The live recycle entries run from recycleBegin up to recycleEnd, wrapping around the
            // array end when recycleEnd exceeds its length, and entries outside are dimmed. With
            // length 16, begin 12 and end 20, the live entries are 12-15 and 0-3, and 4-11 are
            // dimmed.
            if (recycleEnd <= cl) {
                if (i < recycleBegin || i >= recycleEnd) {
                    alpha = f * 0.3f;
                }
            }
            if (recycleEnd > cl) {
                if (i < recycleBegin && i >= recycleEnd - cl) {
                    alpha = f * 0.3f;
                }
            }
            GUILayout.Button(recycle[i].ToString(), GUILayout.Width(30));
            alpha = f;
            if (i % 10 == 9 || i == end) {
                GUILayout.EndHorizontal();
            }
        }
        GUILayout.EndVertical();
        EndIndentBlock();
        // Restore the color marked before the slot pages were drawn.
        RevertColor();
    }
}
