/*
 * Drives the loaded scene from one-line text commands and prints it back as text. The constructor
 * sets up the input state: two pads, an empty key list, a focused application, an off-screen
 * pointer and a 400x700 window. It also hands Engine a log printer and the mouse-event callback.
 * Run splits a line into words for Apply, which edits that input state or calls a control's
 * handler, then steps one frame; wait, show and quit return before that step. Find reads object
 * addresses and Address writes them, so addresses printed by Show can be used in later commands.
 */
using System.Globalization;
using System.Reflection;
using System.Text;
using SharpDX.DirectInput;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The user's side of the program: runs one typed command (keys, pad buttons, clicks, typing,
/// waiting) on the loaded scene and prints the screen as text.
/// </summary>
public class Host
{
    readonly TextWriter output;
    /// <summary>
    /// pointed is what the last hover command aimed at; hovered is the object that last got
    /// OnMouseEnter, and SendMouseEvents compares the two to send each enter and exit once.
    /// </summary>
    GameObject pointed, hovered;
    /// <summary>
    /// The input field that Focus last activated, kept so the next Focus can deactivate it.
    /// </summary>
    InputField focused;

    public Host(TextWriter output)
    {
        this.output = output;
        // Exceptions print as "TypeName: message", the same line User produces when a handler
        // throws.
        Engine.log = e => output.WriteLine($"{e.GetType().Name}: {e.Message}");
        // The hover state reaches scripts only through this callback.
        Engine.sendMouseEvents = SendMouseEvents;
        // Two game pads are plugged in: the second is DP's second controller.
        DirectInput.pads = new List<JoystickState> { new JoystickState(), new JoystickState() };
        // The key command removes a key before adding it, so this list holds each key at most
        // once.
        DirectInput.pressedKeys = new List<Key>();
        Application.isFocused = true;
        // (-100, -100) lies outside the window, so at start the pointer covers no object; any
        // pointer argument other than "ui" returns it here.
        Input.mousePosition = new Vector3(-100, -100);
        // Same size as the LaneWidth and LaneHeight defaults the scene builds (400 and 700).
        Screen.SetResolution(400, 700, false);
    }

    /// <summary>
    /// Program checks this before reading each line.
    /// </summary>
    public bool quit => Application.isQuitting;

    /// <summary>Runs one command line; a user action takes one frame.</summary>
    public void Run(string line)
    {
        // RemoveEmptyEntries makes runs of spaces count as one: "  key  A down" gives the words
        // key, A, down.
        var args = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # do nothing and step no frame.
        if (args.Length == 0 || args[0].StartsWith("#")) return;
        try
        {
            // Apply returns false only for an unknown first word.
            if (!Apply(args)) output.WriteLine($"unknown command: {line.Trim()}");
        }
        catch (HostError e)
        {
            // A HostError message is already worded for the user and printed as it is.
            output.WriteLine(e.Message);
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            // Number and int parsing, a missing word (args[i] past the end, or a button past the
            // pad's array) and an unknown Enum.Parse name all end here; any other exception goes
            // on to the caller.
            output.WriteLine($"bad arguments: {line.Trim()}");
        }
    }

    class HostError : Exception
    {
        public HostError(string message) : base(message) { }
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same under any system locale.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
    /// <summary>
    /// "down"/"on" give true and "up"/"off" give false; any other word throws FormatException,
    /// which Run prints as bad arguments.
    /// </summary>
    static bool Down(string text) => text == "down" || text == "on" ? true : text == "up" || text == "off" ? false : throw new FormatException();

    JoystickState Pad(string number)
    {
        // Pads count from 1: "1" is index 0, and with the two pads made in the constructor only 1
        // and 2 pass.
        var index = int.Parse(number) - 1;
        if (index < 0 || index >= DirectInput.pads.Count) throw new HostError($"no pad {number}");
        return DirectInput.pads[index];
    }

