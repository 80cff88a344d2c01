using System;
using System.Collections;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using ProtoBuf;

namespace PeldaDex.Common
{
    /// <summary>
    /// Writes protobuf contract objects as indented, text-format style nested braces by reflecting
    /// over their ProtoMember properties.
    /// </summary>
    public class ProtoBufTextFormatter
    {
        public static string ToString(object obj)
        {
            StringWriter sw = new StringWriter();
            IndentedTextWriter iw = new IndentedTextWriter(sw);

            Write(obj, iw);

            return sw.ToString();
        }

        private static void Write(object obj, IndentedTextWriter w)
        {
            Type type = obj.GetType();
            // A contract type that overrides ToString is printed with that override instead of
            // being expanded field by field.
            if (
                Attribute.IsDefined(type, typeof(ProtoContractAttribute)) &&
                !type.IsEnum &&
                // In this case, proto isn't treating the data like a normal protobuf message,
                // so we can't use reflection & ProtoMemberAttributes like normal
                !DeclaresToString(type))
            {
                w.WriteLine("{");
                w.Indent++;

                foreach (PropertyInfo p in type.GetProperties())
                {
                    // If the message is ProtoMember'ed, print it
                    var attrib = (ProtoMemberAttribute)Attribute.GetCustomAttribute(
                         p, typeof(ProtoMemberAttribute));

                    if (attrib != null)
                    {
                        var val = p.GetValue(obj, null);
                        // Null members are skipped, matching protobuf, where unset optional fields
                        // are not shown.
                        if (val != null)
                        {
                            // Each element of a List<T> member is written on its own line under
                            // the member's name, which is how repeated fields appear in protobuf
                            // text.
                            foreach (var item in ToEnum(p.PropertyType, val))
                            {
                                w.Write(p.Name);
                                w.Write(": ");
                                Write(item, w);
                            }
                        }
                    }
                }

                w.Indent--;
                w.WriteLine("}");
            }
            else
            {
                // Its a 'normal' object, so just write it as a string
                w.WriteLine(obj); // Use the class's ToString method
            }
        }

        private static bool DeclaresToString(Type type)
        {
            // A type-level ToString found on a base class other than object still counts as
            // declared.
            var method = type.GetMethod("ToString", Type.EmptyTypes);
            return method != null && method.DeclaringType != typeof(object);
        }

        // Convert an object's sequence to an enumerator of items
        private static IEnumerable ToEnum(Type type, object obj)
        {
            // Only List<T> is expanded. Arrays and other collections are printed as a single
            // value.
            if (type.IsGenericType && typeof(List<>) == type.GetGenericTypeDefinition())
            {
                foreach (var i in (IEnumerable)obj)
                    yield return i;
            }
            else yield return obj;
        }
    }
}
