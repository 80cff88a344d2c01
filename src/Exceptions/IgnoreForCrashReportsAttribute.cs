/*
 * IsSet reports whether a type, or any base class, carries this marker attribute.
 */
using System;

namespace PeldaDex.Common.Exceptions
{
    [AttributeUsage(AttributeTargets.Class)]
    public class IgnoreForCrashReportsAttribute : Attribute
    {
        public static bool IsSet(Type type)
        {
            return type.GetCustomAttributes(typeof(IgnoreForCrashReportsAttribute), true).Length > 0;
        }
    }
}
