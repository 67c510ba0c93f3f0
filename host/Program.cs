// Does Unity's part for the game: boots the engine stand-in, builds the first scene, runs frames and feeds input read from standard input.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
	static bool started;

	static MonoBehaviour tool; // the tool's component, when the host was started with a tool's name

	// Boots the engine and builds the game's first scene (once), then runs its first frame: the main menu is open.
	// Given the name of a tool's MonoBehaviour, the scene also holds a GameObject with just that component, its serialized
	// fields as a scene leaves them; its Start comes with the next frame, after its fields are set as in the Inspector.
	public static void Start(string toolName = null)
	{
		if (started)
			return;
		started = true;
		Engine.Boot();
		Configs configs = Engine.CreateSceneObject("Configs", typeof(Configs)).GetComponent<Configs>();
		typeof(Configs).GetField("m_freeMode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(configs, Resources.Load<ModeConfig>("Global/Free Mode"));
		typeof(Configs).GetField("m_builtin", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(configs, Resources.Load<BuiltinConfig>("Global/Builtin Config"));
		typeof(Configs).GetField("m_GPGPU", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(configs, Resources.Load<GPGPUConfig>("Global/GPGPU Config"));
		typeof(Configs).GetField("m_key", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(configs, Resources.Load<KeyConfig>("Global/Builtin Keys"));
		Configs.builtin.uiButtonTipPrefab = Resources.Load<UIButtonTip>("UI/UIButtonTip");
		DSPGame game = Engine.CreateSceneObject("Game", typeof(DSPGame), typeof(FPSController), typeof(UIAutoSave), typeof(VFPreload)).GetComponent<DSPGame>();
		GameMain template = (GameMain)typeof(DSPGame).GetField("gamePrefab", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
		UniverseSimulator universe = (UniverseSimulator)typeof(GameMain).GetField("_universeSimulator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(template);
		universe.starPrefab = Resources.Load<StarSimulator>("Universe/Star"); // the prefab assets the scene's universe refers to
		universe.backgroundStarsPrefab = Resources.Load<Transform>("Universe/Background Stars");
		Configs.builtin.spaceCapsulePrefab = Resources.Load<SpaceCapsule>("Effects/Space Capsule"); // the prefab the built-in config asset refers to
		Configs.builtin.boxGizmoPrefab = Resources.Load<BoxGizmo>("Gizmos/Box Gizmo"); // and the mouse-over gizmos'
		Configs.builtin.circleGizmoPrefab = Resources.Load<CircleGizmo>("Gizmos/Circle Gizmo");
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scene/Game Camera")).GetComponentInChildren<Camera>().tag = "MainCamera";
		BGMController bgm = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scene/BGM")).GetComponent<BGMController>();
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scene/Build Grid"));
		Engine.CreateSceneObject("EventSystem", typeof(EventSystem));
		GameObject ui = new GameObject("UI Root");
		ui.SetActive(false); // woken once whole, as a loaded scene
		ui.AddComponent<RectTransform>();
		UIRoot root = ui.AddComponent<UIRoot>();
		root.launchSplash = game.GetComponent<VFPreload>(); // the launch splash loads the game's data
		Engine.FillSerializedFields(root);
		Engine.FillSerializedFields(ui.AddComponent<UIRealtimeTip>());
		Text realtimeTip = ui.GetComponent<UIRealtimeTip>().tipText; // a label above the screen's middle that lets the pointer through
		realtimeTip.raycastTarget = false;
		realtimeTip.transform.localPosition = new Vector3(960f, 760f, 0f);
		// the windows whose code reads a fixed layout are laid out by their prefabs (UI/<type>)
		foreach (Component owner in new Component[] { root, root.uiGame })
		{
			foreach (FieldInfo f in owner.GetType().GetFields().Where(f => Resources.Load<GameObject>("UI/" + f.FieldType.Name) != null))
			{
				int at = Engine.objects.IndexOf(((Component)f.GetValue(owner)).gameObject);
				UnityEngine.Object.DestroyImmediate(((Component)f.GetValue(owner)).gameObject);
				GameObject window = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UI/" + f.FieldType.Name), owner.transform);
				window.name = Resources.Load<GameObject>("UI/" + f.FieldType.Name).name;
				GameObject[] made = window.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray();
				Engine.objects.RemoveAll(made.Contains);
				Engine.objects.InsertRange(at, made); // in the scene's order, where the window stood
				foreach (Component c in window.GetComponentsInChildren<Component>(true))
				{
					Engine.FillSerializedFields(c); // what it refers to in the scene
				}
				f.SetValue(owner, window.GetComponent(f.FieldType));
			}
		}
		bgm.advisorVoiceSource = root.uiGame.advisorTip.ausrc;
		root.exitProgramSplashTweener.gameObject.SetActive(false); // shown when the program exits
		root.uiGame.starmap.screenCameraController.main = GameCamera.main; // the starmap's camera starts from the scene's main camera
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UI/UICameraRotateTip"), ui.transform).name = "cameraRotateTip";
		foreach (ManualBehaviour window in ui.GetComponentsInChildren<ManualBehaviour>(true))
			window.gameObject.SetActive(false); // the scene keeps its windows closed; UIRoot opens the main menu
		root.overlayCanvas.transform.SetAsLastSibling(); // the overlay canvas (message boxes) draws above the windows
		ui.SetActive(true);
		Engine.Frame();
		if (toolName != null)
			tool = (MonoBehaviour)Engine.CreateSceneObject(toolName, Engine.FindType(toolName)).GetComponent(Engine.FindType(toolName));
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n && !Engine.quitRequested; i++)
			Engine.Frame();
	}

	// Clicks the active Button, Toggle or InputField on the object named name, as a click would: only when interactable. False if there is none.
	public static bool Click(string name)
	{
		Selectable button = Engine.objects.Where(o => o.name == name && o.activeInHierarchy).Select(o => o.GetComponent<Selectable>()).FirstOrDefault(b => (b is Button || b is Toggle || b is InputField) && b.enabled);
		if (button != null)
			((IPointerClickHandler)button).OnPointerClick(new PointerEventData(EventSystem.current));
		return button != null;
	}

	// Each active UI Text by its object's path, then the text of each immediate-mode GUI control shown, then the game clock.
	public static string[] Screen()
	{
		return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Text>())
			.Select(t => PathOf(t.transform) + ": " + Flat(t.text))
			.Concat(GUI.shown.Select(s => "GUI " + Flat(s)))
			.Append(string.Format(CultureInfo.InvariantCulture, "tick {0} time {1:0.00}", GameMain.gameTick, GameMain.gameTime))
			.Append(GameMain.mainPlayer == null || GameCamera.main == null ? "" : string.Format(CultureInfo.InvariantCulture, "view {0}, camera {1:0.0} m from the mecha looking {2:0} degrees down", UIGame.viewMode, Vector3.Distance(GameCamera.main.transform.position, GameMain.mainPlayer.position),
				-Mathf.Asin(Vector3.Dot(GameCamera.main.transform.forward, GameCamera.main.transform.position.normalized)) * Mathf.Rad2Deg)).ToArray();
	}

	// The screen rectangle of each active UI object named name, by its path: left bottom right top, and the centre to point at.
	public static string[] Where(string name)
	{
		return Engine.objects.Where(o => o.name == name && o.activeInHierarchy && o.transform is RectTransform).Select(o =>
		{
			Rect r = ((RectTransform)o.transform).rect;
			Vector3 a = o.transform.TransformPoint(r.min), b = o.transform.TransformPoint(r.max);
			return string.Format(CultureInfo.InvariantCulture, "{0}: {1:0} {2:0} {3:0} {4:0} centre {5:0} {6:0}", PathOf(o.transform), a.x, a.y, b.x, b.y, (a.x + b.x) / 2f, (a.y + b.y) / 2f);
		}).ToArray();
	}

	static string Flat(string text) => (text ?? "").Replace("\r\n", " | ").Replace("\n", " | ");

	static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

	static void Key(string name, bool down) => Input.SetKey(Enum.Parse<KeyCode>(name, true), down);

	static float[] Floats(string s) => s.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(f => float.Parse(f, CultureInfo.InvariantCulture)).ToArray();

	const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	// A member of the tool's component as the Inspector shows it, by its dotted path (planetA.position; an array's element by its
	// index, lodMaterials.0.mats); given a value, set first.
	static object Member(string path, string value = null)
	{
		string[] names = path.Split('.');
		if (value != null)
			Set(tool, names, 0, value);
		object owner = tool;
		foreach (string name in names)
			owner = owner is Array a && char.IsDigit(name[0]) ? a.GetValue(int.Parse(name)) : Find(owner, name) is FieldInfo f ? f.GetValue(owner) : ((PropertyInfo)Find(owner, name)).GetValue(owner);
		return owner;
	}

	static MemberInfo Find(object owner, string name) => (MemberInfo)owner.GetType().GetField(name, flags) ?? owner.GetType().GetProperty(name, flags) ?? throw new ArgumentException("no member " + name);

	// Sets the member that names[i..] reach below owner and gives owner back (a box for a struct, a grown array): an array grows to
	// the index, as the Inspector's size does.
	static object Set(object owner, string[] names, int i, string value)
	{
		Array array = owner as Array;
		int index = array != null ? int.Parse(names[i]) : 0;
		if (array != null && index >= array.Length)
		{
			Array grown = Array.CreateInstance(array.GetType().GetElementType(), index + 1);
			Array.Copy(array, grown, array.Length);
			owner = array = grown;
		}
		MemberInfo m = array == null ? Find(owner, names[i]) : null;
		Type type = array != null ? array.GetType().GetElementType() : m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
		object old = array != null ? array.GetValue(index) : m is FieldInfo g ? g.GetValue(owner) : ((PropertyInfo)m).GetValue(owner);
		object set = i < names.Length - 1 ? Set(old ?? (type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type)), names, i + 1, value) : Value(type, value);
		if (array != null)
			array.SetValue(set, index);
		else if (m is FieldInfo h)
			h.SetValue(owner, set);
		else
			((PropertyInfo)m).SetValue(owner, set);
		return owner;
	}

	// A value of the type as the Inspector takes it: a vector as X Y Z, an asset by its Resources path.
	static object Value(Type type, string value)
	{
		float[] v = type == typeof(Vector3) ? Floats(value) : null;
		return v != null ? new Vector3(v[0], v[1], v[2]) : type.IsEnum ? Enum.Parse(type, value, true)
			: typeof(UnityEngine.Object).IsAssignableFrom(type) ? Resources.Load(value, type) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
	}

	// Leaves through the game's own exit; a tool's object is destroyed first, as Unity destroys a scene's objects when it quits.
	static void Exit()
	{
		if (tool != null)
			UnityEngine.Object.DestroyImmediate(tool.gameObject);
		DSPGame.ExitProgram();
	}

	static void Run(string line)
	{
		string[] w = line.Trim().Split(' ', 2);
		string arg = w.Length > 1 ? w[1].Trim() : "";
		switch (w[0])
		{
			case "frames": Frames(int.Parse(arg)); break;
			case "press": Key(arg, true); Frames(1); Key(arg, false); break;
			case "hold": Key(arg, true); break;
			case "release": Key(arg, false); break;
			case "mouse":
				float[] p = Floats(arg);
				Input.SetMousePosition(new Vector3(p[0], p[1], 0f));
				break;
			case "click":
				int b = arg == "" ? 0 : int.Parse(arg);
				Input.SetMouseButton(b, true);
				Frames(1);
				Input.SetMouseButton(b, false);
				break;
			case "scroll": Input.SetScroll(float.Parse(arg, CultureInfo.InvariantCulture)); Frames(1); break;
			case "type": Input.TypeText(arg); break;
			case "button":
				if (!Click(arg))
					Console.WriteLine("no active button " + arg);
				break;
			case "where": Console.WriteLine(string.Join(Environment.NewLine, Where(arg).DefaultIfEmpty("no active UI object " + arg))); break;
			case "screen": Console.WriteLine(string.Join(Environment.NewLine, Screen())); break;
			case "set" when tool != null:
				string[] kv = arg.Split(' ', 2);
				Console.WriteLine(kv[0] + " = " + Member(kv[0], kv.Length > 1 ? kv[1] : "")); break;
			case "get" when tool != null: Console.WriteLine(arg + " = " + Member(arg)); break;
			case "quit": Exit(); break;
			case "": break;
			default: Console.WriteLine("unknown command " + w[0]); break;
		}
	}

	public static void Main(string[] args)
	{
		if (args.Length > 0 && !typeof(MonoBehaviour).IsAssignableFrom(Engine.FindType(args[0])))
		{
			Console.WriteLine("no MonoBehaviour named " + args[0]);
			Environment.ExitCode = 1;
			return;
		}
		Start(args.Length > 0 ? args[0] : null);
		string line;
		while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			try
			{
				Run(line);
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
			{
				Console.WriteLine("bad command: " + e.Message);
			}
		}
		if (!Engine.quitRequested)
			Exit();
		Frames(600);
	}
}
