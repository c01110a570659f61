/*
 * Builds the program's scene as a tree of GameObjects in code, fills each script's fields and
 * joins UI events to handlers with AddListener. Load marks Engine as loading, runs Build and only
 * then calls Engine.Load, so every reference is set before that step. Build makes the shared
 * objects first (camera, Config, Window, EventSystem and an inactive Prefabs holder), then the
 * main canvas with its config, key config, button and footer panels, then the training canvas and
 * a demo. Last it gives Canvas.willRenderCanvases the Layout method and runs it once, placing UI
 * rects by window size.
 */
using System.Reflection;
using Kirurobo;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;

/// <summary>
/// Builds the program's scene in code, as the Unity scene would hold it: every script on its object,
/// its fields wired, each control's event connected to its handler, and a layout of the UI rects
/// that follows the window's size. Missing art is a blank placeholder.
/// </summary>
public class SceneBuilder
{
    /// <summary>
    /// Pixel sizes: the button strip at the top, the footer at the bottom and the training lane's
    /// width. A 400x700 window leaves lanes 600 high starting at y=40.
    /// </summary>
    public const int BUTTONS_HEIGHT = 60, FOOTER_HEIGHT = 40, TRAINING_LANE_WIDTH = 400;
    /// <summary>
    /// Layout reads these three, so they must be set before it first runs.
    /// </summary>
    public GameObject canvas, trainingCanvas, noteLanePanel;

    /// <summary>Builds and loads the scene: Awake and OnEnable run, Start on the first frame.</summary>
    public static SceneBuilder Load()
    {
        // Engine is reset before any object is made, and loading is set before Build creates them.
        Engine.Reset();
        Engine.loading = true;
        var scene = new SceneBuilder();
        scene.Build();
        Engine.Load();
        return scene;
    }

    /// <summary>
    /// Finds an instance field by name on the runtime type, public or not. An unknown name leaves
    /// GetField null, so SetValue throws at build time.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    static GameObject Obj(string name, GameObject parent, params Type[] types)
    {
        var o = new GameObject(name, types);
        // Without a parent the object is a root.
        if (parent != null) o.transform.parent = parent.transform;
        return o;
    }

    /// <summary>
    /// RectTransform leads the list so the object is a UI rect, which Show and Layout look for.
    /// </summary>
    static GameObject Ui(string name, GameObject parent, params Type[] types) => Obj(name, parent, types.Prepend(typeof(RectTransform)).ToArray());

    static Text Label(string name, GameObject parent, string text)
    {
        var label = Ui(name, parent, typeof(Text)).GetComponent<Text>();
        label.text = text;
        return label;
    }

