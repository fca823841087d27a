/*
 * Writes a text dump of an object's public instance fields and properties using reflection. The
 * static Write overloads open or take a writer, print a header line from ToString, and hand the
 * object to a fresh dumper. Its WriteObject prints scalars, walks collections, and puts an
 * object's members on one tab-aligned line before recursing into its reference-typed members.
 * Instance state is the writer, pos (characters written since the last line break, used for tab
 * stops), level (current nesting, also the indent) and depth (the nesting limit), which bounds
 * recursion even when objects refer to each other.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;

namespace GartarioWCFLibrary.HelperClass
{
    /// <summary>
    /// Dumps the public fields and properties of an object as text.
    /// </summary>
    public class ObjectDumper
    {
        private TextWriter writer;
        private int pos;
        private int level;
        private int depth;

        /// <summary>
        /// Writes the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        public static void Write(object element, string strPath)
        {
            // Depth 0 prints only the top-level members, so references show as placeholders and
            // are not descended into.
            Write(element, 0, strPath);
        }

        /// <summary>
        /// Writes the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        public static void Write(object element, int depth, string strPath, bool bAppend = true)
        {
            StreamWriter oStreamWriter;
            try
            {
                // bAppend defaults to true, so repeated dumps collect in one file; a path that
                // cannot be opened makes the call return without output.
                oStreamWriter = new StreamWriter(strPath, bAppend);
            }
            catch
            {
                return;
            }
            if (element != null)
            {
                Write(element, depth, oStreamWriter);
            }
            oStreamWriter.Close();
        }

        /// <summary>
        /// Writes the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="depth">The depth.</param>
        public static void Write(object element, int depth, TextWriter log)
        {
            // The element must be non-null here because its ToString builds the header; the path
            // overload checks this before calling.
            ObjectDumper dumper = new ObjectDumper(depth);
            dumper.writer = log;
            dumper.Write("--" + element.ToString() + "\n\r");
            dumper.WriteObject(null, element);
            dumper.Write("\n\r");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectDumper"/> class.
        /// </summary>
        /// <param name="depth">The depth.</param>
        public ObjectDumper(int depth)
        {
            this.depth = depth;
        }

        /// <summary>
        /// Writes the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        private void Write(string s)
        {
            if (s != null)
            {
                writer.Write(s);
                // pos counts only text written through this method, so indentation from
                // WriteIndent is not part of the tab-stop arithmetic.
                pos += s.Length;
            }
        }

        private void WriteIndent()
        {
            for (int i = 0; i < level; i++) writer.Write("  ");
        }

        private void WriteLine()
        {
            writer.WriteLine();
            pos = 0;
        }

        private void WriteTab()
        {
            // Writes two spaces and then pads to the next multiple of 8: from pos 5 the two spaces
            // reach 7 and one more reaches 8, while from pos 6 they reach 8 and no padding
            // follows.
            Write("  ");
            while (pos % 8 != 0) Write(" ");
        }

        /// <summary>
        /// Writes the object.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="element">The element.</param>
        private void WriteObject(string prefix, object element)
        {
            // Strings are tested here because they also implement IEnumerable and would otherwise
            // be dumped character by character.
            if (element == null || element is ValueType || element is string)
            {
                WriteIndent();
                Write(prefix);
                WriteValue(element);
                WriteLine();
            }
            else
            {
                IEnumerable enumerableElement = element as IEnumerable;
                if (enumerableElement != null)
                {
                    foreach (object item in enumerableElement)
                    {
                        // A nested collection gets a "..." marker line and is expanded one level
                        // deeper only while level is below depth; other items, including objects,
                        // are dumped at the current level with the same prefix.
                        if (item is IEnumerable && !(item is string))
                        {
                            WriteIndent();
                            Write(prefix);
                            Write("...");
                            WriteLine();
                            if (level < depth)
                            {
                                level++;
                                WriteObject(prefix, item);
                                level--;
                            }
                        }
                        else
                        {
                            WriteObject(prefix, item);
                        }
                    }
                }
                else
                {
                    // Members arrive in reflection order, and methods and events are filtered out
                    // below, leaving only fields and properties.
                    MemberInfo[] members = element.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance);
                    WriteIndent();
                    Write(prefix);
                    bool propWritten = false;
                    foreach (MemberInfo member in members)
                    {
                        FieldInfo field = member as FieldInfo;
                        PropertyInfo property = member as PropertyInfo;
                        if (field != null || property != null)
                        {
                            if (propWritten)
                            {
                                WriteTab();
                            }
                            else
                            {
                                propWritten = true;
                            }
                            Write(member.Name);
                            Write("=");
                            Type t = field != null ? field.FieldType : property.PropertyType;
                            if (t.IsValueType || t == typeof(string))
                            {
                                // A getter that throws leaves the value after "=" blank instead of
                                // aborting the dump.
                                try
                                {
                                    WriteValue(field != null ? field.GetValue(element) : property.GetValue(element, null));
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                // Reference members only get a placeholder on this line; their
                                // contents follow in the second pass.
                                if (typeof(IEnumerable).IsAssignableFrom(t))
                                {
                                    Write("...");
                                }
                                else
                                {
                                    Write("{ }");
                                }
                            }
                        }
                    }
                    if (propWritten) WriteLine();
                    // In the second pass, each non-null reference-typed member is dumped on the
                    // following lines one indent deeper, labelled with its name and ": ", and
                    // values that fail to read are skipped.
                    if (level < depth)
                    {
                        foreach (MemberInfo member in members)
                        {
                            FieldInfo field = member as FieldInfo;
                            PropertyInfo property = member as PropertyInfo;
                            if (field != null || property != null)
                            {
                                Type t = field != null ? field.FieldType : property.PropertyType;
                                if (!(t.IsValueType || t == typeof(string)))
                                {
                                    try
                                    {
                                        object value = field != null ? field.GetValue(element) : property.GetValue(element, null);
                                        if (value != null)
                                        {
                                            level++;
                                            WriteObject(member.Name + ": ", value);
                                            level--;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the value.
        /// </summary>
        /// <param name="o">The o.</param>
        private void WriteValue(object o)
        {
            if (o == null)
            {
                Write("null");
            }
            else if (o is DateTime)
            {
                // Checked before the ValueType branch because DateTime is a value type; only the
                // date part is written, in the current culture's short format.
                Write(((DateTime)o).ToShortDateString());
            }
            else if (o is ValueType || o is string)
            {
                Write(o.ToString());
            }
            else if (o is IEnumerable)
            {
                Write("...");
            }
            else
            {
                Write("{ }");
            }
        }
    }
}