    bool Apply(string[] args)
    {
        switch (args[0])
        {
            case "key":
                // Case-insensitive, so "space" and "Space" name the same Key.
                var key = Enum.Parse<Key>(args[1], true);
                DirectInput.pressedKeys.Remove(key);
                // "up" only removes the key, and "down" adds it once after the removal.
                if (Down(args[2])) DirectInput.pressedKeys.Add(key);
                break;
            case "button":
                // Button numbers also count from 1: "button 2 3 down" sets Buttons[2] of the
                // second pad.
                Pad(args[1]).Buttons[int.Parse(args[2]) - 1] = Down(args[3]);
                break;
            case "axis":
                var pad = Pad(args[1]);
                // The cast drops the fraction toward zero: "1.9" gives 1 and "-1.9" gives -1. Axis
                // names are case-sensitive.
                var value = (int)Number(args[3]);
                if (args[2] == "X") pad.X = value;
                else if (args[2] == "Y") pad.Y = value;
                else if (args[2] == "Z") pad.Z = value;
                else throw new FormatException();
                break;
            case "pov":
                // Sets only the first POV hat of the pad.
                Pad(args[1]).PointOfViewControllers[0] = (int)Number(args[2]);
                break;
            case "wait":
                Engine.Run(Number(args[1]));
                // Returns before the Engine.Frame below, so wait adds no extra frame of its own.
                return true;
            case "click":
                var button = Control<Button>(args[1]);
                // A disabled button prints a note and its listeners don't run, but the break still
                // leads to the one frame at the end.
                if (Usable(button)) User(button.onClick.Invoke);
                break;
            case "toggle":
                var toggle = Control<Toggle>(args[1]);
                // The state word is parsed before Usable, so a bad word reads as bad arguments
                // even on a disabled toggle.
                var on = Down(args[2]);
                // Setting isOn runs the toggle's onValueChanged listeners only when the value
                // really changes.
                if (Usable(toggle)) User(() => toggle.isOn = on);
                break;
            case "focus":
                // Focus doesn't check interactable; type does.
                Focus(Control<InputField>(args[1]));
                break;
            case "type":
                var input = Control<InputField>(args[1]);
                if (!Usable(input)) break;
                // The field is activated around the assignment and then Focus(null) deactivates it
                // and clears focused. If another field held focus, Focus(input) deactivates that
                // one first.
                User(() =>
                {
                    Focus(input);
                    // The remaining words rejoin with single spaces, so "type Bpm 1  2" sets "1
                    // 2".
                    input.text = string.Join(" ", args.Skip(2));
                    Focus(null);
                });
                break;
            case "slide":
                var slider = Control<Slider>(args[1]);
                var to = Number(args[2]);
                if (Usable(slider)) User(() => slider.value = to);
                break;
            case "link":
                var text = string.Join(" ", args.Skip(2));
                // The link text is every word after the address; ClickLink reporting false becomes
                // a user message.
                if (!Control<ZenFulcrum.EmbeddedBrowser.Browser>(args[1]).ClickLink(text)) throw new HostError($"no link {text} in {args[1]}");
                break;
            case "scroll":
                // The object's transform position is used as the pointer position as it stands,
                // with no camera conversion.
                Input.mousePosition = Find(args[1]).transform.position;
                Input.scrollWheel = Number(args[2]);
                break;
            case "drag":
                var target = Find(args[1]);
                var handlers = target.GetComponents<IDragHandler>();
                if (handlers.Length == 0) throw new HostError($"{args[1]} can't be dragged");
                // Drags move only vertically, by the given number of units in y.
                var delta = new Vector2(0, Number(args[2]));
                // Each handler gets its own event inside its own User call, so one handler that
                // throws doesn't stop the rest.
                foreach (var handler in handlers) User(() => handler.OnDrag(new PointerEventData(EventSystem.current) { delta = delta }));
                break;
            case "hover":
                pointed = args[1] == "none" ? null : Find(args[1]);
                // The pointer goes half the object's height above its position, the middle of the
                // box Covers tests, so the next SendMouseEvents finds it covered.
                if (pointed) Input.mousePosition = Camera.main.WorldToScreenPoint(pointed.transform.position + new Vector3(0, pointed.transform.lossyScale.y / 2));
                break;
            case "pointer":
                // "ui" puts the pointer at the window centre; any other word moves it off-screen.
                Input.mousePosition = args[1] == "ui" ? new Vector3(Screen.width / 2f, Screen.height / 2f) : new Vector3(-100, -100);
                break;
            case "focusapp":
                Application.isFocused = Down(args[1]);
                break;
            case "resize":
                Screen.SetResolution((int)Number(args[1]), (int)Number(args[2]), false);
                break;
            case "trigger":
                // The first object receives OnTriggerEnter with the second's collider, as in
                // "trigger DemoTimer Player".
                var other = Find(args[2]).GetComponent<Collider>() ?? throw new HostError($"{args[2]} has no collider");
                Engine.Send(Find(args[1]), "OnTriggerEnter", other);
                break;
            case "show":
                output.Write(Show());
                // Show only prints, so it steps no frame.
                return true;
            case "quit":
                Application.Quit();
                return true;
            default:
                return false;
        }
        // Every action that breaks out of the switch ends with exactly one frame.
        Engine.Frame();
        return true;
    }

