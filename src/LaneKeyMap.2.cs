using System.Collections.Generic;

/// <summary>
/// Each lane holds a list, so several inputs can share one lane.
/// </summary>
public class LaneKeyMap : Dictionary<Lane/* ノーツが落ちるレーンの位置 */, List<LaneKeyDefinition> /* 反応する入力値 */> {
    public LaneKeyMap() {
    }

}
