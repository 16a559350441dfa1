// Small working replacement of SimpleJSON (the edition with JSONClass), built on System.Text.Json:
// nodes with string and int indexers, Count, Value, AsInt, AsFloat, AsBool, conversions to and from
// string, and ToString giving JSON. A missing key or index gives a node that equals null.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        /// <summary>
        /// A missing key's node keeps no link to its parent here, so assigning through it, as in
        /// n["a"]["b"] = x, is lost; SimpleJSON creates the missing nodes in the parent instead.
        /// </summary>
        public virtual JSONNode this[string key] { get { return new JSONLazyCreator(); } set { } }
        public virtual JSONNode this[int index] { get { return new JSONLazyCreator(); } set { } }
        public virtual int Count { get { return 0; } }
        public virtual string Value { get { return ""; } set { } }
        public virtual void Add(JSONNode item) { }
        public virtual void Add(string key, JSONNode item) { }

        public virtual int AsInt
        {
            get
            {
                double d;
                // Parsed as a double and truncated, so "2.7" gives 2 here, where SimpleJSON's int
                // parse gives 0.
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
            }
        }
        public virtual float AsFloat
        {
            get { float f; return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f; }
        }
        public virtual bool AsBool
        {
            get { bool b; return bool.TryParse(Value, out b) ? b : !string.IsNullOrEmpty(Value); }
        }

        internal virtual void Write(StringBuilder sb) { sb.Append(JsonSerializer.Serialize(Value)); }
        public override string ToString() { StringBuilder sb = new StringBuilder(); Write(sb); return sb.ToString(); }

        public static implicit operator string(JSONNode n) { return ReferenceEquals(n, null) ? null : n.Value; }
        public static implicit operator JSONNode(string s) { return new JSONData(s); }

        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null && (ReferenceEquals(a, null) || a is JSONLazyCreator)) return true;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object o) { return this == o; }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static JSONNode Parse(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
                return From(doc.RootElement);
        }

        static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONClass c = new JSONClass();
                    foreach (JsonProperty p in e.EnumerateObject()) c.Add(p.Name, From(p.Value));
                    return c;
                case JsonValueKind.Array:
                    JSONArray a = new JSONArray();
                    foreach (JsonElement x in e.EnumerateArray()) a.Add(From(x));
                    return a;
                case JsonValueKind.String: return new JSONData(e.GetString());
                case JsonValueKind.Null: return new JSONData("") { raw = "null" };
                default: return new JSONData(e.GetRawText()) { raw = e.GetRawText() };
            }
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> list = new List<JSONNode>();
        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < list.Count ? list[index] : new JSONLazyCreator(); }
            set { if (index >= 0 && index < list.Count) list[index] = value; else list.Add(value); }
        }
        public override JSONNode this[string key] { get { return new JSONLazyCreator(); } set { list.Add(value); } }
        public override int Count { get { return list.Count; } }
        public override void Add(JSONNode item) { list.Add(item); }
        public override void Add(string key, JSONNode item) { list.Add(item); }
        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < list.Count; i++) { if (i > 0) sb.Append(','); list[i].Write(sb); }
            sb.Append(']');
        }
    }

    public class JSONClass : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();
        int Find(string key) { return items.FindIndex(p => p.Key == key); }

        public override JSONNode this[string key]
        {
            get { int i = Find(key); return i >= 0 ? items[i].Value : new JSONLazyCreator(); }
            set { Add(key, value); }
        }
        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < items.Count ? items[index].Value : new JSONLazyCreator(); }
            set { if (index >= 0 && index < items.Count) items[index] = new KeyValuePair<string, JSONNode>(items[index].Key, value); }
        }
        public override int Count { get { return items.Count; } }
        public override void Add(JSONNode item) { Add("", item); }
        public override void Add(string key, JSONNode item)
        {
            int i = Find(key);
            // An item without a key is appended under the empty key, and several may share it and
            // be written so; SimpleJSON gives each such item a fresh unique key instead.
            if (i >= 0 && key != "") items[i] = new KeyValuePair<string, JSONNode>(key, item);
            else items.Add(new KeyValuePair<string, JSONNode>(key, item));
        }
        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append(JsonSerializer.Serialize(items[i].Key)).Append(':');
                items[i].Value.Write(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONData : JSONNode
    {
        string data;
        internal string raw; // numbers, true, false and null keep their JSON form
        public JSONData(string value) { data = value ?? ""; }
        public JSONData(int value) { data = raw = value.ToString(CultureInfo.InvariantCulture); }
        public JSONData(bool value) { data = raw = value ? "true" : "false"; }
        public override string Value { get { return data; } set { data = value ?? ""; raw = null; } }
        internal override void Write(StringBuilder sb) { sb.Append(raw ?? JsonSerializer.Serialize(data)); }
    }

    /// <summary>What a missing key or index gives: empty, and equal to null.</summary>
    public class JSONLazyCreator : JSONNode
    {
        internal override void Write(StringBuilder sb) { sb.Append("null"); }
    }

    public static class JSON
    {
        public static JSONNode Parse(string json) { return JSONNode.Parse(json); }
    }
}