    /// <summary>Runs what a user's action sets off; a script's exception is printed as Unity's console shows it.</summary>
    static void User(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            // The exception goes to Engine.log and the command carries on; Apply still steps its
            // frame.
            Engine.log(e);
        }
    }

    /// <summary>
    /// The pointer stays where hover put it: the object there gets OnMouseEnter, and OnMouseExit once
    /// it no longer covers the pointer (centred on x, from y upward, as big as lossyScale) or is gone.
    /// </summary>
    void SendMouseEvents()
    {
        // A destroyed pointed object is false under Unity's bool test, so it leaves hover like one
        // that moved away.
        var over = pointed && pointed.activeInHierarchy && Covers(pointed.transform, Input.mousePosition) ? pointed : null;
        // No change means nothing is sent, so enter and exit fire once per change.
        if (over == hovered) return;
        // The old object gets OnMouseExit before the new one gets OnMouseEnter.
        if (hovered) Engine.Send(hovered, "OnMouseExit");
        hovered = over;
        if (hovered) Engine.Send(hovered, "OnMouseEnter");
    }

    static bool Covers(Transform o, Vector3 pointer)
    {
        // The world box is centred on x and runs up from y. Position (0,0) and lossyScale (2,3)
        // give x from -1 to 1 and y from 0 to 3, turned into screen points. The pointer's z is
        // ignored.
        var low = Camera.main.WorldToScreenPoint(o.position - new Vector3(o.lossyScale.x / 2, 0));
        var high = Camera.main.WorldToScreenPoint(o.position + new Vector3(o.lossyScale.x / 2, o.lossyScale.y));
        return pointer.x >= low.x && pointer.x <= high.x && pointer.y >= low.y && pointer.y <= high.y;
    }

    bool Usable(Selectable control)
    {
        // Prints a note and returns false, and callers then skip the action.
        if (!control.interactable) output.WriteLine($"{control.name} is not interactable");
        return control.interactable;
    }

    void Focus(InputField input)
    {
        var previous = focused;
        focused = input;
        // Focusing the field that already has focus keeps it and activates it again; Focus(null)
        // only deactivates the previous field.
        if (previous && previous != input) previous.DeactivateInputField();
        input?.ActivateInputField();
    }

    T Control<T>(string address) where T : Component
    {
        // The wrong kind of object gives "address is no Button" and not a missing-member error.
        return Find(address).GetComponent<T>() ?? throw new HostError($"{address} is no {typeof(T).Name}");
    }

    /// <summary>
    /// Finds an active object by its address: names from the outside in, split by '/', each one
    /// looked for below the one before; "name#k" takes the k-th of several.
    /// </summary>
    public static GameObject Find(string address)
    {
        // While found is null the first part searches every active object; each later part
        // searches all descendants of the previous matches. Skip(1) drops the object's own
        // Transform, which GetComponentsInChildren lists first. Distinct removes a descendant
        // reached through two nested matches.
        IEnumerable<GameObject> found = null;
        foreach (var part in address.Split('/'))
        {
            var name = part.Split('#')[0];
            var within = found == null ? Engine.ActiveObjects() : found.SelectMany(o => o.GetComponentsInChildren<Transform>().Skip(1).Select(t => t.gameObject));
            var matches = within.Where(o => o.name == name).Distinct().ToList();
            if (part.Contains('#'))
            {
                var k = int.Parse(part.Split('#')[1]);
                // k counts in GetComponentsInChildren's depth-first order, the same order Address
                // numbers in. A k out of range leaves no match, so "no object" follows; a k that
                // isn't a number is a FormatException.
                matches = k >= 1 && k <= matches.Count ? new List<GameObject> { matches[k - 1] } : new List<GameObject>();
            }
            found = matches;
        }
        var list = found.ToList();
        if (list.Count == 0) throw new HostError($"no object {address}");
        // Ambiguity is an error and not a silent first pick.
        if (list.Count > 1) throw new HostError($"{address} names {list.Count} objects; say which, as in {address}#1");
        return list[0];
    }

