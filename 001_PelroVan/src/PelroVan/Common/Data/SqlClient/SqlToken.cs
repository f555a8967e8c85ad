/*
 * Handles SQL Server identifier tokens: enclosing a name in brackets or taking the brackets off,
 * and reading or adding the schema part of a dotted object name ("[dbo].[Table]", "dbo.Table").
 * Dots inside brackets belong to the name, not to the dotted path.
 */
using System.Collections.Generic;
using System.Text;

namespace Pelrovan.Common.Data.SqlClient
{
    public static class SqlToken
    {
        /// <summary>
        /// Encloses the token in brackets unless it already is; a closing bracket inside is doubled.
        /// </summary>
        public static string EnsureEnclosed(string token)
        {
            if (string.IsNullOrEmpty(token) || IsEnclosed(token))
            {
                return token;
            }
            return "[" + token.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Takes the surrounding brackets off the token, if it has them.
        /// </summary>
        public static string EnsureNotEnclosed(string token)
        {
            if (string.IsNullOrEmpty(token) || !IsEnclosed(token))
            {
                return token;
            }
            return token.Substring(1, token.Length - 2).Replace("]]", "]");
        }

        /// <summary>
        /// Puts the given schema in front of the name when the name has none.
        /// </summary>
        public static string EnsureSchemaIfMissing(string name, string schema)
        {
            if (string.IsNullOrEmpty(name) || FindSchema(name) != null)
            {
                return name;
            }
            return EnsureEnclosed(schema) + "." + EnsureEnclosed(name);
        }

        /// <summary>
        /// Returns the last part of a dotted name, that is the name without its schema.
        /// </summary>
        public static string RemoveSchema(string name)
        {
            List<string> parts = Split(name);
            return parts.Count == 0 ? name : parts[parts.Count - 1];
        }

        /// <summary>
        /// Returns the schema part of a dotted name (the part before the last), or null.
        /// </summary>
        public static string FindSchema(string name)
        {
            List<string> parts = Split(name);
            return parts.Count < 2 ? null : parts[parts.Count - 2];
        }

        private static bool IsEnclosed(string token)
        {
            return token.Length >= 2 && token[0] == '[' && token[token.Length - 1] == ']'
                && Split(token).Count == 1;
        }

        private static List<string> Split(string name)
        {
            List<string> parts = new List<string>();
            if (string.IsNullOrEmpty(name))
            {
                return parts;
            }
            StringBuilder part = new StringBuilder();
            bool inBrackets = false;
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (inBrackets && c == ']' && i + 1 < name.Length && name[i + 1] == ']')
                {
                    part.Append("]]");
                    i++;
                    continue;
                }
                if (c == '[' && part.Length == 0)
                {
                    inBrackets = true;
                }
                else if (c == ']' && inBrackets)
                {
                    inBrackets = false;
                }
                else if (c == '.' && !inBrackets)
                {
                    parts.Add(part.ToString());
                    part.Length = 0;
                    continue;
                }
                part.Append(c);
            }
            parts.Add(part.ToString());
            return parts;
        }
    }
}