    static Button Button(string name, GameObject parent, UnityAction onClick)
    {
        var button = Ui(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
        // A null handler is for buttons whose script is added after the button and wired
        // separately.
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    static InputField Input(string name, GameObject parent, string text, params Type[] types)
    {
        // Image and InputField come before any extra script types.
        var input = Ui(name, parent, types.Prepend(typeof(InputField)).Prepend(typeof(Image)).ToArray()).GetComponent<InputField>();
        input.text = text;
        return input;
    }

    static Toggle Toggle(string name, GameObject parent, params Type[] types)
    {
        return Ui(name, parent, types.Prepend(typeof(Toggle)).Prepend(typeof(Image)).ToArray()).GetComponent<Toggle>();
    }

    /// <summary>
    /// Templates are children of the inactive Prefabs object, so they are never active in the
    /// hierarchy.
    /// </summary>
    static GameObject Prefab(string name, GameObject prefabs, params Type[] types) => Obj(name, prefabs, types);

    void Build()
    {
        Obj("Main Camera", null, typeof(Camera));
        var config = Obj("Config", null, typeof(ConfigScript), typeof(KeyConfigScript), typeof(TimeKeeperScript), typeof(InputHistoryScript),
            typeof(KeyInputScript), typeof(DirectInputControllerScript), typeof(TrainingConfig));
        var window = Obj("Window", null, typeof(UniWindowController), typeof(WindowSizeScript), typeof(WindowSizeEventScript));
        var eventSystem = Obj("EventSystem", null, typeof(ShowOnlyMoueOverScript));

        var prefabs = Obj("Prefabs", null);
        // Prefabs goes inactive before any template is made under it.
        prefabs.SetActive(false);
        // These local functions are passed to SetLanePrefabs for both lane containers, so both put
        // their templates under the same holder.
        GameObject Note(string name) => Prefab(name, prefabs, typeof(SpriteRenderer), typeof(NoteScript));
        GameObject ChargeNote(string name) => Prefab(name, prefabs, typeof(SpriteRenderer), typeof(ChargeNoteScript));

        canvas = Ui("Canvas", null);
        // NoteLanePanel's direct children get the same rect as the panel itself in Layout.
        noteLanePanel = Ui("NoteLanePanel", canvas, typeof(Image));
        var laneSeparatorPanel = Ui("LaneSeparatorPanel", noteLanePanel, typeof(CanvasGroup));
        var noteOutlinePanel = Ui("NoteOutlinePanel", noteLanePanel, typeof(CanvasGroup));
        var guideLine = Ui("GuideLine", noteLanePanel, typeof(CanvasGroup));

        var inputParent = Obj("InputNoteLaneContainerParent", null, typeof(SpriteRenderer), typeof(NoteLaneContainerParentScript));
        // ShowLanes reads this panel as the visible lane area.
        inputParent.GetComponent<NoteLaneContainerParentScript>().laneContentPanel = (RectTransform)noteLanePanel.transform;
        var inputLanes = Obj("InputNoteLaneContainer", inputParent, typeof(InputNoteLaneContainerScript)).GetComponent<InputNoteLaneContainerScript>();
        SetLanePrefabs(inputLanes, prefabs, Note, ChargeNote, laneSeparatorPanel);
        inputLanes.noteOutlinePanel = noteOutlinePanel;

        // The config panel's scripts start before the config button hides the panel.
        var configPanel = Ui("ConfigPanel", canvas, typeof(Image), typeof(ConfigPanelScript));
        // A sibling of ConfigPanel on the canvas, not a child of it.
        var keyConfigPanel = Ui("KeyConfigPanel", canvas, typeof(Image));
        var playSide = Ui("PlaySide", configPanel, typeof(ToggleGroup), typeof(PlaySideScript));
        var playSideScript = playSide.GetComponent<PlaySideScript>();
        // One ToggleGroup holds all three side toggles.
        playSideScript.toggleGroup = playSide.GetComponent<ToggleGroup>();
        foreach (var side in new[] { "1P", "2P", "DP" })
        {
            var toggle = Toggle("PlaySide" + side, playSide);
            Label("Label", toggle.gameObject, side);
            toggle.group = playSideScript.toggleGroup;
            // Runs on every value change. Switching from 1P to 2P turns one toggle off and another
            // on, so onClick runs twice.
            toggle.onValueChanged.AddListener(_ => playSideScript.onClick());
        }

        var greenWhite = Ui("GreenWhiteNum", configPanel, typeof(GreenWhiteNumScript)).GetComponent<GreenWhiteNumScript>();
        greenWhite.greenNumInput = Input("GreenNum", configPanel, "300");
        greenWhite.whiteNumInput = Input("WhiteNum", configPanel, "100");
        // These fields react only when editing ends, not on each character.
        greenWhite.greenNumInput.onEndEdit.AddListener(_ => greenWhite.OnChangeGreenNum());
        greenWhite.whiteNumInput.onEndEdit.AddListener(_ => greenWhite.OnChangeWhiteNum());

        var chargeTime = Ui("MinChargeTime", configPanel, typeof(MinChargeTimeScript)).GetComponent<MinChargeTimeScript>();
        chargeTime.keyChargeTimeInput = Input("KeyChargeTime", configPanel, "200");
        chargeTime.scratchChargeTimeInput = Input("ScratchChargeTime", configPanel, "500");
        // Each charge-time field calls its own handler when editing ends.
        chargeTime.keyChargeTimeInput.onEndEdit.AddListener(_ => chargeTime.OnKeyTimeChange());
        chargeTime.scratchChargeTimeInput.onEndEdit.AddListener(_ => chargeTime.OnScratchTimeChange());

        var buttons = Ui("Buttons", canvas, typeof(Image), typeof(CanvasGroup));
        var footer = Ui("Footer", canvas, typeof(Image), typeof(CanvasGroup));
        var transparentToggle = Toggle("TransparentToggle", configPanel, typeof(TransparentScript));
        var transparent = transparentToggle.GetComponent<TransparentScript>();
        // TransparentScript gets the four canvas groups, the event system object and the input
        // lane parent.
        transparent.noteOutlinePanel = noteOutlinePanel.GetComponent<CanvasGroup>();
        transparent.laneSeparatorPanel = laneSeparatorPanel.GetComponent<CanvasGroup>();
        transparent.footerPanel = footer.GetComponent<CanvasGroup>();
        transparent.buttonGroupPanel = buttons.GetComponent<CanvasGroup>();
        transparent.eventObject = eventSystem;
        transparent.noteLaneContainerParent = inputParent;
        transparentToggle.onValueChanged.AddListener(_ => transparent.OnChange());

        var guideLineToggle = Toggle("GuideLineToggle", configPanel, typeof(GuideLineScript));
        guideLineToggle.GetComponent<GuideLineScript>().guideLine = guideLine.GetComponent<CanvasGroup>();
        // The guide line's canvas group is the one the toggle's script is given.
        guideLineToggle.onValueChanged.AddListener(_ => guideLineToggle.GetComponent<GuideLineScript>().OnChange());

        var laneWidth = Input("LaneWidth", configPanel, "400");
        var laneHeight = Input("LaneHeight", configPanel, "700");
        var autoToggle = Toggle("LaneSizeAutoToggle", configPanel, typeof(LaneSizeAutoCalcScript));
        var auto = autoToggle.GetComponent<LaneSizeAutoCalcScript>();
        // The auto-size script reads the same white number field as GreenWhiteNum.
        auto.whiteNumInput = greenWhite.whiteNumInput;
        auto.widthInput = laneWidth;
        auto.heightInput = laneHeight;
        autoToggle.onValueChanged.AddListener(_ => auto.OnChange());

        var windowSize = window.GetComponent<WindowSizeScript>();
        // LaneWidth and LaneHeight start at 400 and 700 and are shared by the auto-size and
        // window-size scripts.
        windowSize.widthInputField = laneWidth;
        windowSize.heightInputField = laneHeight;
        windowSize.footerRect = (RectTransform)footer.transform;
        windowSize.buttonsRect = (RectTransform)buttons.transform;
        // Ending an edit in either field calls windowSize.OnChange.
        laneWidth.onEndEdit.AddListener(_ => windowSize.OnChange());
        laneHeight.onEndEdit.AddListener(_ => windowSize.OnChange());
        var windowEvent = window.GetComponent<WindowSizeEventScript>();
        windowEvent.windowSizeScript = windowSize;
        windowEvent.controller = window.GetComponent<UniWindowController>();
        windowEvent.canvasRectTransform = (RectTransform)canvas.transform;

        var interval = Ui("UpdateInterval", configPanel, typeof(Slider), typeof(UpdateIntervalScript));
        var slider = interval.GetComponent<Slider>();
        // The slider runs from 1 to 50.
        slider.minValue = 1;
        slider.maxValue = 50;
        var intervalScript = interval.GetComponent<UpdateIntervalScript>();
        intervalScript.updateIntervalSlider = slider;
        // The label starts empty.
        intervalScript.updateIntervalText = Label("UpdateIntervalText", configPanel, "");
        slider.onValueChanged.AddListener(_ => intervalScript.OnChange());

        var keyConfigButton = Button("KeyConfigButton", configPanel, null);
        // The script is added after the button exists, so its listener is added in a separate
        // step.
        var keyConfigButtonScript = keyConfigButton.gameObject.AddComponent<KeyConfigButtonScript>();
        keyConfigButtonScript.keyConfigPanel = keyConfigPanel;
        keyConfigButton.onClick.AddListener(keyConfigButtonScript.OnClick);

        // Key config: per controller one "KeyDefinitions" whose "KeyDefinition" rows follow the lanes
        // of its LaneKeyMap, three "KeyConfigInput" slots a row.
        var keyConfig = keyConfigPanel.AddComponent<KeyConfigPanelScript>();
        // Each of Left and Right gets one row per entry in AvailableLane.LANES with three inputs,
        // so n lanes give 3n KeyConfigInput fields a side.
        foreach (var part in new[] { "Left", "Right" })
        {
            var panel = Ui(part, keyConfigPanel);
            var definitions = Ui("KeyDefinitions", panel);
            foreach (var lane in AvailableLane.LANES)
            {
                var row = Ui("KeyDefinition", definitions);
                Label("Lane", row, lane.ToString());
                for (var i = 0; i < 3; i++) Input("KeyConfigInput", row, "");
            }
            // Set names the panel field the key config script receives.
            Set(keyConfig, part == "Left" ? "leftPanel" : "rightPanel", panel);
        }
        Button("KeyConfigClose", keyConfigPanel, keyConfig.OnClose);
        // The panel goes inactive only after all its children are built.
        keyConfigPanel.SetActive(false);

        // The button's script is given the panels and the button strip's canvas group it works on.
        var configButton = Button("ConfigButton", buttons, null).gameObject.AddComponent<ConfigButtonScript>();
        configButton.configPanel = configPanel;
        configButton.keyConfigPanel = keyConfigPanel;
        configButton.buttonsPanel = buttons.GetComponent<CanvasGroup>();
        configButton.GetComponent<Button>().onClick.AddListener(configButton.OnButtonClick);
        var playPause = Button("PlayPauseButton", buttons, null).gameObject.AddComponent<PlayPauseButtonScript>();
        Label("Text", playPause.gameObject, "Pause");
        playPause.GetComponent<Button>().onClick.AddListener(playPause.OnClick);
        var trainingToggle = Toggle("TrainingToggle", buttons, typeof(TrainingScript));
        // The toggle's script is looked up inside the listener, each time it fires.
        trainingToggle.onValueChanged.AddListener(_ => trainingToggle.GetComponent<TrainingScript>().OnChange());
        var link = Button("LinkButton", buttons, null).gameObject.AddComponent<HyperlinkScript>();
        link.url = "https://example.com/";
        link.GetComponent<Button>().onClick.AddListener(link.OnClick);
        var close = Button("CloseButton", buttons, null).gameObject.AddComponent<CloseButtonScript>();
        // The close button's listener is OnClickClose.
        close.GetComponent<Button>().onClick.AddListener(close.OnClickClose);
        Ui("Title", buttons, typeof(TextMeshProUGUI), typeof(TitleTextScript));

        var timeBar = Ui("TimeBar", footer, typeof(CanvasGroup));
        // The time bar's canvas group goes to the script on EventSystem.
        eventSystem.GetComponent<ShowOnlyMoueOverScript>().timeBarCanvas = timeBar.GetComponent<CanvasGroup>();
        // Knob is a child of Bar, which Layout places as a 10-pixel strip at the right edge.
        var knob = Ui("Knob", Ui("Bar", timeBar, typeof(Image)), typeof(Image), typeof(TimeBarKnobScript)).GetComponent<TimeBarKnobScript>();
        knob.currentTimeText = Label("CurrentTime", timeBar, "");
        knob.lastTimeText = Label("LastTime", timeBar, "");
        knob.laneContentPanel = noteLanePanel;
        var countPanel = Ui("InputCountPanel", footer, typeof(InputCountPanelScript)).GetComponent<InputCountPanelScript>();
        foreach (var side in new[] { 0, 1 })
        {
            var panel = Ui(side == 0 ? "1P" : "2P", countPanel.gameObject);
            foreach (var lane in AvailableLane.LANES)
            {
                var counter = Ui(lane.ToString(), panel, typeof(Image), typeof(InputStateScript));
                // Each counter's side is 0 for 1P and 1 for 2P.
                Set(counter.GetComponent<InputStateScript>(), "side", side);
                Label("Count", counter, "0");
            }
            // Set assigns the side's panel to the count panel's field.
            Set(countPanel, side == 0 ? "panel1P" : "panel2P", panel);
        }
        Label("TooltipText", Ui("Tooltip", canvas, typeof(Image)), "");

        // Training is built before Layout is set or run, because Layout reads trainingCanvas and
        // would fail on null.
        BuildTraining(prefabs, Note, ChargeNote, noteOutlinePanel, greenWhite.greenNumInput);
        trainingToggle.GetComponent<TrainingScript>().trainingCanvas = trainingCanvas;
        BuildDemo();
        Canvas.willRenderCanvases = Layout;
        Layout();
        // The program starts live: the knob stands at the bar's live end, where resuming puts it.
        knob.transform.localPosition = new Vector3(0, -((RectTransform)knob.transform.parent).sizeDelta.y);
    }

    /// <summary>
    /// Each call makes its own templates under Prefabs, so the two containers never share one.
    /// </summary>
    static void SetLanePrefabs(NoteLaneContainerScript lanes, GameObject prefabs, Func<string, GameObject> note,
        Func<string, GameObject> chargeNote, GameObject separatorPanel)
    {
        lanes.whiteNote = note("WhiteNote");
        lanes.whiteChargeNote = chargeNote("WhiteChargeNote");
        lanes.blackNote = note("BlackNote");
        lanes.blackChargeNote = chargeNote("BlackChargeNote");
        lanes.scratch1Note = note("Scratch1Note");
        lanes.scratch1ChargeNote = chargeNote("Scratch1ChargeNote");
        lanes.scratch2Note = note("Scratch2Note");
        lanes.scratch2ChargeNote = chargeNote("Scratch2ChargeNote");
        lanes.noteLane = Prefab("NoteLane", prefabs, typeof(SpriteRenderer));
        lanes.laneSeparator = Prefab("LaneSeparator", prefabs, typeof(RectTransform), typeof(Image));
        lanes.noteOutline = Prefab("NoteOutline", prefabs, typeof(RectTransform), typeof(Image));
        lanes.noteOutline2 = Prefab("NoteOutline2", prefabs, typeof(RectTransform), typeof(Image));
        lanes.laneSeparatorPanel = separatorPanel;
    }

    void BuildTraining(GameObject prefabs, Func<string, GameObject> note, Func<string, GameObject> chargeNote, GameObject noteOutlinePanel, InputField greenNum)
    {
        trainingCanvas = Ui("TrainingCanvas", null);
        // The time bar comes first: it follows the training lane before the browser script stops it.
        var timeBar = Ui("TrainingTimeBar", trainingCanvas);
        var knob = Ui("TrainingKnob", Ui("TrainingBar", timeBar, typeof(Image)), typeof(Image), typeof(TrainingTimeBarKnobScript))
            .GetComponent<TrainingTimeBarKnobScript>();
        // The training knob gets the outline canvas group and the labels it fills.
        knob.noteOutlinePanel = noteOutlinePanel.GetComponent<CanvasGroup>();
        knob.currentTimeText = Label("TrainingCurrentTime", timeBar, "");
        knob.lastTimeText = Label("TrainingLastTime", timeBar, "");
        knob.currentMeasureText = Label("CurrentMeasure", timeBar, "");
        knob.measureText = Label("Measure", timeBar, "");
        knob.currentRepeatText = Label("CurrentRepeat", timeBar, "");
        knob.repeatText = Label("Repeat", timeBar, "");
        // The training knob takes the same lane panel as the main knob.
        knob.laneContentPanel = noteLanePanel;
        // Browser and BrowserScript sit on one object.
        var browser = Ui("Browser", trainingCanvas, typeof(Browser), typeof(BrowserScript)).GetComponent<BrowserScript>();
        browser.noteOutlinePanel = noteOutlinePanel.GetComponent<CanvasGroup>();
        browser.browserBackgroundPanel = Ui("BrowserBackground", trainingCanvas, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        // The background starts invisible, so Show lists it with alpha=0.
        browser.browserBackgroundPanel.alpha = 0;
        browser.urlInputField = Input("UrlInput", trainingCanvas, "");
        // The URL field isn't interactable: Show marks it disabled and type refuses it.
        browser.urlInputField.interactable = false;
        Button("Back", trainingCanvas, browser.OnBackClick);
        Button("Forward", trainingCanvas, browser.OnForwardClick);
        browser.startButton = Button("Start", trainingCanvas, browser.OnStartClick);
        browser.stopButton = Button("Stop", trainingCanvas, browser.OnStopClick);
        browser.replayButton = Button("Replay", trainingCanvas, browser.OnReplayClick);

        // Each numeric field gets a script that points back at it and handles its end of editing.
        var repeat = Input("RepeatCount", trainingCanvas, "1", typeof(RepeatCountScript));
        browser.repeatCountScript = repeat.GetComponent<RepeatCountScript>();
        browser.repeatCountScript.input = repeat;
        repeat.onEndEdit.AddListener(_ => browser.repeatCountScript.OnChangeRepeatCount());
        var bpm = Input("Bpm", trainingCanvas, "150", typeof(BpmScript));
        browser.bpmScript = bpm.GetComponent<BpmScript>();
        browser.bpmScript.input = bpm;
        bpm.onEndEdit.AddListener(_ => browser.bpmScript.OnChangeBpm());
        var judge = Input("JudgeAdjust", trainingCanvas, "0", typeof(JudgeAdjustScript));
        var judgeScript = judge.GetComponent<JudgeAdjustScript>();
        judgeScript.input = judge;
        // The judge field reacts to every change and again when editing ends.
        judge.onValueChanged.AddListener(_ => judgeScript.OnChange());
        judge.onEndEdit.AddListener(_ => judgeScript.OnEndEdit());
        var sudden = Input("Sudden", trainingCanvas, "0", typeof(TrainingGreenWhiteNumScript));
        var suddenScript = sudden.GetComponent<TrainingGreenWhiteNumScript>();
        suddenScript.whiteNumInput = sudden;
        // SUDDEN+ reads the main config's GreenNum field as its green number.
        suddenScript.greenNumInput = greenNum;
        // Layout sizes this SuddenPanel from its LayoutElement.
        suddenScript.suddenPanelElement = Ui("SuddenPanel", trainingCanvas, typeof(LayoutElement)).GetComponent<LayoutElement>();
        sudden.onEndEdit.AddListener(_ => suddenScript.OnChangeWhiteNum());

        var attention = Ui("AttentionPanel", trainingCanvas, typeof(Image), typeof(AttentionScript)).GetComponent<AttentionScript>();
        attention.attentionPanel = attention.gameObject;
        Label("AttentionText", attention.gameObject, "Charts are read from the chart site's score pages.");
        Button("Ok", attention.gameObject, attention.OnOkClick);
        browser.errorCanvas = Ui("ErrorCanvas", trainingCanvas, typeof(Image));
        browser.errorMessage = Label("ErrorMessage", browser.errorCanvas, "");
        // The error canvas starts hidden.
        browser.errorCanvas.SetActive(false);
        Ui("CountDown", trainingCanvas, typeof(Text), typeof(CountDownScript));

        var separators = Ui("TrainingLaneSeparatorPanel", trainingCanvas, typeof(CanvasGroup));
        var parent = Obj("TrainingNoteLaneContainerParent", trainingCanvas, typeof(NoteLaneContainerParentScript));
        // Training lanes use the same lane panel as the input lanes, with a separator panel of
        // their own.
        parent.GetComponent<NoteLaneContainerParentScript>().laneContentPanel = (RectTransform)noteLanePanel.transform;
        var lanes = Obj("TrainingNoteLaneContainer", parent, typeof(TrainingNoteLaneContainerScript)).GetComponent<TrainingNoteLaneContainerScript>();
        SetLanePrefabs(lanes, prefabs, note, chargeNote, separators);
        lanes.barLine = Prefab("BarLine", prefabs, typeof(SpriteRenderer), typeof(BarLineScript));
        lanes.lastBarLine = Prefab("LastBarLine", prefabs, typeof(SpriteRenderer), typeof(BarLineScript));
        // ShowLanes reads bar line positions from this container's children.
        lanes.barLineContainer = Obj("BarLineContainer", lanes.gameObject);

        // While this canvas is inactive, Layout gives the lanes the full width.
        trainingCanvas.SetActive(false);
    }

    /// <summary>The browser asset's demo: a timer that a player walks into, and a browser that spawns balls.</summary>
    void BuildDemo()
    {
        var demo = Obj("Demo", null);
        var spawner = Obj("DemoBrowser", demo, typeof(Browser), typeof(BallBrowserSpawner)).GetComponent<BallBrowserSpawner>();
        spawner.spawnPosition = Obj("DemoSpawn", demo).transform;
        spawner.spawnPosition.position = new Vector3(0, 2, 0);
        spawner.size = 0.5f;
        // The timer runs one action after a delay of 1, setting the demo browser's Url.
        var timer = Obj("DemoTimer", demo, typeof(Collider), typeof(ActionTimer)).GetComponent<ActionTimer>();
        var open = new UnityEvent();
        open.AddListener(() => spawner.GetComponent<Browser>().Url = "https://demo.example/");
        timer.thingsToDo = new[] { new ActionTimer.TimedAction { delay = 1, action = open } };
        // Player has a collider so "trigger DemoTimer Player" can hand it to the timer.
        Obj("Player", demo, typeof(Collider), typeof(PlayerInventory));
        Obj("Crate", demo, typeof(Collider));
    }

    /// <summary>Lays out the UI rects for the window's size, as the canvas anchors would.</summary>
    void Layout()
    {
        float w = Screen.width, h = Screen.height;
        // With training active the lanes take the rightmost 400 pixels: a 1000-wide window starts
        // them at x=600.
        var lanesLeft = trainingCanvas.activeSelf ? w - TRAINING_LANE_WIDTH : 0;
        void Place(GameObject o, float x, float y, float width, float height)
        {
            var rect = (RectTransform)o.transform;
            // x and y name the bottom-left corner; position is stored at the centre.
            rect.position = new Vector3(x + width / 2, y + height / 2);
            rect.sizeDelta = new Vector2(width, height);
        }
        Place(canvas, 0, 0, w, h);
        Place(trainingCanvas, 0, 0, w, h);
        var laneHeight = h - BUTTONS_HEIGHT - FOOTER_HEIGHT;
        // The button strip runs along the top of the window.
        Place(canvas.transform.Cast<Transform>().First(t => t.name == "Buttons").gameObject, 0, h - BUTTONS_HEIGHT, w, BUTTONS_HEIGHT);
        Place(canvas.transform.Cast<Transform>().First(t => t.name == "Footer").gameObject, 0, 0, w, FOOTER_HEIGHT);
        // The lane panel and each of its direct children get the same rect.
        foreach (var panel in new[] { noteLanePanel }.Concat(noteLanePanel.transform.Cast<Transform>().Select(t => t.gameObject)))
            Place(panel, lanesLeft, FOOTER_HEIGHT, w - lanesLeft, laneHeight);
        // Only bars that GameObject.Find returns are placed, as a 10-pixel strip at the right
        // edge.
        foreach (var bar in new[] { "Bar", "TrainingBar" }.Select(GameObject.Find).Where(b => b))
            Place(bar, w - 10, FOOTER_HEIGHT, 10, laneHeight);
        // SUDDEN+ shares a vertical layout with the lanes: flexible heights fh and 1, the panel on top.
        if (GameObject.Find("SuddenPanel") is GameObject sudden && sudden)
        {
            // A negative flexibleHeight counts as 0. With fh=1 and lanes 600 high the panel starts
            // at y=340 and is 300 high; with fh=0 it is 0 high at the top.
            var fh = Math.Max(0, sudden.GetComponent<LayoutElement>().flexibleHeight);
            Place(sudden, lanesLeft, FOOTER_HEIGHT + laneHeight / (1 + fh), w - lanesLeft, laneHeight * fh / (1 + fh));
        }
    }
}
