/*
 * Text helpers that trim trailing whitespace and prefix every line with tabs, each using a regex
 * built on first use and kept in a static field.
 */
using System;
using System.Text.RegularExpressions;
namespace Dalrania
{
    public static class Format
    {
        private static Regex IndentRegex = null;
        private static Regex RemoveTrailingWhitespaceRegex = null;
        public static String RemoveTrailingWhitespace(String source)
        {
            if (RemoveTrailingWhitespaceRegex == null)
            {
                RemoveTrailingWhitespaceRegex = new Regex(@"(.*?)(?:\s*)$", RegexOptions.Compiled);
            }
            return RemoveTrailingWhitespaceRegex.Replace(source, "$1");
        }
        public static String Indent(String source, int level)
        {
            if (IndentRegex == null)
            {
                // Multiline makes ^ and $ match at every line, so "a\nb" at level 2 becomes
                // "\t\ta\n\t\tb".
                IndentRegex = new Regex(@"^(.*?)$", RegexOptions.Multiline | RegexOptions.Compiled);
            }
            return IndentRegex.Replace(source, new String('\t', level) + "$1");
        }
    }
}
