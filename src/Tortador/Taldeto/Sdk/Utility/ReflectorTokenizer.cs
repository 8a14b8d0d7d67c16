using System.Collections.Generic;
using System.Text;

namespace Tortador.Taldeto.Sdk.Utility
{
    /// <summary>
    /// Splits Reflector paths such as "Orders[0].Entity.Amount", "Addresses[Billing].Entity" or
    /// "Method(a,b).Name". A dot inside brackets or parentheses does not split; a part that is
    /// absent is null.
    /// </summary>
    public static class ReflectorTokenizer
    {
        private static readonly char[] OpenChars = { '[', '(' };

        /// <summary>
        /// "Orders[0].Entity.Amount" gives "Orders[0]"; a path without a dot is returned whole.
        /// </summary>
        public static string GetBaseMember(string member)
        {
            int at = IndexOfTopLevelDot(member);
            return at < 0 ? member : member.Substring(0, at);
        }

        /// <summary>
        /// "Orders[0].Entity.Amount" gives "Entity.Amount"; null for the last segment.
        /// </summary>
        public static string GetChildMember(string member)
        {
            int at = IndexOfTopLevelDot(member);
            return at < 0 ? null : member.Substring(at + 1);
        }

        /// <summary>
        /// "Orders[0].Entity" and "Method(a,b)" give "Orders" and "Method".
        /// </summary>
        public static string GetBaseMemberName(string member)
        {
            string baseMember = GetBaseMember(member);
            int at = baseMember.IndexOfAny(OpenChars);
            return at < 0 ? baseMember : baseMember.Substring(0, at);
        }

        /// <summary>
        /// "Addresses[Billing]" gives "Billing"; null without brackets.
        /// </summary>
        public static string GetBracketIndex(string baseMember)
        {
            return GetEnclosed(baseMember, '[');
        }

        /// <summary>
        /// "Method(a,b)" gives "a,b"; null without parentheses.
        /// </summary>
        public static string GetFunctionParameters(string baseMember)
        {
            return GetEnclosed(baseMember, '(');
        }

        /// <summary>
        /// Splits on separator outside brackets and parentheses. escapeChar before a separator
        /// keeps it as text: "a,b\,c" split on "," with '\\' gives "a" and "b,c".
        /// </summary>
        public static string[] SafeSplit(this string text, string separator, char escapeChar)
        {
            var parts = new List<string>();
            var part = new StringBuilder();
            int depth = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == escapeChar && string.CompareOrdinal(text, i + 1, separator, 0, separator.Length) == 0)
                {
                    part.Append(separator);
                    i += separator.Length;
                    continue;
                }
                if (depth == 0 && string.CompareOrdinal(text, i, separator, 0, separator.Length) == 0)
                {
                    parts.Add(part.ToString());
                    part.Length = 0;
                    i += separator.Length - 1;
                    continue;
                }
                if (c == '[' || c == '(')
                    depth++;
                else if ((c == ']' || c == ')') && depth > 0)
                    depth--;
                part.Append(c);
            }
            parts.Add(part.ToString());
            return parts.ToArray();
        }

        private static int IndexOfTopLevelDot(string member)
        {
            int depth = 0;
            for (int i = 0; i < member.Length; i++)
            {
                char c = member[i];
                if (c == '[' || c == '(')
                    depth++;
                else if (c == ']' || c == ')')
                    depth--;
                else if (c == '.' && depth == 0)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The text inside the first bracket or parenthesis, when it opens with open, up to its
        /// match (or the end when unclosed).
        /// </summary>
        private static string GetEnclosed(string baseMember, char open)
        {
            int start = baseMember.IndexOfAny(OpenChars);
            if (start < 0 || baseMember[start] != open)
                return null;

            int depth = 0;
            for (int i = start; i < baseMember.Length; i++)
            {
                char c = baseMember[i];
                if (c == '[' || c == '(')
                    depth++;
                else if ((c == ']' || c == ')') && --depth == 0)
                    return baseMember.Substring(start + 1, i - start - 1);
            }
            return baseMember.Substring(start + 1);
        }
    }
}
