// Stand-in for LitJson (not served by the package registry); only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace LitJson;

public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }

/// <summary>A JSON value: object (keys keep insertion order), array, string, number, bool or None.
/// A JSON null inside an object/array is stored as a C# null reference.</summary>
public class JsonData : IEnumerable
{
    JsonType type;
    string str; int ival; long lval; double dval; bool bval;
    List<JsonData> list;
    Dictionary<string, JsonData> dict;
    List<string> keys;
    JsonBetterList<JSONObject> cachedList;
    JsonBetterList<string> cachedKeys;

    public JsonData() { }
    public JsonData(bool value) { type = JsonType.Boolean; bval = value; }
    public JsonData(double value) { type = JsonType.Double; dval = value; }
    public JsonData(int value) { type = JsonType.Int; ival = value; }
    public JsonData(long value) { type = JsonType.Long; lval = value; }
    public JsonData(string value) { type = JsonType.String; str = value; }

    public bool IsString => type == JsonType.String;
    public bool IsInt => type == JsonType.Int;
    public bool IsLong => type == JsonType.Long;
    public bool IsDouble => type == JsonType.Double;
    public bool IsBoolean => type == JsonType.Boolean;
    public bool IsArray => type == JsonType.Array;

    public JsonType GetJsonType() => type;

    /// <summary>Changes the type and resets the value to that type's empty/default value.</summary>
    public void SetJsonType(JsonType t)
    {
        type = t;
        str = t == JsonType.String ? "" : null;
        ival = 0; lval = 0; dval = 0; bval = false;
        list = t == JsonType.Array ? new List<JsonData>() : null;
        dict = t == JsonType.Object ? new Dictionary<string, JsonData>() : null;
        keys = t == JsonType.Object ? new List<string>() : null;
        Changed();
    }

    /// <summary>Number of items of an array or object; 0 for anything else.</summary>
    public int Count => type == JsonType.Array ? list.Count : type == JsonType.Object ? keys.Count : 0;

    public ICollection<string> Keys => type == JsonType.Object ? keys.AsReadOnly() : (ICollection<string>)new string[0];

    public bool ContainsKey(string key) => type == JsonType.Object && key != null && dict.ContainsKey(key);

    public JsonData this[string key]
    {
        get
        {
            // On a None value this getter throws, while LitJson's getter first turns a None value
            // into an empty object and only then looks the key up, so a missing key there gives
            // KeyNotFoundException.
            if (type != JsonType.Object) throw Not("an object");
            return dict[key]; // KeyNotFoundException when missing
        }
        set
        {
            if (type == JsonType.None) SetJsonType(JsonType.Object);
            if (type != JsonType.Object) throw Not("an object");
            if (!dict.ContainsKey(key)) keys.Add(key);
            dict[key] = value;
            Changed();
        }
    }

    public JsonData this[int index]
    {
        get
        {
            if (type == JsonType.Array) return list[index];
            if (type == JsonType.Object) return dict[keys[index]];
            throw Not("an array");
        }
        set
        {
            if (type == JsonType.Array) list[index] = value;
            else if (type == JsonType.Object) dict[keys[index]] = value;
            else throw Not("an array");
            Changed();
        }
    }

    /// <summary>Appends to an array (a None value becomes an array). Non-JsonData values are converted.</summary>
    public int Add(object value)
    {
        if (type == JsonType.None) SetJsonType(JsonType.Array);
        if (type != JsonType.Array) throw Not("an array");
        JsonData d = value as JsonData;
        // A list or a class instance is turned into JsonData here through a JSON text round trip,
        // while LitJson's Add wraps only JsonData, bool, int, long, double and string and throws
        // ArgumentException for anything else.
        if (d == null && value != null)
            d = value is string ? new JsonData((string)value) : JsonMapper.ToObject(JsonMapper.ToJson(value));
        list.Add(d);
        Changed();
        return list.Count - 1;
    }

    public void Clear()
    {
        if (type == JsonType.Array) list.Clear();
        if (type == JsonType.Object) { dict.Clear(); keys.Clear(); }
        Changed();
    }

    // ---- enumeration: array items, or an object's values in key order ----
    List<JsonData> Items()
    {
        if (type == JsonType.Array) return list;
        if (type == JsonType.Object) return keys.ConvertAll(k => dict[k]);
        return new List<JsonData>();
    }

    public IEnumerator GetEnumerator() => Items().GetEnumerator();

    // ---- project customisation used by JSONObject ----
    public JsonBetterList<JSONObject> GetLists()
    {
        if (cachedList == null)
        {
            cachedList = new JsonBetterList<JSONObject>();
            foreach (JsonData d in Items()) cachedList.Add(new JSONObject(d));
        }
        return cachedList;
    }

    public JsonBetterList<string> GetKeys()
    {
        if (cachedKeys == null)
        {
            cachedKeys = new JsonBetterList<string>();
            if (type == JsonType.Object) foreach (string k in keys) cachedKeys.Add(k);
        }
        return cachedKeys;
    }

