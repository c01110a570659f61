/*
 * Describes one input binding: a device index plus a key that is a DirectInput Key, a button
 * number, an axis with a direction, or a POV value. Json.NET handles only the two marked fields,
 * through LaneKeyDefinitionConverter. ToString builds the display labels. Equals compares bindings
 * and matches keyboard keys whatever their device index.
 */
using Newtonsoft.Json;
using SharpDX.DirectInput;

[JsonObject(MemberSerialization.OptIn)]
[JsonConverter(typeof(LaneKeyDefinitionConverter))]
public class LaneKeyDefinition
{
    [JsonProperty] public int joystickIndex;

    [JsonProperty] public object key;

    public override string ToString()
    {
        var keyType = key.GetType();
        if (keyType.Equals(typeof(Key))) return key.ToString();
        var deviceLabel = $"C{joystickIndex + 1}:";
        // Buttons count from one in the label, so joystickIndex 0 with key 2 gives C1:BUTTON3.
        if (keyType.Equals(typeof(int))) return $"{deviceLabel}BUTTON{(int) key + 1}";
        if (keyType.Equals(typeof(JoyStickAxisWithDirection)))
        {
            var joyStickAxisWithDirection = (JoyStickAxisWithDirection) key;
            var plusMinus = joyStickAxisWithDirection.direction == JoyStickAxisDirection.UP ? "+" : "-";
            return $"{deviceLabel}{joyStickAxisWithDirection.axis}-AXIS{plusMinus}";
        }

        return $"{deviceLabel}{(JoyStickPOV) key}"; // default: pov
    }

    public override bool Equals(object targetObj)
    {
        if (targetObj == null || GetType() != targetObj.GetType()) return false;
        var laneKeyDefinitionObj = (LaneKeyDefinition) targetObj;
        if (key == null || laneKeyDefinitionObj.key == null || key.GetType() != laneKeyDefinitionObj.key.GetType()) return false;
        // Keyboard keys return before the joystickIndex check, so the same Key on two different
        // indices counts as equal.
        if (key.GetType().Equals(typeof(Key))) return key.Equals(laneKeyDefinitionObj.key);
        if (joystickIndex != laneKeyDefinitionObj.joystickIndex) return false;
        return key.Equals(laneKeyDefinitionObj.key);
    }

    public override int GetHashCode()
    {
        // Keys that are equal hash alike; a keyboard key's joystickIndex is left out, as in Equals.
        return key == null ? 0 : key.GetHashCode();
    }
}
