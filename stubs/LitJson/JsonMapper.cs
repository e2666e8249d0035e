// Stand-in for LitJson: JsonMapper.ToJson and JsonWriter, handing on to System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LitJson
{
    public static class JsonMapper
    {
        // Plain objects as their public properties then public fields; lists, arrays and dictionaries; DateTime as invariant text.
        public static string ToJson(object obj)
        {
            StringBuilder sb = new StringBuilder();
            JsonWriter writer = new JsonWriter(sb);
            WriteValue(writer.w, obj);
            writer.Flush();
            return sb.ToString();
        }

        static void WriteValue(Utf8JsonWriter w, object obj)
        {
            switch (obj)
            {
                case null: w.WriteNullValue(); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case char c: w.WriteStringValue(c.ToString()); return;
                case DateTime d: w.WriteStringValue(d.ToString(DateTimeFormatInfo.InvariantInfo)); return;
                case float or double: w.WriteNumberValue(Convert.ToDouble(obj)); return;
                case decimal m: w.WriteNumberValue(m); return;
                case ulong u: w.WriteNumberValue(u); return;
                case Enum or sbyte or byte or short or ushort or int or uint or long: w.WriteNumberValue(Convert.ToInt64(obj)); return;
                case IDictionary dict:
                    w.WriteStartObject();
                    foreach (DictionaryEntry p in dict) { w.WritePropertyName((string)p.Key); WriteValue(w, p.Value); }
                    w.WriteEndObject();
                    return;
                case IEnumerable list:
                    w.WriteStartArray();
                    foreach (object x in list) WriteValue(w, x);
                    w.WriteEndArray();
                    return;
            }
            w.WriteStartObject();
            foreach (PropertyInfo p in obj.GetType().GetProperties())
                if (p.CanRead && p.GetIndexParameters().Length == 0) { w.WritePropertyName(p.Name); WriteValue(w, p.GetValue(obj)); }
            foreach (FieldInfo f in obj.GetType().GetFields())
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj));
            }
            w.WriteEndObject();
        }
    }

    /// <summary>
    /// Structural mistakes, such as a value where a property name is due or an end with no matching
    /// start, raise Utf8JsonWriter's InvalidOperationException here, where LitJson's JsonWriter
    /// throws JsonException.
    /// </summary>
    public class JsonWriter
    {
        readonly StringBuilder sb;
        readonly MemoryStream ms = new MemoryStream();
        internal readonly Utf8JsonWriter w;

        public JsonWriter(StringBuilder sb)
        {
            this.sb = sb;
            w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        // Moves what was written so far into the StringBuilder.
        internal void Flush()
        {
            w.Flush();
            sb.Append(Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length));
            ms.SetLength(0);
        }

        public void WriteObjectStart() { w.WriteStartObject(); Flush(); }
        public void WriteObjectEnd() { w.WriteEndObject(); Flush(); }
        public void WriteArrayStart() { w.WriteStartArray(); Flush(); }
        public void WriteArrayEnd() { w.WriteEndArray(); Flush(); }
        public void WritePropertyName(string name) { w.WritePropertyName(name); Flush(); }
        public void Write(string value) { w.WriteStringValue(value); Flush(); }
        public void Write(int value) { w.WriteNumberValue(value); Flush(); }
    }
}
