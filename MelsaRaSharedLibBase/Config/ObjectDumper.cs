using System.Collections;
using System.Reflection;

namespace MelsaRa.Shared.Lib.Base.Config
{
    /// <summary>Writes an object's public fields and properties as text, down to a given depth.</summary>
    public static class ObjectDumper
    {
        public static void Write(object element, int depth, TextWriter writer, bool includeNonPublic)
        {
            WriteObject(element, "", depth, writer, includeNonPublic);
        }

        private static void WriteObject(object? element, string prefix, int depth, TextWriter writer, bool includeNonPublic)
        {
            if (element == null || element is ValueType || element is string)
            {
                writer.WriteLine(prefix + Format(element));
                return;
            }
            if (element is IEnumerable enumerable)
            {
                foreach (var item in enumerable)
                {
                    if (depth > 0)
                        WriteObject(item, prefix + "  ", depth - 1, writer, includeNonPublic);
                    else
                        writer.WriteLine(prefix + "  " + Format(item));
                }
                return;
            }
            var flags = BindingFlags.Instance | BindingFlags.Public | (includeNonPublic ? BindingFlags.NonPublic : 0);
            writer.WriteLine(prefix + element.GetType().Name);
            foreach (var member in element.GetType().GetMembers(flags))
            {
                object? value;
                try
                {
                    if (member is FieldInfo f)
                        value = f.GetValue(element);
                    else if (member is PropertyInfo p && p.GetIndexParameters().Length == 0 && p.CanRead)
                        value = p.GetValue(element);
                    else
                        continue;
                }
                catch (Exception ex)
                {
                    value = "<" + ex.GetType().Name + ">";
                }
                if (depth > 0 && value != null && !(value is ValueType) && !(value is string))
                {
                    writer.WriteLine(prefix + "  " + member.Name + ":");
                    WriteObject(value, prefix + "    ", depth - 1, writer, includeNonPublic);
                }
                else
                {
                    writer.WriteLine(prefix + "  " + member.Name + "=" + Format(value));
                }
            }
        }

        private static string Format(object? value) =>
            value == null ? "null" : value is string s ? "\"" + s + "\"" : value.ToString() ?? "";
    }
}
