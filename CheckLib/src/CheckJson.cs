/*
 * Gives JSON helpers built on System.Text.Json, plus the loading of the settings file. Deserialize
 * and Serialize build identical options on each call: numbers may be read from quoted strings,
 * property names match regardless of case, enums use their names, non-ASCII text is written
 * unescaped, and null properties are left out when writing. LoadConfigFile reads
 * "{assemblyName}.appsettings.json" beside this library's assembly and, in development mode,
 * overlays the Development file through SimpleObjectMerge. LoadStaticSettings feeds that text into
 * static properties by reflection.
 */
using System;

namespace CheckLib;

using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;

public class CheckJson
{
    public static TValue? Deserialize<TValue>([StringSyntax(StringSyntaxAttribute.Json)] string json)
    {
        // With AllowReadingFromString, a value like "12" in quotes still fills an int property,
        // and the case-insensitive setting lets "text" fill Text. WhenWritingNull only matters for
        // writing.
        var options = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            PropertyNameCaseInsensitive = true,
            Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull // 忽略 null 的属性
        };

        // Enums are read and written by member name, for example "Replace" for ActionType.Replace,
        // instead of as numbers.
        options.Converters.Add(new JsonStringEnumConverter());

        // Returns null for the JSON literal null and throws JsonException on malformed text or
        // values that don't fit the target type.
        return JsonSerializer.Deserialize<TValue>(json, options);
    }

    public static string Serialize(object value)
    {
        var options = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            PropertyNameCaseInsensitive = true,
            Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
            WriteIndented = false,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull // 忽略 null 的属性
        };
        options.Converters.Add(new JsonStringEnumConverter());

        // The parameter is object, so members are taken from the runtime type of value, not from
        // object.
        var json = JsonSerializer.Serialize(value, options);
        return json;
    }

    /// <summary>
    /// 合并两个json对象，以 newContent 为准
    /// </summary>
    /// <param name="originalJson"></param>
    /// <param name="newContent"></param>
    /// <returns></returns>
    public static string SimpleObjectMerge(string originalJson, string newContent)
    {
        // Merges only the top level. For example, original {"a":1,"b":{"x":1}} and new
        // {"b":{"y":2},"c":3} give {"a":1,"b":{"y":2},"c":3}, so a nested object is replaced
        // whole. Both roots must be JSON objects, or EnumerateObject throws.
        var buffer = new ArrayBufferWriter<byte>();
        using var doc1 = JsonDocument.Parse(originalJson);
        using var doc2 = JsonDocument.Parse(newContent);
        using var writer = new Utf8JsonWriter(buffer, new JsonWriterOptions { Indented = true });

        var root1 = doc1.RootElement;
        var root2 = doc2.RootElement;

        writer.WriteStartObject();

        // 先写入第一个对象中不存在于第二个对象中的属性
        foreach (var property1 in root1.EnumerateObject())
        {
            // Keys present in both are skipped here so each key appears once, with the second
            // object's value. The name match is case-sensitive.
            if (!root2.TryGetProperty(property1.Name, out _))
            {
                property1.WriteTo(writer);
            }
        }

        // 写入第二个对象的所有属性
        foreach (var property2 in root2.EnumerateObject())
        {
            property2.WriteTo(writer);
        }

        writer.WriteEndObject();
        // Flush must run before reading buffer, because bytes can still sit in the writer and its
        // disposal at the end of the method comes too late.
        writer.Flush();

        return System.Text.Encoding.UTF8.GetString(buffer.WrittenSpan);
    }

    /// <summary>
    /// Throws for an empty assemblyName, an undeterminable folder or a missing base file. The
    /// Development file is optional.
    /// </summary>
    public static string LoadConfigFile(bool isDevelopment, string assemblyName)
    {
        if (string.IsNullOrEmpty(assemblyName))
        {
            throw new Exception("获取 dll 路径失败");
        }

        // This is the folder of the assembly containing this code, so the settings file must sit
        // beside this library's dll.
        var dllPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        if (string.IsNullOrEmpty(dllPath))
        {
            throw new Exception("获取 dll 路径失败");
        }

        var fileName = $"{assemblyName}.appsettings.json";
        var filePath = Path.Combine(dllPath, fileName);

        if (!File.Exists(filePath))
        {
            throw new Exception("配置文件不存在：" + filePath);
        }

        var json = File.ReadAllText(filePath);

        // For assemblyName "App", App.appsettings.json is read first, and keys from
        // App.appsettings.Development.json replace its top-level keys.
        if (isDevelopment)
        {
            var fileNameD = $"{assemblyName}.appsettings.Development.json";
            fileNameD = Path.Combine(dllPath, fileNameD);

            if (File.Exists(fileNameD))
            {
                var jsonD = File.ReadAllText(fileNameD);
                json = SimpleObjectMerge(json, jsonD);
            }
        }

        return json;
    }

    /// <summary>
    /// Read once at the start: {assemblyName}.appsettings.json beside the program may set static
    /// properties of the given classes, one object for each class, by property name. Without the
    /// file the built-in values stay.
    /// </summary>
    public static void LoadStaticSettings(string assemblyName, params Type[] types)
    {
        Dictionary<string, Dictionary<string, string>>? settings;
        try
        {
            // Expects a shape like {"ClientAppConfig":{"UrlCheck":"..."}} with every inner value a
            // JSON string. A missing file or any parse failure ends the method without changing
            // anything.
            settings = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(LoadConfigFile(false, assemblyName));
        }
        catch (Exception)
        {
            return;
        }
        foreach (var type in types)
        {
            // Comparing with true covers both a null settings object and a class name that has no
            // entry.
            if (settings?.TryGetValue(type.Name, out var values) != true)
            {
                continue;
            }
            foreach (var (key, value) in values!)
            {
                // The property must be public, static, writable and of type string, because it is
                // set with a null target and the raw string value. Names are matched
                // case-sensitively.
                var property = type.GetProperty(key);
                if (property?.CanWrite == true)
                {
                    property.SetValue(null, value);
                }
            }
        }
    }
}