    /// <summary>The shortest address that finds this object.</summary>
    public static string Address(GameObject o)
    {
        // A name unique among active objects is its own address.
        if (Engine.ActiveObjects().Count(x => x.name == o.name) == 1) return o.name;
        var parent = o.transform.parent?.gameObject;
        if (parent == null) return o.name;
        var prefix = Address(parent) + "/";
        // Numbering counts same-named objects among all the parent's descendants, not only direct
        // children, to match how Find counts k. The third of three KeyDefinition rows becomes
        // ".../KeyDefinition#3".
        var same = parent.GetComponentsInChildren<Transform>().Skip(1).Select(t => t.gameObject).Where(x => x.name == o.name).ToList();
        return prefix + o.name + (same.Count > 1 ? "#" + (same.IndexOf(o) + 1) : "");
    }

    /// <summary>The screen as text: the window, each shown control with its value, and the notes of each lane.</summary>
    public static string Show()
    {
        var text = new StringBuilder();
        text.AppendLine($"window {Screen.width}x{Screen.height}");
        var roots = Engine.ActiveObjects().Where(o => o.transform.parent == null);
        // Walks every active root's hierarchy depth-first and keeps only objects whose transform
        // is a RectTransform.
        foreach (var o in roots.SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject).Where(o => o.transform is RectTransform))
        {
            var line = Describe(o);
            var group = o.GetComponent<CanvasGroup>();
            // A faded CanvasGroup is printed even for objects Describe skips, as "panel address
            // alpha=0.5".
            if (group && group.alpha != 1) line = (line ?? "panel " + Address(o)) + $" alpha={group.alpha:0.##}";
            if (line != null) text.AppendLine(line);
        }
        // A Url that is the empty string prints as "(blank)".
        foreach (var browser in Engine.ActiveObjects().Select(o => o.GetComponent<ZenFulcrum.EmbeddedBrowser.Browser>()).Where(b => b))
            text.AppendLine($"browser {Address(browser.gameObject)} at {browser.transform.position}: {(browser.Url == "" ? "(blank)" : browser.Url)}");
        var input = UnityEngine.Object.FindObjectOfType<InputNoteLaneContainerScript>();
        // The input lanes print first and the training lanes after, each only when its container
        // exists.
        if (input) ShowLanes(text, input);
        var training = UnityEngine.Object.FindObjectOfType<TrainingNoteLaneContainerScript>();
        if (training) ShowLanes(text, training);
        return text.ToString();
    }

    static string Describe(GameObject o)
    {
        var address = Address(o);
        // A disabled Selectable adds " (disabled)" to whichever line it gets.
        var off = o.GetComponent<Selectable>() is Selectable s && !s.interactable ? " (disabled)" : "";
        // The first kind that matches wins: input, toggle, slider, layout panel, button, text,
        // then image panel.
        if (o.GetComponent<InputField>() is InputField input && input)
            return $"input {address}: \"{input.text}\"{(input.isFocused ? " (focused)" : "")}{off}";
        if (o.GetComponent<Toggle>() is Toggle toggle && toggle) return $"toggle {address}: {(toggle.isOn ? "on" : "off")}{off}";
        if (o.GetComponent<Slider>() is Slider slider && slider) return $"slider {address}: {slider.value}{off}";
        if (o.GetComponent<LayoutElement>() && o.transform is RectTransform rect)
            return $"panel {address} y={rect.position.y - rect.sizeDelta.y / 2:0} h={rect.sizeDelta.y:0}";
        if (o.GetComponent<Button>() is Button button && button) return $"button {address}{off}";
        // Newlines are escaped so each control stays on one output line.
        if (o.GetComponent<Text>() is Text label && label) return $"text {address}: \"{label.text.Replace("\n", "\\n")}\"";
        if (o.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI tmp && tmp) return $"text {address}: \"{tmp.text}\"";
        var image = o.GetComponent<Image>();
        // An Image counts as a panel only when it has children and its parent isn't a Selectable.
        if (image && o.transform.Cast<Transform>().Any() && !o.transform.parent.GetComponent<Selectable>())
            return $"panel {address}" + (image.color.a != 1 ? $" lit={image.color.a:0.##}" : "");
        return null;
    }

    /// <summary>Each lane's notes inside the lane panel, newest first: time, screen x of the centre and y of the bottom, height in pixels.</summary>
    static void ShowLanes(StringBuilder text, NoteLaneContainerScript container)
    {
        var panel = container.transform.parent.GetComponent<NoteLaneContainerParentScript>().laneContentPanel;
        // The panel's bottom and top are its centre minus and plus half its height in screen
        // pixels.
        float bottom = panel.position.y - panel.sizeDelta.y / 2, top = panel.position.y + panel.sizeDelta.y / 2;
        var camera = Camera.main;
        text.AppendLine($"lanes {container.name} (highSpeed {container.highSpeed.Value:0.##}, {container.noteShownSeconds.Value:0.##}s shown)");
        // laneAndSeparators is read by reflection: a list of dictionaries, each value having a
        // lane property.
        var groups = (System.Collections.IList)typeof(NoteLaneContainerScript)
            .GetField("laneAndSeparators", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(container);
        for (var i = 0; i < groups.Count; i++)
        {
            var lanes = (System.Collections.IDictionary)groups[i];
            // Several keys can share one lane object; their names are gathered so that lane prints
            // once, as "A/B".
            var shared = new Dictionary<GameObject, List<string>>();
            foreach (System.Collections.DictionaryEntry entry in lanes)
            {
                var lane = (GameObject)entry.Value.GetType().GetProperty("lane").GetValue(entry.Value);
                if (!shared.ContainsKey(lane)) shared[lane] = new List<string>();
                shared[lane].Add(entry.Key.ToString());
            }
            foreach (var (lane, names) in shared)
            {
                var notes = lane.transform.Cast<Transform>().Select(t => t.gameObject).Where(n => n && n.activeInHierarchy).Select(n =>
                {
                    var point = camera.WorldToScreenPoint(n.transform.position);
                    // World height divided by world units per pixel. orthographicSize 5 on a
                    // 700-pixel screen gives 10/700 units a pixel, so a lossyScale.y of 0.1 prints
                    // h=7.
                    var height = n.transform.lossyScale.y / (camera.orthographicSize * 2 / Screen.height);
                    var script = n.GetComponent<NoteScript>();
                    // Without a NoteScript, time comes from the note's local y over highSpeed.
                    var time = script ? script.time : n.transform.localPosition.y / container.highSpeed.Value;
                    var kind = n.name.Contains("Charge") ? "charge" : "note";
                    return (point.y, height, line: $"{kind} {time:0.00}s x={point.x:0} y={point.y:0} h={height:0.#} [{Address(n)}]");
                }).Where(n => n.y + n.height >= bottom && n.y <= top).OrderByDescending(n => n.y).ToList();
                // i is the group's index in laneAndSeparators; lanes with no visible note are left
                // out.
                if (notes.Count > 0) text.AppendLine($"  {i} {string.Join("/", names)}: " + string.Join("; ", notes.Select(n => n.line)));
            }
        }
        // Only the training container has bar lines; those inside the panel print from top to
        // bottom.
        var bars = container is TrainingNoteLaneContainerScript training
            ? training.barLineContainer.transform.Cast<Transform>().Select(t => camera.WorldToScreenPoint(t.position).y).Where(y => y >= bottom && y <= top).ToList()
            : new List<float>();
        if (bars.Count > 0) text.AppendLine($"  bar lines at y={string.Join(", ", bars.OrderByDescending(y => y).Select(y => y.ToString("0")))}");
    }
}
