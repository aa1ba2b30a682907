// The start's part of the player's input and of what the screen shows: a tap, a drag and the
// mouse wheel on the screen, a key, a press on a GUI button, a drag between two of them, text typed
// into a field, each as the device and NGUI would deliver it; and a look at the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static partial class Host
{
	const string commands = "Commands: look, press <button>, key <KeyCode>, tap <x> <y>, drag <x> <y> <x> <y>, drag <button> to <button>, scroll <amount>, type <text>";

	/// <summary>
	/// Runs one command line of the player's.
	/// </summary>
	public static void Command(string line)
	{
		line = line.Trim();
		int space = line.IndexOf(' ');
		string verb = space < 0 ? line : line.Substring(0, space);
		string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
		float[] numbers = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray();
		bool points = numbers.Length > 0 && !numbers.Any(float.IsNaN);
		int to = rest.IndexOf(" to ", StringComparison.Ordinal);
		if(verb == "look" && rest == "")
			Look();
		else if(verb == "press" && rest != "")
		{
			if(!Press(rest))
				Debug.Log("No button " + rest);
		}
		else if(verb == "key" && Enum.TryParse(rest, out KeyCode key))
			Input.PressKey(key);
		else if(verb == "tap" && points && numbers.Length == 2)
			Tap(new Vector3(numbers[0], numbers[1], 0f));
		else if(verb == "drag" && points && numbers.Length == 4)
			Drag(new Vector3(numbers[0], numbers[1], 0f), new Vector3(numbers[2], numbers[3], 0f));
		else if(verb == "drag" && to > 0)
			Drag(rest.Substring(0, to).Trim(), rest.Substring(to + 4).Trim());
		else if(verb == "scroll" && points && numbers.Length == 1)
			Scroll(numbers[0]);
		else if(verb == "type" && rest != "")
			Type(rest);
		else if(line != "")
			Debug.Log(commands);
	}

	/// <summary>
	/// Presses the button of that name that the player sees, as NGUI sends OnClick to it.
	/// </summary>
	public static bool Press(string button)
	{
		GameObject go = Find(button);
		if(go == null)
			return false;
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		return true;
	}

	static GameObject Find(string button)
	{
		foreach(var shown in Pressables())
		{
			if(shown.Key == button)
				return shown.Value;
		}
		return null;
	}

	/// <summary>
	/// A press and release of the mouse at that screen point, over two frames.
	/// </summary>
	public static void Tap(Vector3 screenPoint)
	{
		Input.SetMouse(screenPoint, true);
		Step();
		Input.SetMouse(screenPoint, false);
		Step();
	}

	/// <summary>
	/// A tap on the point of the world, through the main camera.
	/// </summary>
	public static void Tap(Transform target)
	{
		Tap(Camera.main.WorldToScreenPoint(target.position));
	}

	/// <summary>
	/// The mouse pressed at one screen point, moved to the other over a few frames, and released.
	/// </summary>
	public static void Drag(Vector3 from, Vector3 to)
	{
		const int steps = 10;
		for(int i = 0; i <= steps; i++)
		{
			Input.SetMouse(Vector3.Lerp(from, to, (float)i / steps), true);
			Step();
		}
		Input.SetMouse(to, false);
		Step();
	}

	/// <summary>
	/// NGUI's drag and drop from one button to another: the dragged one starts, the one under the
	/// release gets the drop, then the dragged one ends.
	/// </summary>
	public static void Drag(string from, string to)
	{
		GameObject dragged = Find(from), target = Find(to);
		if(dragged == null || target == null)
		{
			Debug.Log("No button " + (dragged == null ? from : to));
			return;
		}
		dragged.SendMessage("OnDragStart", SendMessageOptions.DontRequireReceiver);
		Engine.Step();
		target.SendMessage("OnDrop", dragged, SendMessageOptions.DontRequireReceiver);
		dragged.SendMessage("OnDragEnd", SendMessageOptions.DontRequireReceiver);
		Engine.Step();
	}

	/// <summary>
	/// The mouse wheel turned by that amount for one frame.
	/// </summary>
	public static void Scroll(float amount)
	{
		Input.SetAxis("Mouse ScrollWheel", amount);
		Step();
		Input.SetAxis("Mouse ScrollWheel", 0f);
	}

	// A frame of the mouse: NGUI's camera finds the GUI object under it first, and while the
	// popups' fade shows, the touch lands on it.
	static void Step()
	{
		UICamera.hoveredObject = Cover();
		Engine.Step();
	}

	// The popups' fade while it shows: it covers the screen, so only the popup in front of it
	// takes touches.
	static GameObject Cover()
	{
		GameObject fade = PopupGUI.instance != null ? Field<GameObject>(PopupGUI.instance, "fadeGameObject") : null;
		return fade != null && Shown(fade) ? fade : null;
	}

	/// <summary>
	/// Types the text into the field that the player sees and submits it.
	/// </summary>
	public static void Type(string text)
	{
		UIInput field = UnityEngine.Object.FindObjectsOfType<UIInput>().FirstOrDefault(i => Shown(i.gameObject));
		if(field == null)
		{
			Debug.Log("No field to type into");
			return;
		}
		field.value = text;
		field.Submit();
	}

	/// <summary>
	/// Prints what the player sees: the buttons, each with its name and its text, the game's
	/// messages, the texts of the other labels shown, each under what holds it, the things of the
	/// world that a tap reaches, each with its point on the screen and its HP where its health bar
	/// shows, and a point of the ground, the water and the edge where they show.
	/// </summary>
	public static void Look()
	{
		var lines = new List<string> { "Scene " + Application.loadedLevelName };
		var printed = new HashSet<UILabel>();
		foreach(var shown in Pressables())
			lines.Add("  button " + shown.Key + Shows(shown.Value, printed));
		if(GUIManager.inDialog)
		{
			UILabel name = Field<UILabel>(GUIManager.instance, "dialogNameLabel"), speech = Field<UILabel>(GUIManager.instance, "dialogSpeechLabel");
			printed.UnionWith(new[] { name, speech });
			lines.Add("  dialog " + name.text + ": \"" + speech.text + "\"");
		}
		if(TextGUI.instance != null)
		{
			foreach(UILabel message in TextGUI.instance.GetComponentsInChildren<UILabel>())
			{
				printed.Add(message);
				if(message.text != "" && Shown(message.gameObject))
					lines.Add("  message \"" + message.text + "\"");
			}
		}
		if(GUIManager.instance != null)
			Labels(lines, printed);
		Camera camera = Camera.main;
		if(camera != null)
		{
			var hp = new Dictionary<Transform, string>();
			foreach(Healthbar bar in UnityEngine.Object.FindObjectsOfType<Healthbar>())
			{
				DamageDealer dd = Field<DamageDealer>(bar, "dd");
				if(dd != null && Shown(bar.gameObject))
					hp[dd.transform] = "  HP " + dd.HP + "/" + dd.data.maxHP[dd.idx];
			}
			foreach(Collider c in UnityEngine.Object.FindObjectsOfType<Collider>())
			{
				if(c.gameObject.layer == LayersManager.clickableLayer)
					World(lines, "thing", c.name == "Trig" ? c.transform.parent : c.transform, camera, c.bounds.center, hp);
			}
			foreach(Unit u in UnityEngine.Object.FindObjectsOfType<Unit>())
			{
				if(u.GetComponent<Collider>() == null)
					World(lines, "unit", u.transform, camera, u.transform.position, hp);
			}
			foreach(string layer in new[] { "ground", "Water", "edge" })
			{
				Vector3? point = Ground(camera, LayerMask.NameToLayer(layer));
				if(point != null)
					lines.Add("  " + layer.ToLowerInvariant() + " at " + Point(point.Value));
			}
		}
		Debug.Log(string.Join("\n", lines));
	}

	// A label's text, in quotes and on one line.
	static string Quote(UILabel label)
	{
		return "\"" + label.text.Replace("\n", " ") + "\"";
	}

	// What a button shows: the names of its sprites, or of its list item's, and the texts of its
	// labels, or those of its list item that no other button printed; it adds them to those printed.
	static string Shows(GameObject go, HashSet<UILabel> printed)
	{
		GUIItem item = null;
		for(Transform t = go.transform; t != null && item == null; t = t.parent)
			item = t.GetComponent<GUIItem>();
		UI2DSprite[] sprites = item != null ? item.GetComponentsInChildren<UI2DSprite>() : new[] { go.GetComponent<UI2DSprite>() }.Where(x => x != null).ToArray();
		Func<Component, UILabel[]> labels = c => c.GetComponentsInChildren<UILabel>().Where(l => l.text != "" && l.enabled).ToArray();
		UILabel[] shown = labels(go.transform);
		if(shown.Length == 0 && item != null)
			shown = labels(item).Except(printed).ToArray();
		printed.UnionWith(shown);
		var texts = sprites.Where(x => x.sprite2D != null).Select(x => "[" + x.sprite2D.name + "]").Distinct().Concat(shown.Select(Quote)).ToList();
		return texts.Count == 0 ? "" : "  " + string.Join(" ", texts);
	}

	// The texts of the labels shown that no line has printed yet, a line for each thing that holds
	// them, in the order of the GUI.
	static void Labels(List<string> lines, HashSet<UILabel> printed)
	{
		TweenScale popup = PopupGUI.instance != null ? Field<TweenScale>(PopupGUI.instance, "popupScaleTweener") : null;
		var pages = new HashSet<GameObject>(UnityEngine.Object.FindObjectsOfType<UIToggledObjects>().SelectMany(o => o.activate));
		var held = new List<KeyValuePair<string, string>>();
		foreach(UILabel label in GUIManager.instance.transform.parent.GetComponentsInChildren<UILabel>())
		{
			if(label.text == "" || !label.enabled || printed.Contains(label) || !Shown(label.gameObject))
				continue;
			string text = Quote(label);
			string holder = Holder(label.transform, ref text, popup, pages);
			held.Add(new KeyValuePair<string, string>(holder, text));
		}
		foreach(var h in held.GroupBy(h => h.Key, h => h.Value))
			lines.Add("  text " + h.Key + "  " + string.Join(" ", h));
	}

	// What holds a label on the screen: a resource bar, whose resource the text is led by; a
	// floating element or a list's item, by the name that a button of it would have; a window; a
	// popup; a page of the GUI; else the GUI's part.
	static string Holder(Transform label, ref string text, TweenScale popup, HashSet<GameObject> pages)
	{
		for(Transform t = label.parent; t != null; t = t.parent)
		{
			ResourceBar bar = t.GetComponent<ResourceBar>();
			if(bar != null)
			{
				foreach(string bars in new[] { "cityResourceBars", "combatResourceBars" })
				{
					int i = Array.IndexOf(Field<ResourceBar[]>(GUIManager.instance, bars), bar);
					if(i >= 0)
					{
						text = (ResourceType)(i + 1) + " " + text;
						return bars;
					}
				}
			}
			if(t.GetComponent<FloatingElement>() != null || t.GetComponent<GUIItem>() != null)
				return NameOf(t.gameObject);
			if(t.GetComponent<Window>() != null || t.GetComponent<UIPanel>() != null || popup != null && t.parent == popup.transform || pages.Contains(t.gameObject) && t.parent.GetComponent<Window>() == null
				|| t.parent == GUIManager.instance.transform.parent)
				return t.name;
		}
		return label.name;
	}

	static void World(List<string> lines, string kind, Transform thing, Camera camera, Vector3 at, Dictionary<Transform, string> hp)
	{
		Vector3 p = camera.WorldToScreenPoint(at);
		string health;
		hp.TryGetValue(thing, out health);
		if(p.x >= 0 && p.y >= 0 && p.x < Screen.width && p.y < Screen.height)
			lines.Add("  " + kind + " " + thing.name.Replace("(Clone)", "") + " at " + Point(p) + health);
	}

	static string Point(Vector3 p)
	{
		return Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y);
	}

	// The screen point nearest the middle whose first hit is on that layer.
	static Vector3? Ground(Camera camera, int layer)
	{
		Vector3? best = null;
		var middle = new Vector3(Screen.width / 2, Screen.height / 2, 0f);
		for(int x = 20; x < Screen.width; x += 40)
		{
			for(int y = 20; y < Screen.height; y += 40)
			{
				var p = new Vector3(x, y, 0f);
				RaycastHit hit;
				if(Physics.Raycast(camera.ScreenPointToRay(p), out hit, 1000f, ~0) && hit.collider.gameObject.layer == layer
					&& (best == null || (p - middle).sqrMagnitude < (best.Value - middle).sqrMagnitude))
					best = p;
			}
		}
		return best;
	}

	/// <summary>
	/// The buttons and items of the GUI that the player sees and can press, those of the popup alone
	/// while its fade covers the rest, each under a name of its own: a list item's by its class and
	/// its place in the list, a button by the handler that it calls, anything else by its object's
	/// name.
	/// </summary>
	static List<KeyValuePair<string, GameObject>> Pressables()
	{
		var found = new List<KeyValuePair<string, GameObject>>();
		if(GUIManager.instance == null)
			return found;
		var seen = new Dictionary<string, int>();
		Transform front = Cover() != null ? Field<TweenScale>(PopupGUI.instance, "popupScaleTweener").transform : GUIManager.instance.transform.parent;
		foreach(Transform t in front.GetComponentsInChildren<Transform>())
		{
			GameObject go = t.gameObject;
			if(!Pressable(go) || !Shown(go))
				continue;
			string name = NameOf(go);
			seen.TryGetValue(name, out int n);
			seen[name] = n + 1;
			found.Add(new KeyValuePair<string, GameObject>(n == 0 ? name : name + " " + (n + 1), go));
		}
		return found;
	}

	// A button with something to call, or an object that takes clicks or drops itself, whose
	// collider takes touches: enabled, and not on the layer that the GUI's lock moves it to.
	static bool Pressable(GameObject go)
	{
		Collider2D collider = go.GetComponent<Collider2D>();
		if(collider != null && (!collider.enabled || go.layer == LayersManager.edgeLayer))
			return false;
		UIButton button = go.GetComponent<UIButton>();
		if(button != null && button.enabled && button.onClick.Count > 0)
			return true;
		return go.GetComponentsInChildren<MonoBehaviour>(true).Any(m => m.gameObject == go && (m is DraggableGUIItem || !(m is UIButton) && m.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null));
	}

	/// <summary>
	/// Whether the player sees the object: it is active, no widget, panel or fade above it is
	/// transparent, nothing above it is scaled to nothing or slid out of sight.
	/// </summary>
	static bool Shown(GameObject go)
	{
		if(!go.activeInHierarchy)
			return false;
		for(Transform t = go.transform; t != null; t = t.parent)
		{
			UIWidget widget = t.GetComponent<UIWidget>();
			UIPanel panel = t.GetComponent<UIPanel>();
			TweenAlpha fade = t.GetComponent<TweenAlpha>();
			AnimationTweener slide = t.GetComponent<AnimationTweener>();
			if(widget != null && widget.color.a < 0.001f || panel != null && panel.alpha < 0.001f || fade != null && fade.value < 0.001f || t.localScale.x == 0f)
				return false;
			// A part that a clip slides in is out of sight while the clip stands at its start.
			if(slide != null && !slide.animation.isPlaying && slide.animation[Field<string>(slide, "clipName")].normalizedTime <= 0f)
				return false;
		}
		return true;
	}

	static string NameOf(GameObject go)
	{
		for(Transform t = go.transform; t != null; t = t.parent)
		{
			GUIItem item = t.GetComponent<GUIItem>();
			for(Transform l = t.parent; item != null && l != null; l = l.parent)
			{
				GUIItemList list = l.GetComponent<GUIItemList>();
				if(list != null && list.list.Contains(item))
				{
					string name = item.GetType().Name + " " + list.list.IndexOf(item);
					return t == go.transform ? name : name + " " + go.name;
				}
			}
		}
		FloatingElement floating = go.GetComponent<FloatingElement>();
		Transform target = floating != null ? Field<Transform>(floating, "target") : null;
		if(floating != null)
			return floating.GetType().Name + (target != null ? " " + target.name.Replace("(Clone)", "") : "");
		UIButton button = go.GetComponent<UIButton>();
		if(button != null && button.onClick.Count > 0 && button.onClick[0].target != null && button.onClick[0].target.gameObject != go)
			return button.onClick[0].target.GetType().Name + "." + button.onClick[0].methodName;
		return go.name;
	}
}
