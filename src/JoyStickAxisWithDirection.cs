/*
 * Pairs a joystick axis with a direction and serializes both enums to JSON by name. Equality and
 * hashing use both fields, so two instances with the same axis and direction compare equal and
 * hash alike.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[JsonObject(MemberSerialization.OptIn)]
public class JoyStickAxisWithDirection
{
    /// <Summary>
    /// ジョイスティック軸
    /// </Summary>
    [JsonProperty, JsonConverter(typeof(StringEnumConverter))]
    public JoyStickAxis axis;

    /// <Summary>
    /// ジョイスティック軸方向
    /// </Summary>
    [JsonProperty, JsonConverter(typeof(StringEnumConverter))]
    public JoyStickAxisDirection direction;

    public override bool Equals(object targetObj)
    {
        // Requires the exact same runtime type, so an instance of a subclass never equals a base
        // instance.
        if (targetObj == null || this.GetType() != targetObj.GetType())
            return false;

        JoyStickAxisWithDirection compareTo = (JoyStickAxisWithDirection)targetObj;
        return
            this.axis == compareTo.axis &&
            this.direction == compareTo.direction;
    }

    public override int GetHashCode()
    {
        // The tuple hash combines both fields, which keeps it consistent with Equals.
        return (axis, direction).GetHashCode();
    }
}
