/*
 * Reads and writes a lane key binding as a JSON object with joystickIndex, keyType and key.
 * keyType holds the short CLR type name of the key and tells ReadJson how to rebuild it.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharpDX.DirectInput;

class LaneKeyDefinitionConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        throw new NotImplementedException();
    }

    // `null` is not a object
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
        JsonSerializer serializer)
    {
        // A JSON null becomes a null binding, and null bindings are skipped when lanes are checked
        // for input.
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }
        LaneKeyDefinition laneKeyDefinition = new LaneKeyDefinition();
        JObject jo = JObject.Load(reader);


        laneKeyDefinition.joystickIndex = jo.GetValue("joystickIndex").ToObject<Int32>();
        string keyType = jo.GetValue("keyType").ToObject<String>();
        JToken key = jo.GetValue("key");
        // Enum keys are read back from their names and axis bindings as objects; an unrecognised
        // keyType leaves key unset.
        if (keyType == typeof(int).Name)
        {
            laneKeyDefinition.key = key.ToObject<int>();
        }
        else if (keyType == typeof(SharpDX.DirectInput.Key).Name)
        {
            SharpDX.DirectInput.Key direcInputKey;
            EnumExtensions.TryParse(key.ToString(), out direcInputKey);
            laneKeyDefinition.key = direcInputKey;
        }
        else if (keyType == typeof(JoyStickPOV).Name)
        {
            JoyStickPOV joyStickPOV;
            EnumExtensions.TryParse(key.ToString(), out joyStickPOV);
            laneKeyDefinition.key = joyStickPOV;
        }
        else if (keyType == typeof(JoyStickAxisWithDirection).Name)
        {
            laneKeyDefinition.key = key.ToObject<JoyStickAxisWithDirection>();
        }
        return laneKeyDefinition;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        LaneKeyDefinition laneKeyDefinition = (LaneKeyDefinition)value;
        writer.WriteStartObject();

        writer.WritePropertyName("joystickIndex");
        writer.WriteValue(laneKeyDefinition.joystickIndex);

        writer.WritePropertyName("keyType");
        writer.WriteValue(laneKeyDefinition.key.GetType().Name);

        writer.WritePropertyName("key");
        if (laneKeyDefinition.key != null)
        {
            // Enum keys, such as keyboard keys and hat directions, are written as their name
            // strings so that ReadJson can parse them back by name; other keys are serialized
            // directly.
            if (laneKeyDefinition.key.GetType().IsEnum)
            {
                JToken.FromObject(laneKeyDefinition.key.ToString()).WriteTo(writer);
            }
            else
            {
                JToken.FromObject(laneKeyDefinition.key).WriteTo(writer);
            }
        }

        writer.WriteEndObject();
    }
}
