// Stand-in for LitJson (not served by the package registry); only the members the project calls.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace LitJson;

public class JsonException : Exception
{
    public JsonException(string message) : base(message) { }
}

public static class JsonMapper
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    const BindingFlags Members = BindingFlags.Public | BindingFlags.Instance;

    /// <summary>Parses JSON text. Throws JsonException on malformed text; a top-level "null" gives null.</summary>
    public static JsonData ToObject(string json)
    {
        if (json == null) throw new ArgumentNullException("json");
        return new Parser(json).Document();
    }

    /// <summary>Maps JSON onto T: public fields of classes and lists of them.</summary>
    public static T ToObject<T>(string json)
    {
        return (T)ToType(ToObject(json), typeof(T));
    }

    public static string ToJson(object obj)
    {
        StringBuilder sb = new StringBuilder();
        Write(obj, sb);
        return sb.ToString();
    }

    // ---- JsonData -> typed object: public fields of classes, lists, strings, numbers, bools ----
    static object ToType(JsonData d, Type t)
    {
        if (t == typeof(JsonData)) return d;
        if (d == null || d.GetJsonType() == JsonType.None) return t.IsValueType ? Activator.CreateInstance(t) : null;
        JsonType jt = d.GetJsonType();
        if (t == typeof(string)) return d.ToString();
        if (t.IsPrimitive)
        {
            object v = jt == JsonType.Int ? (int)d : jt == JsonType.Long ? (long)d : jt == JsonType.Double ? (double)d : jt == JsonType.Boolean ? (object)(bool)d : (string)d;
            return Convert.ChangeType(v, t, Inv);
        }
        if (jt == JsonType.Array && typeof(IList).IsAssignableFrom(t))
        {
            IList l = (IList)Activator.CreateInstance(t);
            Type et = t.IsGenericType ? t.GetGenericArguments()[0] : typeof(object);
            foreach (JsonData item in d) l.Add(ToType(item, et));
            return l;
        }
        if (jt != JsonType.Object) throw new JsonException("Can't map JSON " + jt + " to " + t.FullName);

        object o = Activator.CreateInstance(t);
        foreach (string k in d.Keys)
        {
            // Only public fields are filled here; LitJson also fills public writable properties,
            // which keep their default values in this stub.
            FieldInfo f = t.GetField(k, Members);
            if (f != null) f.SetValue(o, ToType(d[k], f.FieldType));
        }
        return o;
    }

    // ---- object -> JSON text: JsonData, strings, numbers, bools, lists, public fields of objects ----
    static void Write(object v, StringBuilder sb)
    {
        if (v == null) { sb.Append("null"); return; }
        if (v is JsonData) { ((JsonData)v).WriteTo(sb); return; }
        if (v is string) { WriteString((string)v, sb); return; }
        if (v is bool) { sb.Append((bool)v ? "true" : "false"); return; }
        if (v is double || v is float) { WriteReal(((IFormattable)v).ToString("R", Inv), sb); return; }
        if (v.GetType().IsPrimitive) { sb.Append(Convert.ToString(v, Inv)); return; }

        bool first = true;
        if (v is IEnumerable)
        {
            sb.Append('[');
            foreach (object item in (IEnumerable)v) Member(null, item, sb, ref first);
            sb.Append(']');
            return;
        }
        sb.Append('{');
        // Only public fields are written here, while LitJson's ToJson also writes public readable
        // properties.
        foreach (FieldInfo f in v.GetType().GetFields(Members)) Member(f.Name, f.GetValue(v), sb, ref first);
        sb.Append('}');
    }

    static void Member(string name, object value, StringBuilder sb, ref bool first)
    {
        if (!first) sb.Append(',');
        first = false;
        if (name != null) { WriteString(name, sb); sb.Append(':'); }
        Write(value, sb);
    }

    /// <summary>Invariant round-trip text ("R"); integral values get ".0" so they read back as doubles.</summary>
    internal static void WriteReal(string r, StringBuilder sb)
    {
        // NaN and infinities are written as null here, while LitJson's writer prints their number
        // text as it is.
        if (!char.IsDigit(r[r.Length - 1])) r = "null"; // NaN, Infinity
        else if (r.IndexOfAny(new[] { '.', 'E', 'e' }) < 0) r += ".0";
        sb.Append(r);
    }

    internal static void WriteString(string s, StringBuilder sb)
    {
        if (s == null) { sb.Append("null"); return; }
        sb.Append('"');
        foreach (char c in s)
        {
            int k = "\"\\\n\r\t\b\f".IndexOf(c);
            if (k >= 0) sb.Append('\\').Append("\"\\nrtbf"[k]);
            else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
            else sb.Append(c);
        }
        sb.Append('"');
    }

    // ---- JSON text -> JsonData ----
    sealed class Parser
    {
        readonly string s;
        int i;

        public Parser(string text) { s = text; }

        public JsonData Document()
        {
            if (s.Length > 0 && s[0] == '\uFEFF') i = 1;
            JsonData v = Value();
            Ws();
            if (i < s.Length) throw Err("Unexpected text after the JSON value");
            return v;
        }

        JsonException Err(string m) { return new JsonException(m + " at position " + i); }

        void Ws() { while (i < s.Length && (s[i] == ' ' || s[i] == '\t' || s[i] == '\n' || s[i] == '\r')) i++; }

        char Peek()
        {
            Ws();
            if (i >= s.Length) throw Err("Unexpected end of JSON");
            return s[i];
        }

        JsonData Value()
        {
            // Only double-quoted strings are read, and comments are rejected as unexpected
            // characters, while LitJson's reader accepts single-quoted strings and comments by
            // default.
            char c = Peek();
            if (c == '{')
            {
                i++;
                JsonData o = new JsonData();
                o.SetJsonType(JsonType.Object);
                if (Peek() == '}') { i++; return o; }
                while (true)
                {
                    if (Peek() != '"') throw Err("Expected a string key");
                    string k = Str();
                    if (Peek() != ':') throw Err("Expected ':'");
                    i++;
                    o[k] = Value();
                    c = Peek();
                    i++;
                    if (c == '}') return o;
                    if (c != ',') throw Err("Expected ',' or '}'");
                }
            }
            if (c == '[')
            {
                i++;
                JsonData a = new JsonData();
                a.SetJsonType(JsonType.Array);
                if (Peek() == ']') { i++; return a; }
                while (true)
                {
                    a.Add(Value());
                    c = Peek();
                    i++;
                    if (c == ']') return a;
                    if (c != ',') throw Err("Expected ',' or ']'");
                }
            }
            if (c == '"') return new JsonData(Str());
            if (c == '-' || (c >= '0' && c <= '9')) return Num();
            if (Lit("true")) return new JsonData(true);
            if (Lit("false")) return new JsonData(false);
            if (Lit("null")) return null;
            throw Err("Unexpected character '" + c + "'");
        }

        bool Lit(string w)
        {
            if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) return false;
            i += w.Length;
            return true;
        }

        string Str()
        {
            i++; // opening quote
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                if (i >= s.Length) throw Err("Unterminated string");
                char c = s[i++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (i >= s.Length) throw Err("Unterminated string");
                char e = s[i++];
                int k = "\"\\/bfnrt".IndexOf(e);
                if (k >= 0) { sb.Append("\"\\/\b\f\n\r\t"[k]); continue; }
                int h;
                if (e != 'u' || i + 4 > s.Length || !int.TryParse(s.Substring(i, 4), NumberStyles.AllowHexSpecifier, Inv, out h))
                    throw Err("Bad escape");
                sb.Append((char)h);
                i += 4;
            }
        }

        JsonData Num()
        {
            int start = i;
            bool real = false;
            if (s[i] == '-') i++;
            Digits();
            if (i < s.Length && s[i] == '.') { real = true; i++; Digits(); }
            if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
            {
                real = true;
                i++;
                if (i < s.Length && (s[i] == '+' || s[i] == '-')) i++;
                Digits();
            }
            string t = s.Substring(start, i - start);
            if (!real)
            {
                int n;
                if (int.TryParse(t, NumberStyles.AllowLeadingSign, Inv, out n)) return new JsonData(n);
                long l;
                if (long.TryParse(t, NumberStyles.AllowLeadingSign, Inv, out l)) return new JsonData(l);
            }
            return new JsonData(double.Parse(t, NumberStyles.Float, Inv));
        }

        void Digits()
        {
            int st = i;
            while (i < s.Length && s[i] >= '0' && s[i] <= '9') i++;
            if (i == st) throw Err("Digit expected");
        }
    }
}
