/*
 * Holds the per-event matching state passed through ReflectionHelper's callback, and two string
 * helpers: one trims the last path segment, one escapes text for the log.
 */
using System;

namespace InfoMHost
{
    internal class DataDOMParamContext
    {
        public object Instance;
        public string[] MemberNames;
        public string[] MemberValues;
        public object EventParam;
        public object RelatedNode;
        public System.Text.RegularExpressions.Regex ReplaceNSReg;

        public DataDOMParamContext()
        {
        }
    }

    public class StringEx
    {
        public StringEx()
        {
        }

        /// <summary>
        /// Drops the last separator and everything after it, e.g. "root/group/field" to
        /// "root/group"; with no separator it returns empty.
        /// </summary>
        public static string ReduceStringSplit(string data, char ch)
        {
            for ( int i = data.Length - 1; i >= 0; i-- )
            {
                if ( data[i] == ch )
                    return data.Substring( 0, i );
            }

            return string.Empty;
        }

        public static string ToXmlText(string data)
        {
            // The ampersand is replaced first, so the "&" in "&lt;" is not escaped a second time.
            data = data.Replace("&", "&amp;");
            data = data.Replace("<", "&lt;");
            return data;
        }
    } // StringEx
}