    public Dictionary<string, JSONObject> GetDictionary()
    {
        Dictionary<string, JSONObject> res = new Dictionary<string, JSONObject>();
        if (type == JsonType.Object) foreach (string k in keys) res[k] = new JSONObject(dict[k]);
        return res;
    }

    public Dictionary<string, JSONObject> ToDirectory() => GetDictionary();

    public void ResetList() { cachedList = null; }
    public void ResetKeys() { cachedKeys = null; }

    void Changed() { cachedList = null; cachedKeys = null; }
    InvalidOperationException Not(string what) => new InvalidOperationException("JsonData (" + type + ") is not " + what);

    // ---- conversions ----
    static InvalidCastException Bad(JsonData d, string what) =>
        new InvalidCastException("JsonData (" + (d == null ? "null" : d.type.ToString()) + ") doesn't hold " + what);
    static bool IsNum(JsonData d) => d != null && (d.type == JsonType.Int || d.type == JsonType.Long || d.type == JsonType.Double);
    static bool Whole(double x, double min, double max) => x == Math.Floor(x) && x >= min && x < max;

    public static explicit operator string(JsonData d)
    {
        if (d != null && d.type != JsonType.String) throw Bad(d, "a string");
        return d == null ? null : d.str;
    }

    /// <summary>Int; also a Long/Double whose value is a whole number in int range.</summary>
    public static explicit operator int(JsonData d)
    {
        // Also accepts a Long or Double holding a whole number in int range, so 3.0 gives 3 here,
        // while LitJson's cast throws unless the value is an Int.
        if (IsNum(d) && d.type == JsonType.Int) return d.ival;
        if (IsNum(d) && Whole((double)d, int.MinValue, int.MaxValue + 1.0)) return (int)(double)d;
        throw Bad(d, "an int");
    }

    public static explicit operator long(JsonData d)
    {
        if (IsNum(d) && d.type != JsonType.Double) return d.type == JsonType.Long ? d.lval : d.ival;
        if (IsNum(d) && Whole(d.dval, long.MinValue, 9.2233720368547758e18)) return (long)d.dval;
        throw Bad(d, "a long");
    }

    public static explicit operator double(JsonData d)
    {
        if (!IsNum(d)) throw Bad(d, "a number");
        return d.type == JsonType.Double ? d.dval : d.type == JsonType.Long ? d.lval : d.ival;
    }

    public static explicit operator bool(JsonData d)
    {
        if (d == null || d.type != JsonType.Boolean) throw Bad(d, "a bool");
        return d.bval;
    }

    public static implicit operator JsonData(string v) => v == null ? null : new JsonData(v);
    public static implicit operator JsonData(int v) => new JsonData(v);
    public static implicit operator JsonData(long v) => new JsonData(v);
    public static implicit operator JsonData(double v) => new JsonData(v);
    public static implicit operator JsonData(bool v) => new JsonData(v);

    // ---- text ----
    /// <summary>Compact JSON text.</summary>
    public string ToJson()
    {
        StringBuilder sb = new StringBuilder();
        WriteTo(sb);
        return sb.ToString();
    }

    internal void WriteTo(StringBuilder sb)
    {
        switch (type)
        {
            case JsonType.Object:
            case JsonType.Array:
                bool obj = type == JsonType.Object;
                sb.Append(obj ? '{' : '[');
                for (int i = 0; i < Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    if (obj) { JsonMapper.WriteString(keys[i], sb); sb.Append(':'); }
                    JsonData d = this[i];
                    if (d == null) sb.Append("null"); else d.WriteTo(sb);
                }
                sb.Append(obj ? '}' : ']');
                break;
            case JsonType.String: JsonMapper.WriteString(str, sb); break;
            case JsonType.Int: sb.Append(ival.ToString(CultureInfo.InvariantCulture)); break;
            case JsonType.Long: sb.Append(lval.ToString(CultureInfo.InvariantCulture)); break;
            case JsonType.Double: JsonMapper.WriteReal(dval.ToString("R", CultureInfo.InvariantCulture), sb); break;
            case JsonType.Boolean: sb.Append(bval ? "true" : "false"); break;
            default: sb.Append("null"); break;
        }
    }

    /// <summary>Strings give themselves, numbers/bools their invariant text,
    /// objects/arrays "JsonData object"/"JsonData array" (use ToJson() for JSON text).</summary>
    public override string ToString()
    {
        switch (type)
        {
            case JsonType.Object: return "JsonData object";
            case JsonType.Array: return "JsonData array";
            case JsonType.String: return str;
            case JsonType.Int: return ival.ToString(CultureInfo.InvariantCulture);
            case JsonType.Long: return lval.ToString(CultureInfo.InvariantCulture);
            // Numbers use invariant round-trip text here, so 1.5 is always "1.5", while LitJson's
            // ToString uses the current culture and can give "1,5".
            case JsonType.Double: return dval.ToString("R", CultureInfo.InvariantCulture);
            case JsonType.Boolean: return bval.ToString();
            default: return "Uninitialized JsonData";
        }
    }
}
