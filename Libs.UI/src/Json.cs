/*
 * Two System.Text.Json converters store Avalonia Color and KeyGesture values as JSON strings and
 * parse them back on read. The Color converter reads a null or empty string as no color. The
 * KeyGesture converter turns null, empty or unparsable text into null, and throws only when the
 * token is neither a string nor null.
 */
using System;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Styling;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Libs.UI;

public class ColorJsonConverter : JsonConverter<Color?>
{
    public override Color? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var value = reader.GetString();
        // Invalid text is not caught here, so a bad color string makes deserialization fail.
        if (string.IsNullOrEmpty(value)) return null;
        return Color.Parse(value);
    }

    public override void Write(Utf8JsonWriter writer, Color? value, JsonSerializerOptions options)
    {
        // A null color reaches the string overload as null and is written as a JSON null.
        writer.WriteStringValue(value?.ToString());
    }
}

public class KeyGestureJsonConverter : JsonConverter<KeyGesture>
{
    public override KeyGesture? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
            return null;

        // Numbers, objects or arrays are rejected rather than read as no gesture.
        if (reader.TokenType != JsonTokenType.String)
            throw new JsonException("Expected string value for KeyGesture");

        var value = reader.GetString();
        if (string.IsNullOrEmpty(value))
            return null;

        try
        {
            // Malformed text yields null, so one bad entry leaves the rest of the document
            // readable.
            return KeyGesture.Parse(value);
        }
        catch
        {
            // If parsing fails, return null
            return null;
        }
    }

    public override void Write(Utf8JsonWriter writer, KeyGesture value, JsonSerializerOptions options)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        try
        {
            // Serialize KeyGesture to string format using KeyGesture.ToString()
            var gestureString = value.ToString();
            writer.WriteStringValue(gestureString);
        }
        catch
        {
            // If serialization fails, write null
            writer.WriteNullValue();
        }
    }
}
