// Stand-in for the plugins' JSON extension methods (Hashtable.toJson): real JSON text of a tree of
// dictionaries, lists, strings, numbers and bools.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

public static class MiniJsonExtensions
{
    public static string toJson(this Hashtable obj)
    {
        StringBuilder sb = new StringBuilder();
        Write(sb, obj);
        return sb.ToString();
    }

    static void Write(StringBuilder sb, object value)
    {
        if (value == null)
        {
            sb.Append("null");
        }
        else if (value is string || value is char || value is Enum)
        {
            WriteString(sb, value.ToString());
        }
        else if (value is bool)
        {
            sb.Append((bool)value ? "true" : "false");
        }
        else if (value is IDictionary)
        {
            sb.Append('{');
            bool first = true;
            foreach (DictionaryEntry e in (IDictionary)value)
            {
                sb.Append(first ? "" : ",");
                first = false;
                WriteString(sb, e.Key.ToString());
                sb.Append(':');
                Write(sb, e.Value);
            }
            sb.Append('}');
        }
        else if (value is IEnumerable)
        {
            sb.Append('[');
            bool first = true;
            foreach (object item in (IEnumerable)value)
            {
                sb.Append(first ? "" : ",");
                first = false;
                Write(sb, item);
            }
            sb.Append(']');
        }
        else if (value is float || value is double)
        {
            double d = Convert.ToDouble(value);
            string text = value is float ? ((float)value).ToString("R", CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture);
            sb.Append(double.IsNaN(d) || double.IsInfinity(d) ? "null" : text);
        }
        else if (value is IConvertible)
        {
            sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
        else
        {
            WriteString(sb, value.ToString());
        }
    }

    static void WriteString(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (c < ' ')
                    {
                        sb.Append("\\u").Append(((int)c).ToString("x4"));
                    }
                    else
                    {
                        sb.Append(c);
                    }
                    break;
            }
        }
        sb.Append('"');
    }
}
