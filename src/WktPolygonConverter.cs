/*
 * Lets System.Text.Json store a NetTopologySuite Polygon as a JSON string of Well-Known Text. Read
 * parses it with one shared reader, and Write formats it with a new writer on each call.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using NetTopologySuite.IO;
using NetTopologySuite.Geometries;

public class WktPolygonConverter : JsonConverter<Polygon>
{
    private static readonly WKTReader Reader = new();

    public override Polygon? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        string? wktString = reader.GetString();

        // A blank or whitespace-only string reads as null, the same as a JSON null.
        if (string.IsNullOrWhiteSpace(wktString))
        {
            return null;
        }

        try
        {
            // Valid WKT for another geometry type, such as a point, gives null through the "as"
            // cast. Only a parse failure becomes a JsonException.
            return Reader.Read(wktString) as Polygon;
        }
        catch (Exception ex)
        {
            throw new JsonException($"Failed to parse WKT Polygon: {wktString}", ex);
        }
    }

    public override void Write(Utf8JsonWriter writer, Polygon? value, JsonSerializerOptions options)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        var wktWriter = new WKTWriter();
        writer.WriteStringValue(wktWriter.Write(value));
    }
}
