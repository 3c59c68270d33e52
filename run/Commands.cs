// The player's typed commands: what a player does (click, type, keys, mouse, waiting) and what a player sees.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Parses one typed line into a query that only prints or an action on the UI or simulated input.
/// Objects are found by name, path or label, among active objects that no disabled Canvas hides.
/// After each successful action exactly one frame is stepped.
/// </summary>
public static class Commands
{
	public const string Help =
@"click NAME            left-click the button, toggle or pointer handler named NAME (a name, a path A/B, or what is written on it)
rclick NAME           right-click it
hover NAME | unhover NAME   move the pointer onto or off it
type NAME TEXT        type TEXT into the input field NAME (ends the edit)
toggle NAME on|off    set a toggle
slide NAME VALUE      set a slider
key KEY               press a key for one frame (Escape, Tab, Return, Delete, A..Z, 0..9, LeftShift...)
hold KEY | release KEY
press BUTTON          press a virtual button for one frame (Attack, Map, Cancel, Stop, Next Target, Pause...)
holdbutton BUTTON | releasebutton BUTTON
axis NAME VALUE       set an axis (Pitch, Yaw, Roll, Engine Force, Mouse X, Mouse Y, Zoom...)
mouse X Y             move the mouse (pixels, origin bottom-left of a 1920x1080 screen)
mouseclick [N]        click mouse button N (0 left, 1 right) where the mouse is
mousedown [N] | mouseup [N]
wait [N]              let N frames pass (default 1)
seconds S             let S seconds pass
texts                 print the visible texts
buttons               print the visible buttons, toggles, fields and pointer handlers
log [N]               print the last N log lines (default 20)
help                  this list
quit                  leave";

	/// <summary>
	/// Captured log, oldest first, capped at 2000 entries by the handler below.
	/// </summary>
	static readonly List<string> logLines = new List<string>();
	/// <summary>
	/// Keeps a second Listen call from adding a second handler, which would record every message
	/// twice.
	/// </summary>
	static bool listening;

	public static void Listen()
	{
		if (listening) return;
		listening = true;
		// Warnings, errors and exceptions get their LogType as a prefix, e.g. "Error: text". The
		// stack trace is dropped.
		Application.logMessageReceived += (text, stack, type) => {
			logLines.Add(type == LogType.Log ? text : type + ": " + text);
			// Dropping index 0 keeps the newest 2000 lines, so "log N" can never show more than
			// that.
			if (logLines.Count > 2000) logLines.RemoveAt(0);
		};
	}

	public static IEnumerable<string> Log { get { return logLines; } }

	// Runs one command line and lets a frame pass after an action. False when the player quits.
	public static bool Execute(string line, TextWriter output)
	{
		line = line.Trim();
		// Blank lines and lines starting with # do nothing and let no frame pass, so a script can
		// carry comments.
		if (line.Length == 0 || line.StartsWith("#")) return true;
		int space = line.IndexOf(' ');
		// Only the first space splits. "type Name Field hello" gives the verb "type" and the rest
		// "Name Field hello". The verb is lowercased; the rest keeps its case.
		string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
		string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
		switch (verb)
		{
			// Queries and explicit waits return here, before the extra frame that actions get.
			case "quit": case "exit": return false;
			case "help": output.WriteLine(Help); return true;
			case "wait": EngineLoop.Run(rest.Length > 0 ? int.Parse(rest) : 1); return true;
			case "seconds": EngineLoop.RunSeconds(Number(rest)); return true;
			case "texts": foreach (string t in VisibleTexts()) output.WriteLine(t); return true;
			case "buttons": foreach (string t in VisibleHandlers()) output.WriteLine(t); return true;
			case "log":
				int n = rest.Length > 0 ? int.Parse(rest) : 20;
				// Skips Count - n lines, floored at 0. With 30 lines and n = 20 it skips 10 and
				// prints the last 20. An n above the count prints everything.
				foreach (string l in logLines.Skip(Math.Max(0, logLines.Count - n))) output.WriteLine(l);
				return true;
		}
		// A failed lookup or an unknown verb has already printed its reason. The session goes on,
		// but no frame passes.
		if (!Act(verb, rest, output)) return true;
		EngineLoop.Step();
		return true;
	}

