/*
 * Holds one entered value and a display name shortened to fit 60 characters.
 */
using System.Text.Json.Serialization;

namespace CheckLib;


public class InputHistory
{
    [JsonIgnore]
    public string? Name
    {
        get
        {
            if (!string.IsNullOrEmpty(Value))
            {
                if (Value.Length < maxName)
                {
                    return Value;
                }
                // A value of 60 or more characters becomes its first 57 characters plus "...",
                // which is 60 in all.
                return Value.Substring(0, maxName - 3) + "...";
            }
            return null;
        }
    }

    private int maxName = 60;

    public string? Value { get; set; }

    public InputHistory(string value)
    {
        Value = value;
    }
}
