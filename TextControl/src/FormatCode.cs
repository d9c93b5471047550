/*
 * Re-indents JSON by parsing it into a JsonElement and serializing it again; invalid JSON makes
 * the deserializer throw.
 */
using AvaloniaEdit;
using AvaloniaEdit.Highlighting;
using System.Text.Json;


namespace TextControl;

public static class FormatCode {
  public static string FormatJson(string json) {
    var obj = JsonSerializer.Deserialize<JsonElement>(json);
    var options = new JsonSerializerOptions { WriteIndented = true };
    return JsonSerializer.Serialize(obj, options);
  }
}
