/*
 * Joins items' text by appending glue after every item and then cutting the last glue off; items 1
 * and 2 with ", " give "1, 2".
 */
using System.Collections;
using System.Text;

namespace PeldaDex.Common
{
    public class StringUtilities
    {
        public static string Join(string glue, IEnumerable objects)
        {
            StringBuilder sb = new StringBuilder();
            foreach (object o in objects)
            {
                sb.Append(o);
                sb.Append(glue);
            }

            string tmp = sb.ToString();
            return tmp.Length > 0 ? tmp.Substring(0, tmp.Length - glue.Length) : string.Empty;
        }
    }
}
