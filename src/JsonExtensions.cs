/*
 * Moves a Json.NET reader onto its first token if it has not started, then reads past comments
 * until it reaches content or the end of input.
 */
using Newtonsoft.Json;

public static class JsonExtensions
{
    public static JsonReader MoveToContent(this JsonReader reader)
    {
        if (reader.TokenType == JsonToken.None) reader.Read();
        do
        {
        } while (reader.TokenType == JsonToken.Comment && reader.Read());

        return reader;
    }
}
