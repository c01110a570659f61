/*
 * Drives a practice session from a chart page in an embedded browser. The browser is kept on
 * TEXTAGE_URL, and whenever a page matching SCORE_URL_REGEXP loads, an injected script reads its
 * BPM. On Start the same script turns the page into a Score. DrawNotes converts that Score to
 * seconds and feeds notes and bar lines to the training lane once per repeat, while recording bar
 * and repeat boundaries. GetMeasures and GetRepeats later look up those boundaries. Reactive flags
 * for playing, replaying, score page and played-once decide which buttons are enabled.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using ZenFulcrum.EmbeddedBrowser;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine.Networking;
using UniRx;

public class BrowserScript : MonoBehaviour
{
    /// <summary>
    /// Mirrors the JSON built by ANALYSE_NOTES_SCRIPT. Positions are in page pixels, not seconds.
    /// notes maps a position string to a lane-string-to-value map, where the value is 0 for a
    /// normal note and a hold length for a charge note. bars holds each measure's start position,
    /// and fullLength is the summed height of every measure.
    /// </summary>
    [Serializable]
    public class Score
    {
        public Dictionary<string, Dictionary<string, int>> notes;
        public List<float> bars;
        public float bpm;
        public int highSpeed;
        public float fullLength;
    }

    [Serializable]
    public class StatusResponse
    {
        public bool status;
        public string message;
    }

    /// <summary>
    /// Fetched once by CheckStatus. A true status field in the reply shows its message on the error
    /// canvas.
    /// </summary>
    private static readonly String STATUS_JSON = "https://status.example/files/iidx_trainer.json";
    private static readonly String TEXTAGE_URL = "https://textage.cc";
    /// <summary>
    /// Unanchored, so it matches anywhere in the URL: a score path under TEXTAGE_URL whose query
    /// starts with a digit followed by a letter.
    /// </summary>
    private static readonly Regex SCORE_URL_REGEXP = new Regex(TEXTAGE_URL + "/score/\\d+.*\\?\\d[a-zA-Z]", RegexOptions.Compiled);
    /// <summary>
    /// Added to playEndTime so automatic stopping happens half a second after the last repeat's
    /// notes.
    /// </summary>
    private static readonly float endOffsetSeconds = 0.5f;

    public RepeatCountScript repeatCountScript;
    public BpmScript bpmScript;
    public CanvasGroup noteOutlinePanel;
    public CanvasGroup browserBackgroundPanel;
    public GameObject errorCanvas;
    public Text errorMessage;
    public int repeatCount
    {
        get { return repeatCountScript.repeatCount; }
    }
    public int barCount
    {
        // Valid only after LoadCurrentScore has set currentScore.
        get { return currentScore.bars.Count; }
    }
    public InputField urlInputField;
    private ReactiveProperty<String> currentUrl = new ReactiveProperty<String>("");
    public ReactiveProperty<bool> isPlaying = new ReactiveProperty<bool>(false);
    private ReactiveProperty<bool> isReplaying = new ReactiveProperty<bool>(false);
    private ReactiveProperty<bool> isScorePageUrl = new ReactiveProperty<bool>(false);
    /// <summary>
    /// Becomes true the first time isPlaying turns true and then stays true, which enables Replay.
    /// </summary>
    private ReactiveProperty<bool> isPlayed = new ReactiveProperty<bool>(false);
    public readonly ReactiveProperty<bool> isAttentionOk = new ReactiveProperty<bool>(false);

    private Browser browser;
    private TrainingNoteLaneContainerScript trainingNoteLaneContainerScript;
    private InputNoteLaneContainerScript inputNoteLaneContainerScript;
    private CountDownScript countDownScript;
    protected ConfigScript configScript;
    private TimeKeeperScript timeKeeperScript;
    /// <summary>
    /// Seconds per page pixel, set in LoadCurrentScore and used for every conversion in DrawNotes
    /// and SetPlayTime.
    /// </summary>
    private float timeRatio = 1f;
    /// <summary>
    /// Both lists hold times in seconds from play start and end with a +infinity sentinel, so
    /// FindIndex always finds an element. repeats also starts with 0.
    /// </summary>
    private List<float> repeats = new List<float>();
    private List<float> measures = new List<float>();
    public float playStartTime;
    public float playEndTime;
    public Button startButton;
    public Button stopButton;
    public Button replayButton;
    private Score currentScore;

    /// <summary>
    /// Run in the page to build the Score JSON. The play side comes from the first query character,
    /// and the high speed from digits after "=", defaulting to 8. Measure divs are read
    /// bottom-to-top, and heights are summed into offset. A normal note's position is offset +
    /// height − (top + 4 + 1): height 100, offset 200, top 50 gives 245. Lanes map from left: on
    /// 1P, left ≤ 2 is lane 0 and left 50 is lane ceil(14/14) = 1. A tall image starts a hold in
    /// its lane, and a later normal note in that lane closes it, adding 2.
    /// </summary>
    private string ANALYSE_NOTES_SCRIPT = @"
(() => {
  var playSide = location.search.substr(1, 1) === '1' ? '1P' : '2P';
  var highSpeed = location.search.match(/=(\d*)/) ? parseInt(location.search.match(/=(\d*)/)[1]) : 8;
  var divs = [
    ...document.querySelectorAll('body > table > tbody > tr > td'),
  ].flatMap((d) => [...d.querySelectorAll('div')].reverse());
  var analyseNotes = (containers) => {
    var context = { notes: {}, cn: {}, bars: [], bpm: null };
    var offset = 0;
    containers.forEach((container, i) => {
      var containerHeight = parseInt(container.style.height);
      analyseNote(container, containerHeight, offset, context);
      context.bars.push(offset);
      offset += containerHeight;
    });
    context.fullLength = offset;
    return context;
  };
  var getLane = (note) => {
    if (playSide == '1P') {
      return parseInt(note.style.left) <= 2
        ? 0
        : Math.ceil((parseInt(note.style.left) - 36) / (13 + 1));
    }

    const lane = Math.ceil((parseInt(note.style.left)) / (13 + 1)) + 1;
    return lane >= 8 ? 0 : lane;
  };
  var analyseNote = (container, containerHeight, offset, context) =>
  {
    var changeBpmLine = container.querySelector(`*[src$='t.gif']`);
    if (changeBpmLine && context.bpm === null) {
      context.bpm = parseInt(changeBpmLine.nextElementSibling.innerText)
    }
    var noteHeight = 4;
    [...container.querySelectorAll('img')]
      .sort((n1, n2) =>
      {
        const n1Pos = parseInt(n1.style.top) + n1.height;
        const n2Pos = parseInt(n2.style.top) + n2.height;
        if (n1Pos !== n2Pos)
        {
          return n2Pos - n1Pos;
        }
        return n1.height - n2.height;
      })
      .forEach((note) =>
      {
        if(note.src.endsWith('x1.gif') || note.src.endsWith('x2.gif') || note.src.endsWith('t.gif')) {
          // HS指定した時の小節線,BPM変更線を無視
          return;
        }
        const isCn = note.height !== 4;
        const time = isCn
          ? offset + (containerHeight - (parseInt(note.style.top) + note.height + 1))
          : offset + (containerHeight - (parseInt(note.style.top) + noteHeight + 1));
        const lane = getLane(note);
        if (isCn)
        {
          if (context.cn.hasOwnProperty(lane))
          {
            const cn = context.cn[lane];
            context.notes[cn.time][lane] += note.height;
            return;
          }
          context.cn[lane] = { time: time };
          if (context.notes[time] === undefined) context.notes[time] = { };
          context.notes[time][lane] = note.height;
          return;
        }
        if (context.cn.hasOwnProperty(lane))
        {
          const cn = context.cn[lane];
          context.notes[cn.time][lane] += noteHeight / 2;
          delete context.cn[lane];
          return;
        }
        if (context.notes[time] === undefined) context.notes[time] = { };
        context.notes[time][lane] = 0;
      });
  };
  var analysed = analyseNotes(divs.slice(0, 1000));
  return JSON.stringify({
    notes: analysed.notes,
    bars: analysed.bars,
    bpm: analysed.bpm || (/bpm:(\d+)/g).exec(document.querySelector('nobr').innerText)[1],
    fullLength: analysed.fullLength,
    highSpeed: highSpeed,
  });
})()
  ";

  // Start is called before the first frame update
  void Start()
    {
        browser = GetComponent<Browser>();
        trainingNoteLaneContainerScript = FindObjectOfType<TrainingNoteLaneContainerScript>();
        countDownScript = FindObjectOfType<CountDownScript>();
        inputNoteLaneContainerScript = FindObjectOfType<InputNoteLaneContainerScript>();
        timeKeeperScript = FindObjectOfType<TimeKeeperScript>();
        configScript = FindObjectOfType<ConfigScript>();

        // Runs alongside the rest of setup. Its result only affects the error canvas.
        StartCoroutine(CheckStatus());

        // Keeps navigation inside TEXTAGE_URL. Any other URL is sent back there, unless the user
        // is typing in the URL field or the URL is still empty.
        browser.onNavStateChange += () => {
            if (browser.IsLoaded)
            {
                browserBackgroundPanel.alpha = 1f;
            }
            if (urlInputField.isFocused || browser.Url == "")
            {
                return;
            }

            if (browser.Url.StartsWith(TEXTAGE_URL))
            {
                return;
            }

            browser.Url = TEXTAGE_URL;
        };
        // Score pages copy their URL into the input field and load the BPM. Other pages only clear
        // isScorePageUrl, which keeps Start disabled.
        browser.onLoad += (JSONNode jsonNode) =>
        {
            this.currentUrl.Value = browser.Url;
            if (SCORE_URL_REGEXP.IsMatch(browser.Url))
            {
                urlInputField.text = browser.Url;
                StartCoroutine(LoadBpm());
                this.isScorePageUrl.Value = true;
            }
            else
            {
                this.isScorePageUrl.Value = false;
            }
        };
        // A URL typed by the user is loaded directly; the nav-state handler then redirects it if
        // it leaves TEXTAGE_URL.
        urlInputField.onEndEdit.AddListener((v) =>
        {
            browser.Url = urlInputField.text;
        });

        // Stops automatically once the training lane's start time passes the play length set by
        // SetPlayTime.
        trainingNoteLaneContainerScript.currentStartTime.Subscribe((currentStartTime) =>
        {
            if (currentStartTime > playEndTime - playStartTime)
            {
                Stop();
            }
        });
        inputNoteLaneContainerScript.SetTransparent(true);

        this.currentUrl.Subscribe((url) =>
        {
            this.isScorePageUrl.Value = SCORE_URL_REGEXP.IsMatch(url);
        });

        this.isPlaying.CombineLatest(this.isReplaying, (isPlaying, isReplaying) => isPlaying || isReplaying)
            .Subscribe(isStopButtonEnabled =>
            {
                stopButton.interactable = isStopButtonEnabled;
            });
        this.isScorePageUrl.CombineLatest(this.isPlaying, this.isReplaying, (isScorePageUrl, isPlaying, isReplaying) => isScorePageUrl && !isPlaying && !isReplaying)
            .Subscribe(isStartButtonEnabled =>
            {
                startButton.interactable = isStartButtonEnabled;
            });
        // FirstOrDefault passes only the first true value, so isPlayed flips once and never
        // returns to false.
        this.isPlaying.FirstOrDefault(isPlaying => isPlaying).Subscribe(isPlayed =>
        {
            this.isPlayed.Value = isPlayed;
        });
        this.isPlayed.CombineLatest(this.isPlaying, this.isReplaying, (isPlayed, isPlaying, isReplaying) => isPlayed && !isPlaying && !isReplaying)
            .Subscribe(isReplayButtonEnabled =>
            {
                replayButton.interactable = isReplayButtonEnabled;
            });
        // The note outline is hidden while playing and half visible otherwise.
        this.isPlaying.Subscribe(isPlaying =>
                {
                    noteOutlinePanel.alpha = isPlaying ? 0f : 0.5f;
                });
        // The skip ignores the initial value. Each later change toggles the URL field and reloads
        // TEXTAGE_URL.
        this.isAttentionOk.SkipLatestValueOnSubscribe().Subscribe(isAttentionOk =>
        {
            urlInputField.interactable = isAttentionOk;
            browser.Url = TEXTAGE_URL;
        });
    }

    IEnumerator CheckStatus()
    {
        UnityWebRequest request = UnityWebRequest.Get(STATUS_JSON);
        yield return request.SendWebRequest();


        // On a network or HTTP failure, the error text and the status URL are shown. Otherwise
        // only a reply whose status field is true opens the error canvas.
        if (request.isHttpError || request.isNetworkError)
        {
            errorCanvas.SetActive(true);
            errorMessage.text = request.error + "\nURL: " + STATUS_JSON;
        }
        else
        {
            var status = JsonConvert.DeserializeObject<StatusResponse>(request.downloadHandler.text);
            if (status.status)
            {
                errorCanvas.SetActive(true);
                errorMessage.text = status.message;
            }
        }
        request.Dispose();
    }

    public void OnStartClick()
    {
        StartCoroutine(LoadCurrentScore());
    }

    public void OnStopClick()
    {
        this.Stop();
    }

    private void Stop()
    {
        countDownScript.ResetCountDown(SetPlayTime);
        // Rewinds to play start, offset by noteShownSeconds, with both lanes paused.
        ResetPosition(inputNoteLaneContainerScript.noteShownSeconds.Value);
        this.isPlaying.Value = false;
        this.isReplaying.Value = false;
    }

    /// <summary>
    /// Pauses both lanes and re-bases their start times against the current clock. Example: now
    /// 100, playStartTime 40, noteShownSeconds 2, offset 0 gives an input-lane start of 58 and a
    /// training-lane start of 100. Both starts are set before either UpdatePosition so the lanes
    /// stay aligned.
    /// </summary>
    private void ResetPosition(float offset)
    {
        inputNoteLaneContainerScript.Pause();
        trainingNoteLaneContainerScript.Pause();

        var noteShownSeconds = inputNoteLaneContainerScript.noteShownSeconds.Value;
        inputNoteLaneContainerScript.playStartTime = timeKeeperScript.secondsFromStart - playStartTime - noteShownSeconds - offset;
        inputNoteLaneContainerScript.ReDrawInputs(playStartTime, timeKeeperScript.secondsFromStart);
        trainingNoteLaneContainerScript.playStartTime = timeKeeperScript.secondsFromStart - offset;
        inputNoteLaneContainerScript.UpdatePosition();
        trainingNoteLaneContainerScript.UpdatePosition();
    }

    public void OnReplayClick()
    {
        this.isReplaying.Value = true;
        ResetPosition(0);
        // Replays from the start without removing the recorded inputs, so they can be compared
        // with the chart.
        inputNoteLaneContainerScript.PlayWithoutRemove();
        trainingNoteLaneContainerScript.Play();
    }

    public void OnBackClick()
    {
        if (browser.CanGoBack)
        {
            browser.GoBack();
        }
    }

    public void OnForwardClick()
    {
        if (browser.CanGoForward)
        {
            browser.GoForward();
        }
    }

    IEnumerator LoadBpm()
    {
        var promise = browser.EvalJS(ANALYSE_NOTES_SCRIPT, "scripted command");
        yield return promise.ToWaitFor();

        var score = JsonConvert.DeserializeObject<Score>((string)promise.Value);
        // The float BPM is truncated to int before it is passed on.
        bpmScript.SetBpm((int)score.bpm);
    }

    IEnumerator LoadCurrentScore()
    {
        // Set before the script await so Start, Stop and Replay update at once.
        this.isPlaying.Value = true;
        var promise = browser.EvalJS(ANALYSE_NOTES_SCRIPT, "scripted command");
        yield return promise.ToWaitFor();

        var json = (string)promise.Value;
        currentScore = JsonConvert.DeserializeObject<Score>(json);
        var highSpeed = currentScore.highSpeed * 4f;
        // Uses the BPM from bpmScript, while the training lane gets the page's BPM. Example: bpm
        // 150 and high speed 8 give 60/150/32 = 0.0125 s per pixel.
        this.timeRatio = 60f / bpmScript.bpm / highSpeed;

        trainingNoteLaneContainerScript.RemoveAllNotes();
        ResetPosition(0);
        trainingNoteLaneContainerScript.bpm = currentScore.bpm;
        repeats.Clear();
        measures.Clear();
        // The lists are rebuilt for every start. The leading 0 and trailing sentinels frame the
        // per-repeat entries that DrawNotes appends.
        repeats.Add(0.0f);
        for (int i = 0; i < repeatCountScript.repeatCount; i++)
        {
            DrawNotes(currentScore, i * currentScore.fullLength, timeRatio);
        }
        measures.Add(float.PositiveInfinity);
        repeats.Add(float.PositiveInfinity);
        // Times are fixed only when the countdown finishes, so playStartTime marks the moment
        // playback actually begins.
        countDownScript.StartCountDown(() =>
        {
            SetPlayTime();
            trainingNoteLaneContainerScript.playStartTime = this.playStartTime;
            trainingNoteLaneContainerScript.Play();
        });
    }

    private void SetPlayTime()
    {
        playStartTime = timeKeeperScript.secondsFromStart;
        // Example: fullLength 3200, timeRatio 0.0125 and 3 repeats give 120 s. Adding 0.5 and a
        // noteShownSeconds of 2 puts the end 122.5 s after the start.
        playEndTime = playStartTime + currentScore.fullLength * timeRatio * repeatCountScript.repeatCount + endOffsetSeconds + inputNoteLaneContainerScript.noteShownSeconds.Value;
    }

    /// <summary>
    /// offset is in page pixels (repeat index × fullLength), so every position is shifted before
    /// scaling to seconds.
    /// </summary>
    private void DrawNotes(Score score, float offset, float timeRatio)
    {
        score.bars.ForEach(time => {
            var targetTime = (time + offset) * timeRatio;
            measures.Add(targetTime);
            trainingNoteLaneContainerScript.AddBarLine(targetTime);
        });
        var repeatTime = (score.fullLength + offset) * timeRatio;
        repeats.Add(repeatTime);
        trainingNoteLaneContainerScript.AddLastBarLine(repeatTime);
        foreach (KeyValuePair<string, Dictionary<string, int>> notesAtTime in score.notes)
        {
            // Keys are numbers turned into strings by the page script and are parsed back here.
            // Hold values are scaled by the same ratio, so 0 stays a normal note.
            float targetTime = float.Parse(notesAtTime.Key);
            foreach (KeyValuePair<string, int> notesAtTimeAtLane in notesAtTime.Value)
            {
                int targetLane = int.Parse(notesAtTimeAtLane.Key);
                Lane lane = GetLane(targetLane);
                trainingNoteLaneContainerScript.AddNote(0, lane, ((targetTime + offset) * timeRatio), notesAtTimeAtLane.Value * timeRatio);
            }
        }
    }

    public int GetMeasures(float end)
    {
        var targetTime = end - playStartTime - inputNoteLaneContainerScript.noteShownSeconds.Value;
        // FindIndex − 1 is the containing bar across all repeats, and the modulo turns it into a
        // 1-based bar within one repeat. With 4 bars of 2 s, a target of 9 gives index 5, then 4 %
        // 4 + 1 = 1. A target of 0 gives −1 % 4 + 1 = 0, which becomes 1.
        var measure = (measures.FindIndex(time => time >= targetTime) - 1) % barCount + 1;
        return measure != 0 ? measure : 1;
    }

    public int GetRepeats(float end)
    {
        var targetTime = end - playStartTime - inputNoteLaneContainerScript.noteShownSeconds.Value;
        var index = repeats.FindIndex(time => time >= targetTime);
        // With boundaries [0, 40, 80, 120, +inf] and 3 repeats, 50 gives 2 and 0 gives 1. Anything
        // past the end hits the sentinel at index 4 and is capped to 3.
        var repeat = index > repeatCountScript.repeatCount ? repeatCountScript.repeatCount :  index;
        return repeat != 0 ? repeat : 1;
    }

    private Lane GetLane(int lane)
    {
        // Lane 0 is the scratch lane. Lanes 1 to 7 index AvailableLane.LANES from zero.
        if (lane == 0)
        {
            return Lane.SCRATCH1;
        }

        return AvailableLane.LANES[lane - 1];
    }
}
