/*
 * Holds the user settings as reactive properties that other scripts subscribe to and set. Only
 * members marked JsonProperty go through JSON, each via ReactivePropertyConverter. playMode
 * carries no such mark, so it is not serialized. It is derived from playSide instead. Awake first
 * wires that derivation and then calls ConfigIO.Populate with this object.
 */
using UniRx;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/// <summary>
/// OptIn means Newtonsoft serializes only the members that carry JsonProperty.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class ConfigScript : UnityEngine.MonoBehaviour
{

    //--------------------------------------
    // 1P/2P Side
    //--------------------------------------
    public ReactiveProperty<PlayMode> playMode { get; set; } = new ReactiveProperty<PlayMode>(PlayMode.SP);

    /// <summary>
    /// Selecting DP here switches playMode to DP through the subscription in Awake.
    /// </summary>
    [JsonProperty, JsonConverter(typeof(ReactivePropertyConverter))]
    public ReactiveProperty<PlaySide> playSide { get; set; } = new ReactiveProperty<PlaySide>(PlaySide._1P);

    //--------------------------------------
    // Key Config
    //--------------------------------------
    [JsonProperty, JsonConverter(typeof(ReactivePropertyConverter))]
    public ReactiveProperty<int> keyChargeMilliSeconds { get; } = new ReactiveProperty<int>(200);

    [JsonProperty, JsonConverter(typeof(ReactivePropertyConverter))]
    public ReactiveProperty<int> scratchChargeMilliSeconds { get; } = new ReactiveProperty<int>(500);

    //--------------------------------------
    // Transparent Mode
    //--------------------------------------
    [JsonProperty, JsonConverter(typeof(ReactivePropertyConverter))]
    public ReactiveProperty<bool> isTransparentMode { get; set; } = new ReactiveProperty<bool>(false);

    /// <summary>
    /// Whether the guide line is shown in transparent mode. GuideLineScript binds this setting to
    /// its toggle and the guide line's alpha.
    /// </summary>
    [JsonProperty, JsonConverter(typeof(ReactivePropertyConverter))]
    public ReactiveProperty<bool> isTransparentModeGuideLineShow { get; set; } = new ReactiveProperty<bool>(false);

    /// <summary>
    /// Drives the computed lane height when auto calculation is on. GreenWhiteNumScript clamps
    /// typed input to its own bounds.
    /// </summary>
    [JsonProperty, JsonConverter(typeof(ReactivePropertyConverter))]
    public ReactiveProperty<int> whiteNum { get; } = new ReactiveProperty<int>(100);

    [JsonProperty, JsonConverter(typeof(ReactivePropertyConverter))]
    public ReactiveProperty<int> greenNum { get; } = new ReactiveProperty<int>(300);

    //--------------------------------------
    // LANE Size
    //--------------------------------------

    [JsonProperty, JsonConverter(typeof(ReactivePropertyConverter))]
    public ReactiveProperty<bool> isLaneSizeAutoCalc { get; set; } = new ReactiveProperty<bool>(true);

    /// <summary>
    /// When auto calculation is on, GreenWhiteNumScript passes this width along with a height
    /// computed from whiteNum.
    /// </summary>
    [JsonProperty, JsonConverter(typeof(ReactivePropertyConverter))]
    public ReactiveProperty<int> laneWidth { get; set; } = new ReactiveProperty<int>(400);

    [JsonProperty, JsonConverter(typeof(ReactivePropertyConverter))]
    public ReactiveProperty<int> laneHeight { get; set; } = new ReactiveProperty<int>(700);

    //--------------------------------------
    // Update INterval
    //--------------------------------------

    [JsonProperty, JsonConverter(typeof(ReactivePropertyConverter))]
    public ReactiveProperty<int> updateIntervalMilliSeconds { get; set; } = new ReactiveProperty<int>(5);

    void Awake()
    {
        // ReactiveProperty pushes its current value as soon as it is subscribed, so playMode is
        // set right away. Later changes, including any made by Populate below, also reach this
        // handler.
        playSide.Subscribe(
            newPlaySide =>
            {
                // Only DP maps to PlayMode.DP. Every other side, such as _1P, gives SP.
                if(newPlaySide == PlaySide.DP)
                {
                    this.playMode.Value = PlayMode.DP;
                }
                else
                {
                    this.playMode.Value = PlayMode.SP;
                }
            }
        );

        ConfigIO.Populate(this);
    }
}
