/*
 * Turns any value into indented JSON text and reads JSON text back into a requested type, both
 * through one shared options object.
 */
using System.Text.Json;

namespace Utils;

public static class JsonExtensions
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    public static string Serialize<T>(this T value) => JsonSerializer.Serialize(value, Options);

    public static T Deserialize<T>(this string json) => JsonSerializer.Deserialize<T>(json, Options);
}
