// Replacement for the modified LitJson JsonData that the code uses: a JSON value (object, array,
// string, number, boolean) with the members the code calls. Parsing hands on to System.Text.Json.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace LitJson
{
    public class JsonData
    {
        // Dictionary<string, JsonData>, List<JsonData>, string, long, double, bool; null while empty.
        object value;

        /// <summary>An empty value: no keys, no items.</summary>
        public JsonData() { }

        JsonData(object value) { this.value = value; }

        /// <summary>The instance itself, whatever was parsed into it.</summary>
        public JsonData me { get { return this; } }

        /// <summary>Null for text that is not JSON.</summary>
        public static JsonData Parse(string json)
        {
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return From(document.RootElement);
                }
            }
            catch (JsonException) { return null; }
        }

        /// <summary>Replaces this instance's content in place, so a caller holding it sees the new value.</summary>
        public void Parse2me(string json)
        {
            JsonData parsed = Parse(json);
            value = parsed == null ? null : parsed.value;
        }

        static JsonData From(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, JsonData> members = new Dictionary<string, JsonData>();
                    foreach (JsonProperty property in element.EnumerateObject()) { members[property.Name] = From(property.Value); }
                    return new JsonData(members);
                case JsonValueKind.Array:
                    List<JsonData> items = new List<JsonData>();
                    foreach (JsonElement item in element.EnumerateArray()) { items.Add(From(item)); }
                    return new JsonData(items);
                case JsonValueKind.String:
                    return new JsonData(element.GetString());
                case JsonValueKind.Number:
                    long whole;
                    return element.TryGetInt64(out whole) ? new JsonData(whole) : new JsonData(element.GetDouble());
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return new JsonData(element.GetBoolean());
                default:
                    return null;
            }
        }

        public bool IsArray { get { return value is List<JsonData>; } }
        public bool IsString { get { return value is string; } }

        public int Count
        {
            // A value that is neither array nor object counts 0 in this stub, while LitJson's
            // JsonData throws InvalidOperationException for those.
            get
            {
                if (value is List<JsonData>) { return ((List<JsonData>)value).Count; }
                if (value is Dictionary<string, JsonData>) { return ((Dictionary<string, JsonData>)value).Count; }
                return 0;
            }
        }

        public bool ContainsKey(string key)
        {
            return value is Dictionary<string, JsonData> && ((Dictionary<string, JsonData>)value).ContainsKey(key);
        }

        /// <summary>Appends to an array; an empty value becomes one.</summary>
        public void Add(JsonData item)
        {
            if (value == null) { value = new List<JsonData>(); }
            ((List<JsonData>)value).Add(item);
        }

        /// <summary>A missing key reads as null.</summary>
        public JsonData this[string key]
        {
            // A missing key gives null in this stub, whereas LitJson's JsonData throws
            // KeyNotFoundException.
            get
            {
                JsonData item = null;
                if (value is Dictionary<string, JsonData>) { ((Dictionary<string, JsonData>)value).TryGetValue(key, out item); }
                return item;
            }
        }

        public JsonData this[int index] { get { return ((List<JsonData>)value)[index]; } }

        public static explicit operator string(JsonData data)
        {
            if (data == null) { return null; }
            if (!(data.value is string)) { throw new InvalidCastException("Instance of JsonData doesn't hold a string"); }
            return (string)data.value;
        }

        public static explicit operator int(JsonData data)
        {
            if (data.value is long) { return (int)(long)data.value; }
            throw new InvalidCastException("Instance of JsonData doesn't hold an int");
        }

        public static implicit operator JsonData(string data) { return new JsonData(data); }
        public static implicit operator JsonData(int data) { return new JsonData((long)data); }

        /// <summary>Equal by value: same kind and same content.</summary>
        public bool Equals(JsonData other)
        {
            if (other == null) { return false; }
            if (value is List<JsonData> || value is Dictionary<string, JsonData>) { return ToString() == other.ToString(); }
            if (IsNumber(value) && IsNumber(other.value)) { return Convert.ToDouble(value) == Convert.ToDouble(other.value); }
            return Object.Equals(value, other.value);
        }

        static bool IsNumber(object o) { return o is long || o is double; }

        /// <summary>A string's own text, a number's digits; objects and arrays as JSON.</summary>
        public override string ToString()
        {
            // Objects and arrays come out as JSON text here; LitJson's ToString gives fixed words
            // for them and leaves JSON to ToJson.
            if (value is string) { return (string)value; }
            if (value is bool) { return (bool)value ? "True" : "False"; }
            if (value is long || value is double) { return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); }
            return JsonSerializer.Serialize(ToPlain(this));
        }

        static object ToPlain(JsonData data)
        {
            if (data == null) { return null; }
            if (data.value is List<JsonData>) { return ((List<JsonData>)data.value).ConvertAll(ToPlain); }
            if (data.value is Dictionary<string, JsonData>)
            {
                Dictionary<string, object> members = new Dictionary<string, object>();
                foreach (KeyValuePair<string, JsonData> pair in (Dictionary<string, JsonData>)data.value) { members[pair.Key] = ToPlain(pair.Value); }
                return members;
            }
            return data.value;
        }
    }
}
