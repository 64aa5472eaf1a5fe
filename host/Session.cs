/*
 * Runs one scene under text commands. The constructor sets the data path, seeds the random state
 * when a seed is given, and builds either the sandbox or the main scene between Engine.BeginLoad
 * and EndLoad. Execute dispatches each line to helpers that step Engine.Frame and drive the shared
 * Input pointer or keys, or that send pointer events to a UI object found by Find. Screen walks
 * every canvas through Describe, Collect and Label, then adds the scene's world line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One run of the game, as a player has it: the scene is built and started, then each typed command
/// plays frames, touches the screen, clicks, or prints what the screen shows.
/// </summary>
public class Session
{
    public const float FrameRate = 30f;
    public static readonly Vector2 DefaultPress = new Vector2(480, 540);

    public readonly MainScene Main;
    public readonly SandboxScene Sandbox;
    public bool Quit { get; private set; }
    readonly TextWriter output;

    public Session(string dataDirectory, int? seed, string scene = "main", TextWriter output = null)
    {
        this.output = output ?? Console.Out;
        // The directory exists before its full path becomes the data path, so a relative --data
        // such as save resolves against the working directory.
        Directory.CreateDirectory(dataDirectory);
        Application.persistentDataPath = Path.GetFullPath(dataDirectory);
        if (seed.HasValue) UnityEngine.Random.InitState(seed.Value);
        Engine.BeginLoad();
        // Any scene name but sandbox builds the main scene; only one of Main and Sandbox is set,
        // and Screen reads whichever is non-null.
        if (scene == "sandbox") Sandbox = new SandboxScene();
        else Main = new MainScene();
        Engine.EndLoad();
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Frame();
    }

    /// <summary>
    /// Seconds become frames rounded to nearest, with at least one: 0.1 s gives 3 frames, 2 s gives
    /// 60, and 0 still runs one.
    /// </summary>
    public void Wait(float seconds) => Frames(Math.Max(1, (int)Math.Round(seconds * FrameRate)));

    /// <summary>Runs one typed command; false once the game has quit.</summary>
    public bool Execute(string line)
    {
        // Splitting on any whitespace with empty entries dropped tolerates extra spaces; a blank
        // line runs nothing and keeps the session going.
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        // A missing argument raises IndexOutOfRangeException and a bad number raises
        // FormatException; both only print a message and keep the session running, while other
        // exceptions reach the caller.
        try
        {
            switch (words[0])
            {
                case "wait": Wait(Number(words, 1)); break;
                case "tap": Touch(DefaultPress, 0.1f); break;
                case "hold": Touch(DefaultPress, Number(words, 1)); break;
                case "press": Input.Press(words.Length >= 3 ? new Vector2(Number(words, 1), Number(words, 2)) : DefaultPress); Frames(1); break;
                case "release": Input.Release(); Frames(1); break;
                case "swipe": Swipe(new Vector2(Number(words, 1), Number(words, 2)), new Vector2(Number(words, 3), Number(words, 4))); break;
                case "click": Click(words[1]); break;
                case "drag": Drag(words[1], Number(words, 2)); break;
                case "key": Key(words[1], Number(words, 2)); break;
                case "popup": Popup(string.Join(" ", words.Skip(1))); break;
                case "screen": output.Write(Screen()); break;
                case "quit":
                    Engine.Quit();
                    Quit = true;
                    // The false return ends Program's read loop; Program also sends quit itself
                    // when input runs out.
                    return false;
                default: output.WriteLine("Unknown command: " + words[0]); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
        {
            output.WriteLine("Cannot read the command: " + line);
        }
        return true;
    }

    static float Number(string[] words, int i) => float.Parse(words[i], CultureInfo.InvariantCulture);

    /// <summary>
    /// A tap holds for 0.1 s, which is three frames, and every touch ends with two frames after the
    /// release.
    /// </summary>
    void Touch(Vector2 at, float seconds)
    {
        Input.Press(at);
        Wait(seconds);
        Input.Release();
        Frames(2);
    }

    /// <summary>
    /// The pointer moves in four equal steps, one frame each: from x 100 to x 500 it visits 200,
    /// 300, 400 and 500 before the release.
    /// </summary>
    void Swipe(Vector2 from, Vector2 to)
    {
        Input.Press(from);
        Frames(1);
        for (int i = 1; i <= 4; i++)
        {
            Input.Move(from + (to - from) * (i / 4f));
            Frames(1);
        }
        Input.Release();
        Frames(2);
    }

    void Key(string name, float seconds)
    {
        // Key names match KeyCode case-insensitively, so leftarrow works; an unknown name prints a
        // message and runs no frames.
        if (!Enum.TryParse(name, true, out KeyCode key))
        {
            output.WriteLine("No such key: " + name);
            return;
        }
        Input.SetKey(key, true);
        Wait(seconds);
        Input.SetKey(key, false);
    }

    void Popup(string label)
    {
        if (MNPopup.Open == null) output.WriteLine("No popup is open.");
        else if (!MNPopup.Choose(label)) output.WriteLine("The popup has no action " + label + ".");
    }

    /// <summary>A visible object of the UI with that name, or with that parent/name.</summary>
    GameObject Find<T>(string name) where T : Component
    {
        // The first visible match over all canvases wins; a name such as Menu/Play matches a Play
        // object whose direct parent is Menu.
        foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
            foreach (T c in canvas.GetComponentsInChildren<T>())
                if (CanvasGroup.Visible(c.gameObject) && (c.name == name || (c.transform.parent && c.transform.parent.name + "/" + c.name == name))) return c.gameObject;
        return null;
    }

    /// <summary>A tap on a button or toggle: pointer down, up and click go to its handlers.</summary>
    void Click(string name)
    {
        GameObject target = Find<Selectable>(name);
        if (target == null || !target.GetComponent<Selectable>().IsInteractable())
        {
            output.WriteLine("Nothing to click named " + name + " on the screen.");
            return;
        }
        // The events carry a fixed centre position and go straight to the target in down, up,
        // click order, with no raycast.
        var data = new PointerEventData { position = new Vector2(960, 540) };
        ExecuteEvents.Execute<IPointerDownHandler>(target, data, (h, d) => h.OnPointerDown((PointerEventData)d));
        ExecuteEvents.Execute<IPointerUpHandler>(target, data, (h, d) => h.OnPointerUp((PointerEventData)d));
        ExecuteEvents.Execute<IPointerClickHandler>(target, data, (h, d) => h.OnPointerClick((PointerEventData)d));
    }

    /// <summary>A finger dragged dx pixels sideways across the named panel, in a few steps.</summary>
    void Drag(string name, float dx)
    {
        GameObject target = Find<RectTransform>(name);
        if (target == null || target.GetComponent<IDragHandler>() == null)
        {
            output.WriteLine("Nothing to drag named " + name + " on the screen.");
            return;
        }
        // The drag takes six steps of dx/6 each: for dx -600 the pointer goes from 1440 to 1340,
        // 1240 and on to 840, each OnDrag carrying a delta of -100, and OnEndDrag gets the last
        // step's data.
        var start = new Vector2(1440, 540);
        var data = new PointerEventData { position = start };
        Input.Press(start);
        Frames(1);
        ExecuteEvents.Execute<IBeginDragHandler>(target, data, (h, d) => h.OnBeginDrag((PointerEventData)d));
        for (int i = 1; i <= 6; i++)
        {
            Vector2 at = start + new Vector2(dx * i / 6f, 0);
            data = new PointerEventData { position = at, delta = new Vector2(dx / 6f, 0) };
            Input.Move(at);
            Frames(1);
            ExecuteEvents.Execute<IDragHandler>(target, data, (h, d) => h.OnDrag((PointerEventData)d));
        }
        ExecuteEvents.Execute<IEndDragHandler>(target, data, (h, d) => h.OnEndDrag((PointerEventData)d));
        Input.Release();
        Frames(2);
    }

    /// <summary>Each visible panel with what it shows, the open popup, then the world line.</summary>
    public string Screen()
    {
        var sb = new StringBuilder();
        sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "--- screen at {0:0.0} s ---", Time.unscaledTime));
        foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>()) Describe(canvas.transform, sb);
        foreach (string label in GUI.Labels) sb.AppendLine("[GUI] " + label);
        if (MNPopup.Open != null)
            sb.AppendLine("[Popup] " + MNPopup.Open.title + " " + string.Join(" ", MNPopup.Open.actions.Select(a => "[" + a.label + "]")));
        sb.AppendLine(Main != null ? Main.WorldLine() : Sandbox.WorldLine());
        return sb.ToString();
    }

    void Describe(Transform panel, StringBuilder sb)
    {
        var items = new List<string>();
        var nested = new List<Transform>();
        Collect(panel, panel, items, nested);
        // A UIPanel always gets a line, even when empty; a canvas that is not a UIPanel gets one
        // only when it has items.
        if (panel.GetComponent<UIPanel>() || (items.Count > 0 && panel.GetComponent<Canvas>()))
            sb.AppendLine("[" + panel.name + "] " + string.Join("  ", items));
        foreach (Transform t in nested) Describe(t, sb);
    }

    static void Collect(Transform panel, Transform t, List<string> items, List<Transform> nested)
    {
        foreach (Transform child in t)
        {
            // An invisible child hides its whole subtree, since Collect does not descend into it.
            if (!CanvasGroup.Visible(child.gameObject)) continue;
            // A nested UIPanel is kept for its own line, printed after this one, and its contents
            // stay out of these items.
            if (child.GetComponent<UIPanel>()) { nested.Add(child); continue; }
            string label = Label(child, panel);
            if (label != null) items.Add(label);
            // Descent continues after a label, so a button's child Text is listed as well.
            Collect(panel, child, items, nested);
        }
    }

    static string Label(Transform t, Transform panel)
    {
        // The first component found in the order button, toggle, slider, text, image decides the
        // label; a Play button under Menu inside the panel shows as (Menu/Play) or (Menu/Play
        // disabled).
        var button = t.GetComponent<Button>();
        if (button) return "(" + (t.parent != panel ? t.parent.name + "/" : "") + t.name + (button.IsInteractable() ? "" : " disabled") + ")";
        var toggle = t.GetComponent<Toggle>();
        if (toggle) return "<" + t.name + (toggle.isOn ? " on" : " off") + ">";
        var slider = t.GetComponent<Slider>();
        if (slider) return t.name + "=" + slider.value.ToString("0.00", CultureInfo.InvariantCulture);
        var text = t.GetComponent<Text>();
        if (text && text.text.Length > 0 && text.color.a > 0.01f) return t.name + " \"" + text.text + "\"";
        var image = t.GetComponent<Image>();
        // A partly filled image shows its fill, so 0.25 shows as 25%; full images, and texts that
        // are empty or nearly transparent, are skipped.
        if (image && image.fillAmount < 1f) return t.name + " " + (image.fillAmount * 100).ToString("0", CultureInfo.InvariantCulture) + "%";
        return null;
    }
}