	static bool Act(string verb, string rest, TextWriter output)
	{
		switch (verb)
		{
			// A click sends only pointerClick, with no down or up events.
			case "click": return Pointer(rest, PointerEventData.InputButton.Left, output);
			case "rclick": return Pointer(rest, PointerEventData.InputButton.Right, output);
			case "hover": case "unhover":
				GameObject h = Find(rest, output);
				if (h == null) return false;
				PointerEventData e = new PointerEventData(EventSystem.current);
				// ExecuteHierarchy walks up from the object to the first ancestor with a handler.
				// So naming a button's label still reaches the button.
				if (verb == "hover") ExecuteEvents.ExecuteHierarchy(h, e, ExecuteEvents.pointerEnterHandler);
				else ExecuteEvents.ExecuteHierarchy(h, e, ExecuteEvents.pointerExitHandler);
				return true;
			case "type":
				// The field name may contain spaces; SplitName decides where the name ends and the
				// text begins.
				string[] nameText = SplitName(rest);
				InputField field = Component<InputField>(nameText[0], output);
				if (field == null) return false;
				field.text = nameText[1];
				field.onEndEdit.Invoke(field.text);
				return true;
			case "toggle":
				string[] nameState = LastWord(rest);
				Toggle toggle = Component<Toggle>(nameState[0], output);
				if (toggle == null) return false;
				// Only "on", "true" (any case) or "1" switch it on. Any other word, or a missing
				// one, switches it off.
				toggle.isOn = nameState[1].ToLowerInvariant() == "on" || nameState[1] == "1" || nameState[1].ToLowerInvariant() == "true";
				return true;
			case "slide":
				string[] nameValue = LastWord(rest);
				Slider slider = Component<Slider>(nameValue[0], output);
				if (slider == null) return false;
				slider.value = Number(nameValue[1]);
				return true;
			case "key": return Key(rest, output, k => Input.PressKey(k));
			case "hold": return Key(rest, output, k => Input.SetKey(k, true));
			case "release": return Key(rest, output, k => Input.SetKey(k, false));
			// Button and axis names are passed on unchecked. So these always count as an action
			// and step a frame.
			case "press": Input.PressButton(rest); return true;
			case "holdbutton": Input.SetButton(rest, true); return true;
			case "releasebutton": Input.SetButton(rest, false); return true;
			case "axis":
				// The value is the last word and the name is everything before it. "axis Engine
				// Force 0.5" gives "Engine Force" and 0.5.
				string[] axis = LastWord(rest);
				Input.SetAxis(axis[0], Number(axis[1]));
				return true;
			case "mouse":
				// RemoveEmptyEntries lets several spaces separate X and Y. Only the first two
				// numbers are read.
				string[] xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				Input.SetMousePosition(new Vector3(Number(xy[0]), Number(xy[1]), 0f));
				return true;
			// With no argument this is button 0, the left button.
			case "mouseclick": Input.PressMouseButton(rest.Length > 0 ? int.Parse(rest) : 0); return true;
			case "mousedown": Input.SetMouseButton(rest.Length > 0 ? int.Parse(rest) : 0, true); return true;
			case "mouseup": Input.SetMouseButton(rest.Length > 0 ? int.Parse(rest) : 0, false); return true;
		}
		output.WriteLine("Unknown command: " + verb + " (type help)");
		return false;
	}

	/// <summary>
	/// Invariant culture, so "0.5" means one half whatever the machine's locale.
	/// </summary>
	static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	static string[] LastWord(string s)
	{
		int i = s.LastIndexOf(' ');
		// With no space the whole string is the name and the value is "".
		return i < 0 ? new[] { s, "" } : new[] { s.Substring(0, i).Trim(), s.Substring(i + 1) };
	}

	// "NAME TEXT": the longest prefix of words that names an active object is the name.
	static string[] SplitName(string s)
	{
		string[] words = s.Split(' ');
		// Tries the longest prefix first, and the first try is the whole string with empty text.
		// For "Ship Name My Ship" it tries four words, then three, and so on. Each try scans every
		// object in the scene.
		for (int i = words.Length; i > 0; i--)
		{
			string name = string.Join(" ", words.Take(i));
			if (FindActive(name) != null) return new[] { name, string.Join(" ", words.Skip(i)) };
		}
		// If no prefix resolves, the first word becomes the name, so the caller reports it as not
		// visible.
		return new[] { words[0], string.Join(" ", words.Skip(1)) };
	}

	static bool Key(string name, TextWriter output, Action<KeyCode> act)
	{
		KeyCode k = Input.KeyFromName(name);
		if (k == KeyCode.None) { output.WriteLine("Unknown key: " + name); return false; }
		act(k);
		return true;
	}

	static bool Pointer(string name, PointerEventData.InputButton button, TextWriter output)
	{
		GameObject go = Find(name, output);
		if (go == null) return false;
		// The button is set so a handler can tell a left click from a right click.
		PointerEventData e = new PointerEventData(EventSystem.current) { button = button };
		ExecuteEvents.ExecuteHierarchy(go, e, ExecuteEvents.pointerClickHandler);
		return true;
	}

