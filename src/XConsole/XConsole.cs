/*
 * Runs an in-game developer console drawn with Unity's immediate-mode GUI. Typing keypad digits
 * equal to password and then pressing O shows the window. Update turns an Enter typed into the
 * command field into a call to ExecuteCommand. OnGUI draws the window and passes the focused
 * control's name back to Update through gui_focus_name. Commands live in a static table from name
 * to delegate that Awake fills. ExecuteCommand matches input of the form -name params, calls the
 * delegate and appends its text, or any exception it throws, to consoleText. The handlers change
 * game state, list database IDs, compute a recursive production plan for a target item rate, or
 * build scenario events, conditions and actions from text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Text;

public class XConsole : MonoBehaviour
{
    /// <summary>
    /// Set in the Inspector. OnGUI assigns it to GUI.skin, and consoleText_height reads its
    /// "TextArea" style, so that style must exist in the skin.
    /// </summary>
    public GUISkin gskin;

    /// <summary>
    /// Compared with the number built from keypad digits when O is pressed; a match sets
    /// showConsole.
    /// </summary>
    public int password;

    public bool showConsole;

    /// <summary>
    /// Running value of the keypad digits typed since the last O press. Each digit shifts it one
    /// decimal place.
    /// </summary>
    private int num;
    /// <summary>
    /// Records in Update whether Return went down this frame, so that ConsoleWindow (an OnGUI
    /// callback) can move keyboard focus back to the command field.
    /// </summary>
    private bool return_key;
    private bool auto_fill;
    /// <summary>
    /// Set by HistoryCommand and cleared by ConsoleWindow, which reacts to it by moving the caret
    /// to the end of the text it just placed in the field.
    /// </summary>
    private bool history_fill;

    /// <summary>
    /// Position and size of the console window. GUI.Window returns it updated after each drag, and
    /// the close button resets it.
    /// </summary>
    private Rect consoleRect;

    /// <summary>
    /// Rich-text log shown in the scroll view. Nothing in the class ever clears it; it is only
    /// appended to, one line at a time, each ending in \r\n.
    /// </summary>
    private string consoleText = string.Empty;
    private string commandText = string.Empty;
    /// <summary>
    /// Name of the focused control, written in ConsoleWindow and read in the next Update. Enter and
    /// the wheel are handled only while it equals "cmdtext".
    /// </summary>
    private string gui_focus_name = string.Empty;
    /// <summary>
    /// Commands in order of first use with no duplicates; HistoryCommand steps through them.
    /// </summary>
    private List<string> history_cmds = new List<string>();
    /// <summary>
    /// Scroll offset of the log view, kept between frames and pushed down after each command.
    /// </summary>
    private Vector2 scv_pos;
    /// <summary>
    /// Handler signature: it receives the text after "-name " (or empty) and returns the text to
    /// log. A blank result is replaced by a success message, and a null result makes Trim throw,
    /// which the caller logs as an error.
    /// </summary>
    public delegate string DCommandFunc(string param);
    /// <summary>
    /// Static, so every XConsole shares one table, and each Awake replaces it through InitCommands.
    /// Any lookup before InitCommands has run meets a null dictionary.
    /// </summary>
    private static Dictionary<string, DCommandFunc> Commands;
    /// <summary>
    /// Reused buffer for power figures. StringBuilderUtility.WriteKMG1000 writes into it, and
    /// callers Trim the result before appending it to output.
    /// </summary>
    private StringBuilder sb_watt = new StringBuilder("         W", 16);
    
    /// <summary>
    /// Full height of the log text at the width of the scroll area (window width minus 10, the same
    /// as consoleArea). Update adds it to scv_pos so the view lands past the newest line.
    /// </summary>
    private float consoleText_height
    {
        get
        {
            return gskin.GetStyle("TextArea").CalcHeight(new GUIContent(consoleText), consoleRect.width-10);
        }
    }

    private void Awake()
    {
        // Places an 800x880 window 20 pixels in from the right edge of the screen and 10 from the
        // top.
        consoleRect = new Rect(Screen.width - 820, 10, 800, 880);
        // The table must exist before RegisterCommands writes into it, so this order matters.
        InitCommands();
        RegisterCommands();
    }

    private void Update()
    {
        // O ends a keypad entry: it opens the console only when the digits match password, then
        // resets the number whether or not they matched. Because this check runs before the digit
        // loop, a digit pressed in the same frame as O counts toward the next attempt.
        if (Input.GetKeyDown(KeyCode.O))
        {
            if (num == password) showConsole = true;
            num = 0;
        }
        // Relies on Keypad0 through Keypad9 being consecutive KeyCode values. For example,
        // pressing keypad 4, 2, 7 gives 0*10+4=4, then 42, then 427.
        for(int i = 0; i < 10; i++)
        {
            if (Input.GetKeyDown(KeyCode.Keypad0 + i))
            {
                num *= 10;
                num += i;
            }
        }
        if (showConsole)
        {
            // Typing into GUI.TextArea inserts a newline when Enter is pressed, so a newline in
            // commandText is how Update sees that Enter was hit.
            if (gui_focus_name == "cmdtext")
            {
                if (commandText.Contains("\n"))
                {
                    // Trim removes the edges, and the Replace calls remove any line breaks left
                    // inside, so "giveitem\n" becomes "giveitem" before it runs.
                    commandText = commandText.Trim();
                    commandText = commandText.Replace("\r\n", string.Empty);
                    commandText = commandText.Replace("\r", string.Empty);
                    commandText = commandText.Replace("\n", string.Empty);
                    // An empty submission runs nothing and only logs a bare ">>" prompt line.
                    if (commandText.Length > 0)
                        ExecuteCommand(commandText);
                    else
                        consoleText += ">>\r\n";
                    commandText = string.Empty;
                    //一次回车使滚动条翻一整行才进行绘图会出现闪现问题，所以多翻一点
                    scv_pos += new Vector2(0, consoleText_height);
                }
                else if (auto_fill)
                {
                    commandText = commandText.Trim();
                    commandText = commandText.Replace("\r\n", string.Empty);
                    commandText = commandText.Replace("\r", string.Empty);
                    commandText = commandText.Replace("\n", string.Empty);
                    if (commandText.Length > 0)
                        commandText = AutoFillCommand(commandText);
                }
                // Reads the "Mouse Wheel" axis from Unity's Input Manager. Scrolling up (positive)
                // picks an older history entry and scrolling down a newer one.
                float axis = Input.GetAxis("Mouse Wheel");
                if (axis != 0)
                    HistoryCommand(axis > 0 ? true : false);
            }
            // Sampled every frame while the console is shown, so ConsoleWindow sees Return only
            // during the frame it was pressed.
            return_key = Input.GetKeyDown(KeyCode.Return);
        }
    }

    private void OnGUI()
    {
        // The skin is assigned before the showConsole check, so it applies even while the console
        // is hidden.
        GUI.skin = gskin;

        if (showConsole)
        {
            OnConsoleGUI();
        }
    }

    private void OnConsoleGUI()
    {
        // 5540 is this window's fixed ID for GUI.Window. Assigning the returned rect back is what
        // keeps the window where it was dragged.
        consoleRect = GUI.Window(5540, consoleRect, ConsoleWindow, "Game Console");
    }

    private void ConsoleWindow(int id)
    {
        // Only the top 20-pixel strip drags the window; it stops 20 pixels short of the right
        // edge, leaving room for the close button.
        GUI.DragWindow(new Rect(0, 0, consoleRect.width - 20, 20));

        // The log fills the window under the 20-pixel title strip, leaving 35 pixels at the bottom
        // for the command field.
        Rect consoleArea = new Rect(5, 20, consoleRect.width - 10, consoleRect.height - 55);

        GUILayout.BeginArea(consoleArea);
        scv_pos = GUILayout.BeginScrollView(scv_pos, false, false);
        GUILayout.TextArea(consoleText, GUILayout.ExpandHeight(true));
        GUILayout.EndScrollView();
        GUILayout.EndArea();

        // SetNextControlName must be called right before the TextArea so that the name "cmdtext"
        // is attached to that field; focus checks and FocusControl both use it.
        GUI.SetNextControlName("cmdtext");
        commandText = GUI.TextArea(new Rect(10, consoleRect.height - 30, consoleRect.width - 20, 25), commandText);
        // Removes anything shaped like <...> from new input, so typed text cannot add rich-text
        // tags to the log when the command is echoed. For example, "<b>help" becomes "help".
        if (GUI.changed)
            commandText = Regex.Replace(commandText, "<.*?>", string.Empty);

        // After HistoryCommand (or auto-fill) swaps the field's text, this gets the TextEditor
        // state for the focused control and moves the caret to the end of the new text.
        if (auto_fill || history_fill)
        {
            auto_fill = false;
            history_fill = false;
            TextEditor tEditor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
            if (tEditor != null) tEditor.MoveTextEnd();
        }
        // Closing hides the console and resets the rect to 600x600 at 20 pixels from the
        // top-right, not to the size Awake set, so the next open uses this smaller window.
        if (GUI.Button(new Rect(consoleRect.width - 20, 1, 19, 19), "×"))
        {
            consoleRect = new Rect(Screen.width - 620, 20, 600, 600);
            showConsole = false;
        }
        
        // Read at the end of the window callback so that the value Update uses reflects this
        // frame's clicks and focus changes.
        gui_focus_name = GUI.GetNameOfFocusedControl();
        // Returning focus after Enter lets the user keep typing commands without clicking the
        // field again.
        if (return_key)
               GUI.FocusControl("cmdtext");
    }

    public static void InitCommands()
    {
        // Replaces any earlier table, dropping commands registered before this call.
        Commands = new Dictionary<string, DCommandFunc>();
    }

    public static void RegisterCommand(string cmd, DCommandFunc func)
    {
        // Indexer assignment, so registering an existing name replaces its handler and does not
        // throw.
        Commands[cmd] = func;
    }

    public static void UnregisterCommand(string cmd)
    {
        // Removing a name that is not registered does nothing.
        Commands.Remove(cmd);
    }

    /// <summary>
    /// Logs the input, runs the first matching handler and logs its result. Any exception from the
    /// handler is caught and logged in red, so a failing command never escapes into Update.
    /// </summary>
    private void ExecuteCommand(string cmd)
    {
        cmd = cmd.Trim();
        // History keeps each distinct command text once, at the place it was first used.
        if (!history_cmds.Contains(cmd)) history_cmds.Add(cmd);
        // Keys are tested in the dictionary's enumeration order, and the first key whose "-key "
        // prefix or exact "-key" matches wins. The trailing space stops "-item" from matching a
        // longer name.
        foreach (var key in Commands.Keys)
        {
            string s1 = "-" + key + " ";
            string s2 = "-" + key;
            int len1 = s1.Length;
            int indexOf = cmd.IndexOf(s1);
            if (indexOf == 0)
            {
                // Example: "-giveitem 1001,5" matches s1 "-giveitem " at index 0, so param is
                // "1001,5".
                string param = cmd.Substring(len1, cmd.Length - len1).Trim();
                consoleText += ">> -<color=\"yellow\">" + key + "</color> " + param + "\r\n";
                try
                {
                    string result = Commands[key](param);
                    // Blank output is replaced with a fixed success message so every run logs a
                    // result line.
                    if (result.Trim().Length < 1) result = "Command succeed and has no return.";
                    consoleText += ">> " + result + "\r\n";
                }
                catch (Exception ex)
                {
                    // The full exception text, including the recursion guard thrown by
                    // quantization_once, is logged in red.
                    string result = "An error has occured \r\n<color=\"#ff4040\">" + ex.ToString() + "</color>";
                    consoleText += ">> " + result + "\r\n";
                }
                return;
            }
            // Handles the name typed with no parameters (for example "-help"); the handler gets an
            // empty string.
            if (cmd == s2)
            {
                consoleText += ">> -<color=\"yellow\">" + key + "</color>\r\n";
                try
                {
                    string result = Commands[key](string.Empty);
                    if (result.Trim().Length < 1) result = "Command succeed and has no return.";
                    consoleText += ">> " + result + "\r\n";
                }
                catch (Exception ex)
                {
                    string result = "An error has occured \r\n<color=\"#ff4040\">" + ex.ToString() + "</color>";
                    consoleText += ">> " + result + "\r\n";
                }
                return;
            }
        }
        // Reached only when no key matched. The text is echoed and then marked as a bad command.
        consoleText += ">> " + commandText + "\r\n";
        consoleText += ">> <color=\"grey\">Bad command.</color>\r\n";
    }

    /// <summary>
    /// Returns every command of the form "-name" that starts with head, joined by two spaces, or
    /// head itself if head is shorter than 2 characters or nothing matches. For example, "-u" with
    /// unlocktech and unlockrecipe registered gives "-unlocktech  -unlockrecipe" in dictionary
    /// order.
    /// </summary>
    private string AutoFillCommand(string head)
    {
        if (head.Length < 2) return head;
        string result = string.Empty;
        foreach (var key in Commands.Keys)
        {
            string s = "-" + key;
            if (s.StartsWith(head))
            {
                result += s + "  ";
            }
        }
        if (string.IsNullOrEmpty(result)) return head;
        // Cuts the trailing two-space separator left after the last match.
        return result.Remove(result.LastIndexOf("  "));
    }

    /// <summary>
    /// Finds the current field text in history and steps one entry older or newer. If the text is
    /// not in history, index is Count, so "older" gives the last entry and "newer" does nothing.
    /// </summary>
    private void HistoryCommand(bool old)
    {
        int index = history_cmds.Count;
        for (int i = 0; i < history_cmds.Count; i++)
        {
            if(history_cmds[i] == commandText)
            {
                index = i;
                break;
            }
        }

        // At either end the text stays as it is. Example: with history [a,b,c] and "b" in the
        // field, older gives "a" and newer gives "c".
        if(index - 1 >= 0 && old == true)
        {
            commandText = history_cmds[index - 1];
        }
        if (index + 1 < history_cmds.Count && old == false)
        {
            commandText = history_cmds[index + 1];
        }
        // Set even when the text did not change, so the caret is still moved to the end.
        history_fill = true;
    }

    /// <summary>
    /// The names here are the words typed after "-". They must be unique, because a repeated name
    /// would replace the earlier handler.
    /// </summary>
    private void RegisterCommands()
    {
        RegisterCommand("help", HelpCommand);
        RegisterCommand("giveitem", GiveItem);
        RegisterCommand("unlocktech", UnlockTech);
        RegisterCommand("unlockrecipe", UnlockRecipe);
        RegisterCommand("exp", OpCounter);
        RegisterCommand("getsand", GetSand);
        RegisterCommand("quz", Quantization);
        RegisterCommand("itemIds", ItemIds);
        RegisterCommand("recipeIds", RecipeIds);
        RegisterCommand("evt", Evt);
        RegisterCommand("cdt", Cdt);
        RegisterCommand("act", Act);
    }

    #region Commands

    /// <summary>
    /// Lists every registered name as an indented "-name" line, in dictionary order, under a
    /// translated heading.
    /// </summary>
    private string HelpCommand(string param)
    {
        string result = "有效的命令有：".Translate() + "\r\n";
        foreach (var key in Commands.Keys)
        {
            string s = "     -" + key + "\r\n";
            result += s;
        }
        return result;
    }

    private string GiveItem(string param)
    {
        if (GameMain.mainPlayer == null) return "not in game!";
        // Expects "id,count". Split with a limit of 2 stops at the first comma, so "1001,5,9"
        // gives count text "5,9", which fails to parse and leaves count at 0.
        string[] p = param.Split(new char[] { ',' }, 2);
        if (p.Length != 2) return "invalid param";
        int id = 0;
        int num = 0;
        int.TryParse(p[0], out id);
        int.TryParse(p[1], out num);
        // TryParse leaves 0 on failure, so bad text and non-positive values both end up here as
        // "zero param".
        if (id > 0 && num > 0)
        {
            GameMain.mainPlayer.package.AddItemStacked(id, num);
            return "ok";
        }
        else
        {
            return "zero param";
        }
    }
    
    private string UnlockTech(string param)
    {
        if (GameMain.mainPlayer == null) return "not in game!";
        int id = 0;
        // A non-numeric param parses to 0 and is rejected as invalid.
        int.TryParse(param, out id);
        if (id > 0)
        {
            GameMain.history.UnlockTech(id);
            return "ok";
        }
        else
        {
            return "invalid param";
        }
    }

    private string UnlockRecipe(string param)
    {
        if (GameMain.mainPlayer == null) return "not in game!";
        int id = 0;
        // Uses the same parsing rule as UnlockTech: only a positive integer is passed on.
        int.TryParse(param, out id);
        if (id > 0)
        {
            GameMain.history.UnlockRecipe(id);
            return "ok";
        }
        else
        {
            return "invalid param";
        }
    }

    private string OpCounter(string param)
    {
        // "#,##0" groups thousands, so 1234567 is shown as 1,234,567.
        return "游戏经验值：".Translate() + GlobalObject.opCounter.ToString("#,##0");
    }

    private string GetSand(string param)
    {
        if (GameMain.mainPlayer == null) return "not in game!";
        int n = 0;
        int.TryParse(param, out n);
        if (n > 0)
        {
            // Adds to the current sand count; only a positive integer is accepted.
            GameMain.mainPlayer.SetSandCount(GameMain.mainPlayer.sandCount + n);
            return "ok";
        }
        else
        {
            return "invalid param";
        }
    }

    private string ItemIds(string param)
    {
        // Returns one "ID  name" line for each item in LDB.items, starting on a new line so the
        // list lines up under the ">>" prefix.
        ItemProto[] itemProtoArray = LDB.items.dataArray;
        string text3 = "\r\n";
        for (int k = 0; k < itemProtoArray.Length; k++)
        {
            text3 += itemProtoArray[k].ID + "  " + itemProtoArray[k].name + "\r\n";
        }
        return text3;
    }

    private string RecipeIds(string param)
    {
        // Works like ItemIds, but over the recipe table.
        RecipeProto[] itemProtoArray = LDB.recipes.dataArray;
        string text3 = "\r\n";
        for (int k = 0; k < itemProtoArray.Length; k++)
        {
            text3 += itemProtoArray[k].ID + "  " + itemProtoArray[k].name + "\r\n";
        }
        return text3;
    }

    /// <summary>
    /// Builds a production plan for one item at a target rate per minute and returns it as text.
    /// The input format is "itemId,rate prefIds flags", where prefIds is a '|'-separated list of
    /// preferred recipe IDs. The second and third parts are optional.
    /// </summary>
    private string Quantization(string param)
    {
        // Cuts param at the first two spaces. For "5,60 7|9 -i -mk3": text1="5,60", text2="7|9",
        // text3="-i -mk3". With no space at all, text1 is the whole param and the other two stay
        // empty.
        int index = param.IndexOf(" ");
        string text1 = "";
        string text2 = "";
        if (index < 0)
        {
            index = param.Length;
        }
        else
        {
            text2 = param.Substring(index + 1);
        }
        text1 = param.Substring(0, index);
        index = text2.IndexOf(" ");
        string text3 = "";
        if (index < 0)
        {
            index = text2.Length;
        }
        else
        {
            text3 = text2.Substring(index + 1);
        }
        text2 = text2.Substring(0, index);
        // Empty pieces are dropped, so "7||9" yields two preferences. Entries that do not parse,
        // or that parse to 0, are skipped below.
        string[] p1 = text1.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        string[] p2 = text2.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
        if (p1.Length == 2)
        {
            int item_id = 0;
            float num = 0;
            int.TryParse(p1[0], out item_id);
            float.TryParse(p1[1], out num);
            ItemProto center = LDB.items.Select(item_id);
            if (center != null && num > 0)
            {
                //按默认选项出图，机器默认使用MK2
                List<int> prefer = new List<int>();
                for (int i = 0; i < p2.Length; i++)
                {
                    int rid = 0;
                    if (int.TryParse(p2[i], out rid) && rid != 0)
                        prefer.Add(rid);
                }
                // The tier defaults to 2. The checks run in order, so if several -mk flags are
                // given the highest one wins ("-mk1 -mk3" gives 3).
                int asmlevel = 2;
                if(text3.IndexOf("-mk1") >= 0) asmlevel = 1;
                if(text3.IndexOf("-mk2") >= 0) asmlevel = 2;
                if(text3.IndexOf("-mk3") >= 0) asmlevel = 3;
                // Maps each recipe-type number to the building used to count machines for it.
                // Another matching item later in the array overwrites an earlier one.
                ItemProto[] machines = new ItemProto[32];
                ItemProto[] items = LDB.items.dataArray;
                for (int i = 0; i < items.Length; i++)
                {
                    //设施统计
                    if (items[i].prefabDesc.assemblerRecipeType > 0)
                    {
                        ERecipeType type = items[i].prefabDesc.assemblerRecipeType;
                        if (type == ERecipeType.Assemble)
                        {
                            // For the Assemble type, the tier picks a machine by speed: below
                            // 10000 for tier 1, exactly 10000 for tier 2, above 10000 for tier 3.
                            if (asmlevel == 1 && items[i].prefabDesc.assemblerSpeed < 10000)
                                machines[(int)type] = items[i];
                            else if (asmlevel == 2 && items[i].prefabDesc.assemblerSpeed == 10000)
                                machines[(int)type] = items[i];
                            else if (asmlevel == 3 && items[i].prefabDesc.assemblerSpeed > 10000)
                                machines[(int)type] = items[i];
                        }
                        else
                        {
                            machines[(int)type] = items[i];
                        }
                    }
                    if (items[i].prefabDesc.isLab)
                    {
                        // Slots 15, 8 and 7 are filled from building flags rather than from
                        // assemblerRecipeType, and this can overwrite what the block above stored.
                        machines[15] = items[i];
                    }
                    if (items[i].prefabDesc.isFractionate)
                    {
                        machines[8] = items[i];
                    }
                    if (items[i].prefabDesc.gammaRayReceiver)
                    {
                        machines[7] = items[i];
                    }
                }
                //-i 结果以整数取值
                bool fturnInt = text3.IndexOf("-i") >= 0;
                bool fallowO2IsolatedNuclei = text3.IndexOf("-yjjt") >= 0;
                bool fallow_px_ls = text3.IndexOf("-ls") >= 0;
                bool fallow_px_h = text3.IndexOf("-h") >= 0;
                bool fallow_px_i = text3.IndexOf("-d") >= 0;
                bool fallow_px_krb = text3.IndexOf("-krb") >= 0;
                bool fallow_px_xgl = text3.IndexOf("-xgl") >= 0;
                bool fturn_ofs = text3.IndexOf("-ofs") >= 0;
                string s = "\r\n" + "量化".Translate() + "【<color=yellow>" + center.name + "</color>】" + num.ToString("0.###") + "/min\r\n";
                s += "合成树：".Translate() + "\r\n";
                // These collections are shared by every level of the recursion. total_amount holds
                // demand per item, total_recipe holds machine and belt counts and gathered
                // amounts, and total_excess holds by-product surplus waiting to be used.
                SortedDictionary<int, double> total_amount = new SortedDictionary<int, double>();
                SortedDictionary<int, double> total_recipe = new SortedDictionary<int, double>();
                Dictionary<int, double> total_excess = new Dictionary<int, double>();
                long total_power = 0;
                string s2 = quantization_once(s, total_amount, total_recipe, total_excess, ref total_power,
                    machines, center, num, prefer, 0, asmlevel,
                    fturnInt, fallowO2IsolatedNuclei, fallow_px_ls, fallow_px_h, fallow_px_i, fallow_px_krb, fallow_px_xgl, fturn_ofs);
                // total_power is the sum of every node's power, written into sb_watt and trimmed
                // for the final line.
                StringBuilderUtility.WriteKMG1000(sb_watt, 8, total_power, true);
                s2 += "总能耗：".Translate() + sb_watt.ToString().Trim() + "\r\n";
                Debug.Log(s2);
                return s2;
            }
        }
        // Reached when the first part is not exactly "id,rate", the item is unknown, or the rate
        // is not positive.
        return "无效输入".Translate();
    }

    /// <summary>
    /// Adds to str the plan for `amount` per minute of `item` and returns the grown string. It
    /// records totals in the shared collections, recurses depth-first into each recipe input at
    /// level+1, and prints the summary only when the top-level call takes the recipe path.
    /// Exceptions thrown here go up to ExecuteCommand, which logs them.
    /// </summary>
    private string quantization_once(string str, SortedDictionary<int, double> total_amount, SortedDictionary<int, double> total_recipe, Dictionary<int, double> total_excess, ref long total_power,
        ItemProto[] machines, ItemProto item, double amount, List<int> prefer, int level, int asmType,
            bool useInt, bool mine1117, bool mine1116, bool mine1120, bool mine1121, bool mine1011, bool xgl, bool ofs)
    {
        // Stops the recursion beyond 32 levels, for example when a recipe's input leads back to
        // its own output.
        if (level > 32)
        {
            throw new Exception("配方循环".Translate());
        }
        RecipeProto recipe = null;
        // Takes the first ID in prefer, in list order, that is one of this item's recipes. If none
        // is, recipe stays null and maincraft is tried later.
        for(int i = 0; i < prefer.Count; i++)
        {
            recipe = item.recipes.Find((RecipeProto iter) => { return iter.ID == prefer[i]; });
            if (recipe != null) break;
        }
        // Per-tick energy of items 2011 to 2013, times 60, is the unit cost of each belt tier (1
        // to 3) used below.
        long beltPower1 = LDB.items.Select(2011).prefabDesc.workEnergyPerTick * 60L;
        long beltPower2 = LDB.items.Select(2012).prefabDesc.workEnergyPerTick * 60L;
        long beltPower3 = LDB.items.Select(2013).prefabDesc.workEnergyPerTick * 60L;
        // Unless -ofs is given, by-product surplus recorded earlier is used first. Example:
        // surplus 30 and demand 50 uses 30 and leaves 20 to produce; demand 20 uses 20 and leaves
        // 10 in total_excess.
        if (!ofs)
        {
            //抵消过剩资源
            double excess = 0;
            if (total_excess.ContainsKey(item.ID) && total_excess[item.ID] > 0)
            {
                excess = Math.Min(total_excess[item.ID], amount);
                total_excess[item.ID] -= excess;
                if (total_excess[item.ID] <= 1e-9) total_excess.Remove(item.ID);
            }
            amount -= excess;
            if (excess > 0)
            {
                if (amount > 0)
                    str += "<color=red>" + "抵消".Translate() + " " + excess + "/min 【" + item.name + "】</color> " + "仍需生产：".Translate() + amount.ToString("0.###") + "/min\r\n";
                else
                    str += "<color=red>" + "抵消".Translate() + " " + excess + "/min 【" + item.name + "】</color> " + "抵消完".Translate() + "\r\n";
            }
            //已抹平，撤
            if (amount <= 0) return str;
        }
        //记录统计
        if (!total_amount.ContainsKey(item.ID)) total_amount[item.ID] = 0;
        // Demand is recorded after the surplus has been subtracted, so total_amount counts only
        // what is actually produced or gathered.
        total_amount[item.ID] += amount;
        //寻找配方
        if (recipe == null) recipe = item.maincraft;
        // Item 1003 skips maincraft unless its maincraft ID was listed in the preferences, so by
        // default it is treated as gathered.
        if (item.ID == 1003)
        {
            recipe = null;
            if (prefer.Contains(item.maincraft.ID)) recipe = item.maincraft;
        }
        // Each of these flags makes its item gathered even when it has a recipe.
        if (item.ID == 1117 && mine1117) recipe = null;
        if (item.ID == 1116 && mine1116) recipe = null;
        if (item.ID == 1120 && mine1120) recipe = null;
        if (item.ID == 1121 && mine1121) recipe = null;
        if (item.ID == 1011 && mine1011) recipe = null;
        // Gathered items are counted under the negative of the item ID. That keeps them apart from
        // recipe IDs (positive) in the same dictionary and from belt keys -20001 to -20003.
        if (recipe == null)//没有配方视为采集
        {
            //记录统计
            if (!total_recipe.ContainsKey(-item.ID)) total_recipe[-item.ID] = 0;
            total_recipe[-item.ID] += amount;
            //采矿|采油
            if (item.Type == EItemType.Resource || item.ID == 1116 || item.ID == 1117)
            {
                ItemProto oreMk = null;
                double oreMkCount = 0;

                // Machine count is demand divided by output per machine per minute,
                // 60/(minerPeriod/600000). Example: minerPeriod 600000 gives 60 per minute, so a
                // demand of 120 needs 2.
                if (item.ID == 1000 || item.ID == 1116)
                {
                    oreMk = LDB.items.Select(2306);
                    oreMkCount = amount / (60.0 / (oreMk.prefabDesc.minerPeriod / 600000.0));
                    if (useInt) oreMkCount = Math.Ceiling(oreMkCount);
                    long powerMk = (long)(oreMkCount * oreMk.prefabDesc.workEnergyPerTick * 60 + 0.5);
                    total_power += powerMk;
                    StringBuilderUtility.WriteKMG1000(sb_watt, 8, powerMk, true);
                    str += "采集".Translate() + "【<color=yellow>" + item.name + "</color>】<color=yellow>" + oreMk.name + "</color>x" + (oreMkCount).ToString("0.###");
                    str += "    " + "能耗".Translate() + " " + sb_watt.ToString().Trim() + "\r\n";
                }
                else if (item.ID == 1007)
                {
                    oreMk = LDB.items.Select(2307);
                    // The count is per-second demand divided by 2, and power is charged for a
                    // sixth of that count. Example: 240/min gives 2 machines and the power of 1/3
                    // of a machine.
                    oreMkCount = (amount / 60.0) / 2;
                    if (useInt) oreMkCount = Math.Ceiling(oreMkCount);
                    long powerMk = (long)(oreMkCount / 6 * oreMk.prefabDesc.workEnergyPerTick * 60 + 0.5);
                    total_power += powerMk;
                    StringBuilderUtility.WriteKMG1000(sb_watt, 8, powerMk, true);
                    str += "采集".Translate() + "【<color=yellow>" + item.name + "</color>】" + (amount / 60.0).ToString("0.###") + "/s " + "约".Translate() + " <color=yellow>" + oreMk.name + "</color>x" + oreMkCount.ToString("0.###");
                    str += "    " + "能耗".Translate() + " " + sb_watt.ToString().Trim() + "\r\n";
                }
                else//所有矿
                {
                    //计算采矿机
                    oreMk = LDB.items.Select(2301);
                    oreMkCount = amount / (60.0 / (oreMk.prefabDesc.minerPeriod / 600000.0));
                    // The second count is a sixth of the first, and power is charged on that
                    // second count. With -i both are rounded up separately, so 7 gives 7 and
                    // ceil(7/6)=2.
                    double oreVeMkCount = oreMkCount / 6;
                    if (useInt)
                    {
                        oreVeMkCount = Math.Ceiling(oreVeMkCount);
                        oreMkCount = Math.Ceiling(oreMkCount);
                    }
                    long powerMk = (long)(oreVeMkCount * oreMk.prefabDesc.workEnergyPerTick * 60 + 0.5);
                    total_power += powerMk;
                    StringBuilderUtility.WriteKMG1000(sb_watt, 8, powerMk, true);
                    str += "采集".Translate() + "【<color=yellow>" + item.name + "</color>】" + "采矿环".Translate() + "x" + oreMkCount.ToString("0.###") + "  <color=yellow>" + oreMk.name + "</color>x" + oreVeMkCount.ToString("0.###");
                    str += "    " + "能耗".Translate() + " " + sb_watt.ToString().Trim() + "\r\n";
                }
            }
            else if (item.ID == 1208)
            {
                ItemProto HTMk = null;
                HTMk = LDB.items.Select(2208);
                // Buildings needed = per-second demand × powerProductHeat /
                // (genEnergyPerTick×60×25), rounded to 2 decimals before any -i ceiling.
                double HTMkCount = amount / 60.0 * (HTMk.prefabDesc.powerProductHeat / (HTMk.prefabDesc.genEnergyPerTick * 60 * 25.0));
                HTMkCount = Math.Round(HTMkCount * 100) / 100;
                if (useInt) HTMkCount = Math.Ceiling(HTMkCount);
                long powerMk = (long)(HTMkCount * HTMk.prefabDesc.genEnergyPerTick * 60 * 25.0 + 0.5);
                total_power += powerMk;
                StringBuilderUtility.WriteKMG1000(sb_watt, 8, powerMk, true);
                str += "生成".Translate() + "【<color=yellow>" + item.name + "</color>】<color=yellow>" + HTMk.name + "</color>x" + HTMkCount.ToString("0.###");
                if (!xgl)
                {
                    // Unless -xgl is given, the building's catalyst is added as a new demand of
                    // 0.25 per building per minute and planned recursively.
                    ItemProto cat = LDB.items.Select(HTMk.prefabDesc.powerCatalystId);
                    if (cat != null)
                    {
                        str += " " + "需要：".Translate() + "【<color=yellow>" + cat.name + "</color>】" + (HTMkCount * 0.25).ToString("0.###") + "/min";
                        str += "    " + "能耗（戴森球）".Translate() + " " + sb_watt.ToString().Trim() + "\r\n";
                        str = quantization_once(str, total_amount, total_recipe, total_excess, ref total_power,
                            machines, cat, HTMkCount * 0.25, prefer, level + 1, asmType,
                            useInt, mine1117, mine1116, mine1120, mine1121, mine1011, xgl, ofs);
                    }
                }
            }
            else if (item.ID == 1120 || item.ID == 1121 || item.ID == 1011)
            {
                // Items 1120, 1121 and 1011 are only reported as a rate here; no machines or power
                // are added for them.
                str += "轨道收集：".Translate();
                str += "【<color=yellow>" + item.name + "</color>】" +
                       amount.ToString("0.###") + "/min\r\n";
            }
            else
            {
                // Any other item without a recipe is listed as raw demand with no machine or power
                // cost.
                str += "需求：".Translate();
                str += "【<color=yellow>" + item.name + "</color>】" +
                       amount.ToString("0.###") + "/min\r\n";
            }
            //返回
            return str;
        }
        else
        {
            // Machines = (amount/60) ÷ (60/TimeSpend) ÷ output per craft, later divided by machine
            // speed. Example: 60/min, TimeSpend 60 and 1 output per craft give 1/1/1 = 1 machine
            // at speed 1.
            double recipeCount = (((double)amount) / 60);
            double recipeCountPerMinPerMachine = (((double)60 / recipe.TimeSpend));
            double num = 0;
            for (int index = 0; index < recipe.Results.Length; index++)
            {
                if (recipe.Results[index] == item.ID)
                {
                    // If the item is not among the recipe's results, num stays 0 and the "machine
                    // count 0" exception below is thrown.
                    num = recipeCount / recipeCountPerMinPerMachine / recipe.ResultCounts[index];
                }
            }

            // recipe work with machine type
            ItemProto machine = machines[(int)recipe.Type];
            // reclac machine numberts if use higher level machine...
            double asmSpeed = (machine?.prefabDesc.assemblerSpeed / 10000.0) ?? 0;
            // assemblerSpeed is stored ×10000 (10000 means 1.0). Buildings whose value is 0 fall
            // back to labAssembleSpeed. A missing machine gives 0, which leads to the "invalid
            // machine" exception.
            if (asmSpeed == 0) asmSpeed = machine?.prefabDesc.labAssembleSpeed ?? 0;
            // The Fractionate type always uses a fixed speed of 30, whatever the building reports.
            if (recipe.Type == ERecipeType.Fractionate)
                asmSpeed = 30;
            if (asmSpeed > 0)
            {
                num /= asmSpeed;
                // With -i the count is rounded up. The flows below are then computed from the
                // rounded count, so they can exceed the demand.
                if (useInt) num = Math.Ceiling(num);
                //record rcipe list
                if (num > 0 && machine != null)
                {
                    // Machine counts are summed per recipe ID, so a recipe used in several
                    // branches is reported once in the summary with the combined count.
                    if (!total_recipe.ContainsKey(recipe.ID)) total_recipe[recipe.ID] = 0;
                    total_recipe[recipe.ID] += num;
                    //make recipe(s)
                    str += "公式".Translate() + "【<color=yellow>" + recipe.name + "</color>】<color=yellow>" + machine.name + "</color>x"
                        + num.ToString("0.###") + "  " + "需求：".Translate();

                    // Crafts per minute across all num machines. Example: TimeSpend 60, speed 1
                    // and 2 machines give 3600/60×1×2 = 120; each input then needs
                    // ItemCounts[i]×120 per minute.
                    double recipeCountPerMin = 3600.0 / recipe.TimeSpend * asmSpeed * num;
                    //leaf item
                    long copower = (long)(num * machine.prefabDesc.workEnergyPerTick * 60 + 0.5);
                    long beltpower = 0;
                    for (int i = 0; i < recipe.Items.Length; i++)
                    {
                        ItemProto mt = LDB.items.Select(recipe.Items[i]);
                        double amt = (recipe.ItemCounts[i]) * recipeCountPerMin;
                        //record transport belt
                        if (recipe.Type != ERecipeType.Fractionate && recipe.Type != ERecipeType.Exchange && recipe.Type != ERecipeType.PhotonStore)
                        {
                            //总速度数除以物品/min数
                            double belts = amt / num;
                            // A belt tier is picked per input from the flow per machine and the
                            // 1-based slot index: below 90/ind uses tier 1, below 180/ind tier 2,
                            // else tier 3. Example: slot 2 at 60/min per machine fails 60<45,
                            // passes 60<90, so tier 2. One belt per machine is counted.
                            double ind = i + 1;
                            if (belts < 90.0 / ind)
                            {
                                beltpower += (long)(beltPower1 * num + 0.5);
                                if (!total_recipe.ContainsKey(-20001)) total_recipe[-20001] = 0;
                                total_recipe[-20001] += num;
                            }
                            else if (belts < 180.0 / ind)
                            {
                                beltpower += (long)(beltPower2 * num + 0.5);
                                if (!total_recipe.ContainsKey(-20002)) total_recipe[-20002] = 0;
                                total_recipe[-20002] += num;
                            }
                            else
                            {
                                beltpower += (long)(beltPower3 * num + 0.5);
                                if (!total_recipe.ContainsKey(-20003)) total_recipe[-20003] = 0;
                                total_recipe[-20003] += num;
                            }
                        }
                        str += "【<color=yellow>" + mt.name + "</color>】" +
                          amt.ToString("0.###") + "/min";
                        if (i < recipe.Items.Length - 1) str += " +";
                    }
                    //record extra resources
                    for (int i = 0; i < recipe.Results.Length; i++)
                    {
                        // Outputs get the same belt rule as inputs. Every result other than the
                        // requested item is added to total_excess, so inputs processed later, at
                        // this level or deeper, can use it up.
                        double amt = (recipe.ResultCounts[i]) * recipeCountPerMin;
                        if (recipe.Type != ERecipeType.Fractionate && recipe.Type != ERecipeType.Exchange && recipe.Type != ERecipeType.PhotonStore)
                        {
                            double belts = amt / num;
                            double ind = i + 1;
                            if (belts < 90.0 / ind)
                            {
                                beltpower += (long)(beltPower1 * num + 0.5);
                                if (!total_recipe.ContainsKey(-20001)) total_recipe[-20001] = 0;
                                total_recipe[-20001] += num;
                            }
                            else if (belts < 180.0 / ind)
                            {
                                beltpower += (long)(beltPower2 * num + 0.5);
                                if (!total_recipe.ContainsKey(-20002)) total_recipe[-20002] = 0;
                                total_recipe[-20002] += num;
                            }
                            else
                            {
                                beltpower += (long)(beltPower3 * num + 0.5);
                                if (!total_recipe.ContainsKey(-20003)) total_recipe[-20003] = 0;
                                total_recipe[-20003] += num;
                            }
                        }
                        // The requested item's own output is never recorded as surplus, even when
                        // -i rounding over-produces it.
                        if (recipe.Results[i] == item.ID) continue;
                        if (!total_excess.ContainsKey(recipe.Results[i])) total_excess[recipe.Results[i]] = 0;
                        total_excess[recipe.Results[i]] += amt;
                    }
                    // The power line shows machine power and, when any belts were counted, belt
                    // power after a "+".
                    total_power += copower;
                    total_power += beltpower;
                    if(beltpower == 0)
                    {
                        StringBuilderUtility.WriteKMG1000(sb_watt, 8, copower, true);
                        str += "    " + "能耗".Translate() + " " + sb_watt.ToString().Trim() + "\r\n";
                    }
                    else { 
                        StringBuilderUtility.WriteKMG1000(sb_watt, 8, copower, true);
                        str += "    " + "能耗".Translate() + " " + sb_watt.ToString().Trim() + " + ";
                        StringBuilderUtility.WriteKMG1000(sb_watt, 8, beltpower, true);
                        str += sb_watt.ToString().Trim() + "\r\n";
                    }
                    // Inputs are planned in recipe order, each with the full amount that num
                    // machines consume.
                    for (int i = 0; i < recipe.Items.Length; i++)
                    {
                        ItemProto mt = LDB.items.Select(recipe.Items[i]);
                        double amt = (recipe.ItemCounts[i]) * recipeCountPerMin;
                        str = quantization_once(str, total_amount, total_recipe, total_excess, ref total_power,
                            machines, mt, amt, prefer, level + 1, asmType,
                            useInt, mine1117, mine1116, mine1120, mine1121, mine1011, xgl, ofs);
                    }
                    //统计，输出
                    if (level == 0)
                    {
                        // Runs only after the whole top-level tree is done. SortedDictionary gives
                        // ascending keys, so negative keys (gathered items and belts) come before
                        // recipe IDs in each pass.
                        if (total_recipe.Count > 0)
                        {
                            str += "\r\n" + "设施统计：".Translate() + "\r\n";
                            foreach (KeyValuePair<int, double> entry in total_recipe)
                            {
                                // Recipe entries are shown with the machine currently mapped to
                                // their recipe type.
                                if (entry.Key > 0)
                                {
                                    RecipeProto rpe = LDB.recipes.Select(entry.Key);
                                    ItemProto mip = machines[(int)rpe.Type];
                                    str += "【<color=yellow>" + rpe.name + "</color>】【<color=yellow>" + mip.name + "</color>】x " + entry.Value.ToString("0.###") + "\r\n";
                                }
                            }
                            // Belt keys -20001, -20002 and -20003 stand for items 2011, 2012 and
                            // 2013.
                            foreach (KeyValuePair<int, double> entry in total_recipe)
                            {
                                if (entry.Key == -20001)
                                {
                                    ItemProto mip = LDB.items.Select(2011);
                                    str += "【<color=yellow>" + mip.name + "</color>】x " + entry.Value.ToString("0.###") + "\r\n";
                                }
                                else if (entry.Key == -20002)
                                {
                                    ItemProto mip = LDB.items.Select(2012);
                                    str += "【<color=yellow>" + mip.name + "</color>】x " + entry.Value.ToString("0.###") + "\r\n";
                                }
                                else if (entry.Key == -20003)
                                {
                                    ItemProto mip = LDB.items.Select(2013);
                                    str += "【<color=yellow>" + mip.name + "</color>】x " + entry.Value.ToString("0.###") + "\r\n";
                                }
                            }
                            foreach (KeyValuePair<int, double> entry in total_recipe)
                            {
                                // The bound -12000 keeps the belt keys out, leaving only gathered
                                // items.
                                if (entry.Key < 0 && entry.Key > -12000)
                                {
                                    int iid = -entry.Key;
                                    ItemProto mip = LDB.items.Select(iid);
                                    double itemcount = entry.Value;

                                    if (mip == null) continue;
                                    // Machine counts are recomputed from the summed demand, so
                                    // with -i the result can be lower than the sum of the per-node
                                    // ceilings. Example: two nodes of 0.5 each show 1+1 in the
                                    // tree but ceil(1.0)=1 here.
                                    if (mip.Type == EItemType.Resource || mip.ID == 1116 || mip.ID == 1117)//矿物或能量
                                    {
                                        ItemProto oreMk = null;
                                        double oreMkCount = 0;

                                        if (iid == 1000 || iid == 1116)
                                        {
                                            oreMk = LDB.items.Select(2306);
                                            oreMkCount = itemcount / (60.0 / (oreMk.prefabDesc.minerPeriod / 600000.0));
                                            if (useInt) oreMkCount = Math.Ceiling(oreMkCount);
                                            str += "【<color=yellow>" + mip.name + "</color>】【<color=yellow>" + oreMk.name + "</color>】x" + (oreMkCount).ToString("0.###") + "\r\n";
                                        }
                                        else if (iid == 1007)
                                        {
                                            oreMk = LDB.items.Select(2307);
                                            oreMkCount = (itemcount / 60.0) / 2;
                                            if (useInt) oreMkCount = Math.Ceiling(oreMkCount);
                                            str += "【<color=yellow>" + mip.name + "</color>】【" + "原油涌泉".Translate() + "】" + (itemcount / 60.0).ToString("0.###") + "/s\r\n";
                                        }
                                        else//所有矿
                                        {
                                            //计算采矿机
                                            oreMk = LDB.items.Select(2301);
                                            oreMkCount = itemcount / (60.0 / (oreMk.prefabDesc.minerPeriod / 600000.0));
                                            double oreVeMkCount = oreMkCount / 6;
                                            if (useInt)
                                            {
                                                oreVeMkCount = Math.Ceiling(oreVeMkCount);
                                                oreMkCount = Math.Ceiling(oreMkCount);
                                            }
                                            str += "【<color=yellow>" + mip.name + "</color>】【" + "采矿环".Translate() + "】x" + oreMkCount.ToString("0.###") + " 【<color=yellow>" + oreMk.name + "</color>】x" + oreVeMkCount.ToString("0.###") + "\r\n";
                                        }
                                    }
                                    else if (iid == 1208)
                                    {
                                        ItemProto HTMk = null;
                                        HTMk = LDB.items.Select(2208);
                                        // Uses the same formula and 2-decimal rounding as the
                                        // per-node case, applied to the summed demand.
                                        double HTMkCount = itemcount / 60.0 * (HTMk.prefabDesc.powerProductHeat / (HTMk.prefabDesc.genEnergyPerTick * 60 * 25.0));
                                        HTMkCount = Math.Round(HTMkCount * 100) / 100;
                                        if (useInt) HTMkCount = Math.Ceiling(HTMkCount);
                                        str += "【<color=yellow>" + mip.name + "</color>】【<color=yellow>" + HTMk.name + "</color>】x" + HTMkCount.ToString("0.###") + "\r\n";
                                    }
                                    else if (iid == 1120 || iid == 1121 || iid == 1011)
                                    {
                                        // Orbital items are shown next to the name of item 2105
                                        // and their summed rate.
                                        str += "【<color=yellow>" + mip.name + "</color>】【<color=yellow>" + LDB.items.Select(2105).name + "</color>】" +
                                               itemcount.ToString("0.###") + "/min\r\n";
                                    }
                                    else
                                    {
                                        str += "【<color=yellow>" + mip.name + "</color>】" + "未知来源".Translate() + " " +
                                               itemcount.ToString("0.###") + "/min\r\n";
                                    }
                                }
                            }
                        }
                        // Lists the summed demand per item, in ascending item ID order.
                        if (total_amount.Count > 0)
                        {
                            str += "\r\n" + "产物统计：".Translate() + "\r\n";
                            foreach (KeyValuePair<int, double> entry in total_amount)
                            {
                                ItemProto mip = LDB.items.Select(entry.Key);
                                str += "【<color=yellow>" + mip.name + "</color>】" + entry.Value.ToString("0.###") + "/min\r\n";
                            }
                        }
                        // Lists surplus that nothing used up. total_excess is an unsorted
                        // Dictionary, so the order of these lines is not defined.
                        if (total_excess.Count > 0)
                        {
                            str += "\r\n" + "过剩统计：".Translate() + "\r\n";
                            foreach (KeyValuePair<int, double> entry in total_excess)
                            {
                                ItemProto mip = LDB.items.Select(entry.Key);
                                str += "【<color=yellow>" + mip.name + "</color>】" + entry.Value.ToString("0.###") + "/min\r\n";
                            }
                        }
                    }
                    //返回继续解析
                    return str;
                }
                else
                {
                    // Reached when num is 0 or below, for example when the item is not a result of
                    // the chosen recipe.
                    throw new Exception("机器数量为0，错误".Translate());

                }
            } else
            {
                // Reached when no machine is mapped for the recipe type, or it reports speed 0 and
                // the type is not Fractionate.
                throw new Exception("机器无效，错误".Translate());
            }
        }
    }


    /// <summary>
    /// Parses "NAME|key=value|..." into a scenario statement, creates the event listener of that
    /// name and starts listening. When it fires, OnCustomEventPost logs it.
    /// </summary>
    private string Evt(string param)
    {
        param = param.Trim();
        if (string.IsNullOrEmpty(param)) 
            return "parameters needed";
        
        // The name is uppercased before lookup, so "-evt foo" and "-evt FOO" create the same
        // class.
        var id = param.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
        var eventName = id[0].ToUpper();
        var evt = ScenarioRTL.Asm.CreateEventListenerInstance(eventName);
        if (evt == null) 
            return "cannot create statement";
        // The statement is attached to the first running mission of role 0. If there is none, the
        // exception here is logged by ExecuteCommand.
        evt.mission = GameMain.gameScenario.scenario.Role(0).RunningMissions[0];
        evt.scenario = evt.mission.scenario;
        var st = new ScenarioRTL.IO.StatementRaw();
        st.classname = eventName;
        st.order = 0;
        // One parameter slot for each piece after the name; RemoveEmptyEntries has already dropped
        // empty pieces such as those from "||".
        st.parameters = new ScenarioRTL.IO.ParamRaw(id.Length - 1);
        for (int i = 1; i < id.Length; i++)
        {
            var p = id[i];
            // Splits on the first '=' only and drops empty parts: "a=b=c" gives a and "b=c", while
            // "a=" or "=b" give one part and fall back to the "null"/"0" pair.
            var ps = p.Split(new string[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (ps.Length == 2)
            {
                st.parameters.Set(i - 1, ps[0], ps[1]);
            }
            else
            {
                st.parameters.Set(i - 1, "null", "0");
            }
        }

        // Init gets the statement first; OnPost is subscribed before Listen so that a post
        // happening right away is not missed.
        evt.Init(null, st);
        evt.OnPost += OnCustomEventPost;
        evt.Listen();
        return "[" + eventName + "] is listening";
    }

    /// <summary>
    /// Only logs a warning naming the event class; it does not unsubscribe.
    /// </summary>
    private void OnCustomEventPost(ScenarioRTL.EventListener evt)
    {
        Debug.LogWarning("[" + evt.classname + "] posted");
    }

    /// <summary>
    /// Builds a condition in the same way as Evt and returns the result of a single Check() call.
    /// </summary>
    private string Cdt(string param)
    {
        param = param.Trim();
        if (string.IsNullOrEmpty(param))
            return "parameters needed";

        var id = param.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
        var cdtName = id[0].ToUpper();
        var cdt = ScenarioRTL.Asm.CreateConditionInstance(cdtName);
        if (cdt == null)
            return "cannot create statement";
        cdt.mission = GameMain.gameScenario.scenario.Role(0).RunningMissions[0];
        cdt.scenario = cdt.mission.scenario;
        var st = new ScenarioRTL.IO.StatementRaw();
        st.classname = cdtName;
        st.order = 0;
        st.parameters = new ScenarioRTL.IO.ParamRaw(id.Length - 1);
        for (int i = 1; i < id.Length; i++)
        {
            var p = id[i];
            var ps = p.Split(new string[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (ps.Length == 2)
            {
                st.parameters.Set(i - 1, ps[0], ps[1]);
            }
            else
            {
                st.parameters.Set(i - 1, "null", "0");
            }
        }

        cdt.Init(null, st);
        return "[" + cdtName + "] check result is " + (cdt.Check().ToString());
    }

    /// <summary>
    /// Builds an action in the same way as Evt and runs its Logic() once.
    /// </summary>
    private string Act(string param)
    {
        param = param.Trim();
        if (string.IsNullOrEmpty(param))
            return "parameters needed";

        var id = param.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
        var actName = id[0].ToUpper();
        var act = ScenarioRTL.Asm.CreateActionInstance(actName);
        if (act == null)
            return "cannot create statement";
        act.mission = GameMain.gameScenario.scenario.Role(0).RunningMissions[0];
        act.scenario = act.mission.scenario;
        var st = new ScenarioRTL.IO.StatementRaw();
        st.classname = actName;
        st.order = 0;
        st.parameters = new ScenarioRTL.IO.ParamRaw(id.Length - 1);
        for (int i = 1; i < id.Length; i++)
        {
            var p = id[i];
            var ps = p.Split(new string[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (ps.Length == 2)
            {
                st.parameters.Set(i - 1, ps[0], ps[1]);
            }
            else
            {
                st.parameters.Set(i - 1, "null", "0");
            }

        }
        act.Init(null, st);
        // The returned text only states that the action started; anything Logic() throws is logged
        // by ExecuteCommand instead.
        act.Logic();
        return "[" + actName + "] is running";
    }

    #endregion
}
