/*
 * Writes a reactive property to JSON as its string form. Reading puts the value back into an
 * existing property instance through its Value member, using the generic argument as the target
 * type.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UniRx;

public class ReactivePropertyConverter : JsonConverter
{
    // https://stackoverflow.com/questions/36377108/how-can-i-get-json-net-to-include-a-read-only-property 
    private class Value
    {
        public string value { get; set; }
    }

    public override bool CanConvert(Type objectType)
    {
        throw new NotImplementedException();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
        JsonSerializer serializer)
    {
        if (reader.MoveToContent().TokenType == JsonToken.Null)
        {
            return null;
        }
        // existingValue must already be a property instance, because the value is set on it in
        // place through dynamic.
        dynamic obj = existingValue;
        Type t = objectType.GetGenericArguments()[0];

        // Enum values are parsed from their name; any other value goes through Convert.ChangeType,
        // so a JSON 3 becomes an int for an int property.
        if (t.IsEnum)
        {
            var s = serializer.Deserialize<string>(reader);
            obj.Value = (dynamic)Convert.ChangeType(EnumExtensions.Parse(s, t), t);
            return obj;
        }
        var jt = JToken.ReadFrom(reader);
        obj.Value = Convert.ChangeType(jt.Value<dynamic>(), t);
        return obj;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        serializer.Serialize(writer, value.ToString());
    }
}