	static T Component<T>(string name, TextWriter output) where T : Component
	{
		GameObject go = Find(name, output);
		if (go == null) return null;
		// Searches the object itself before its children, so naming a parent or the element itself
		// both work.
		T c = go.GetComponentInChildren<T>();
		if (c == null) output.WriteLine(name + " is not a " + typeof(T).Name);
		return c;
	}

	static GameObject Find(string name, TextWriter output)
	{
		GameObject go = FindActive(name);
		if (go == null) output.WriteLine("Nothing visible is named " + name);
		return go;
	}

	// A shown UI object by name or by the end of its path ("Panel/Button"), else by what is written on it: an element whose
	// labels read NAME, or "LABEL/NAME", NAME inside the entry whose labels read LABEL.
	public static GameObject FindActive(string name)
	{
		// FindObjectsOfType returns only active objects; Shown then drops those under a disabled
		// Canvas.
		GameObject[] shown = UnityEngine.Object.FindObjectsOfType<GameObject>().Where(Shown).ToArray();
		int slash = name.LastIndexOf('/');
		// Three tries, and the first match wins. First, a RectTransform whose name or path ends
		// with NAME; "Panel/Button" matches the path "/Canvas/Panel/Button". Second, an element
		// with a handler whose labels contain NAME. Third, "LABEL/NAME": an object named NAME
		// whose parent's labels contain LABEL. slash > 0 keeps a leading slash from counting.
		return shown.FirstOrDefault(go => go.transform is RectTransform && (go.name == name || Path(go).EndsWith("/" + name)))
			?? shown.FirstOrDefault(go => Handler(go) != null && Labels(go).Contains(name))
			?? shown.FirstOrDefault(go => slash > 0 && go.name == name.Substring(slash + 1) && go.transform.parent
				&& Labels(go.transform.parent.gameObject).Contains(name.Substring(0, slash)));
	}

	// Active and under no canvas that is switched off (a closed star map, a panel its animator hides).
	static bool Shown(GameObject go)
	{
		// Walks from the object up to the root. Any Canvas with enabled false on the way hides it.
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			Canvas canvas = t.GetComponent<Canvas>();
			if (canvas && !canvas.enabled) return false;
		}
		return true;
	}

	// What is written on an element: the texts of its labels and the names of its icons.
	static IEnumerable<string> Labels(GameObject go)
	{
		// Texts must be enabled and shown themselves. Sprite names are taken from any enabled
		// Image with a sprite, with no Shown check. Empty strings are dropped and duplicates
		// removed.
		return go.GetComponentsInChildren<Text>().Where(t => t.enabled && Shown(t.gameObject)).Select(t => t.text)
			.Concat(go.GetComponentsInChildren<Image>().Where(i => i.enabled && i.sprite).Select(i => i.sprite.name))
			.Where(l => !string.IsNullOrEmpty(l)).Distinct();
	}

	static Component Handler(GameObject go)
	{
		// Graphic components are excluded even if they implement a handler interface, so plain
		// texts and images don't count as elements. Selectables count whether or not they are
		// interactable.
		return go.GetComponents<Component>().FirstOrDefault(c => (c is IEventSystemHandler && !(c is Graphic)) || c is Selectable);
	}

	static string Path(GameObject go)
	{
		string path = go.name;
		for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
		// The leading "/" makes FindActive's suffix test match whole path segments only:
		// "/Canvas/OkButton" does not end with "/Button".
		return "/" + path;
	}

	public static IEnumerable<string> VisibleTexts()
	{
		foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
			if (t.enabled && !string.IsNullOrEmpty(t.text) && Shown(t.gameObject)) yield return t.name + ": " + t.text;
	}

	// The shown elements a player acts on; those that share a name with another also show what is written on them.
	public static IEnumerable<string> VisibleHandlers()
	{
		GameObject[] handlers = UnityEngine.Object.FindObjectsOfType<GameObject>().Where(go => Handler(go) != null && Shown(go)).ToArray();
		foreach (GameObject go in handlers)
		{
			Component handler = Handler(go);
			Selectable s = handler as Selectable;
			// Labels are added only when another handler shares the name. Two buttons named
			// "Entry" print as "(Save 1)" and "(Save 2)", and a unique name prints none.
			string labels = handlers.Count(other => other.name == go.name) > 1 ? string.Join(", ", Labels(go)) : "";
			if (labels.Length > 0) labels = " (" + labels + ")";
			// The leading slash of the path is removed. The bracket shows the first matching
			// component's type.
			yield return Path(go).Substring(1) + " [" + handler.GetType().Name + (s != null && !s.interactable ? ", not interactable" : "") + "]" + labels;
		}
	}
}
