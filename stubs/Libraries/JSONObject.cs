// Small working replacement of the JSONObject library: an object with int, float, bool and string
// fields that prints as JSON.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type;
    readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

    public JSONObject(Type t) { type = t; }

    public void AddField(string name, int value) { fields.Add(new KeyValuePair<string, string>(name, value.ToString(CultureInfo.InvariantCulture))); }
    public void AddField(string name, float value) { fields.Add(new KeyValuePair<string, string>(name, value.ToString("R", CultureInfo.InvariantCulture))); }
    public void AddField(string name, bool value) { fields.Add(new KeyValuePair<string, string>(name, value ? "true" : "false")); }
    public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, System.Text.Json.JsonSerializer.Serialize(value))); }

    /// <summary>
    /// Always printed as an object of its fields, whatever type it was made with; the library
    /// prints an ARRAY type in brackets.
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder("{");
        for (int i = 0; i < fields.Count; i++)
        {
            if (i > 0) sb.Append(',');
            sb.Append(System.Text.Json.JsonSerializer.Serialize(fields[i].Key)).Append(':').Append(fields[i].Value);
        }
        return sb.Append('}').ToString();
    }
}
