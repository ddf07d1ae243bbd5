/*
 * A recursive-descent reader turns JSON text into JsonObject, JsonArray and plain .NET values, and
 * a recursive writer turns such values back into compact text. All parsing methods share one
 * string and one cursor passed by ref. Each one consumes its own token and leaves the cursor just
 * past it, and ParseValue dispatches on the first non-whitespace character. Malformed input is
 * signalled by FormatException, which only TryDeserializeObject catches and turns into false.
 * Writing chooses a form from each value's runtime type, testing strings, booleans and
 * floating-point numbers before the broader IConvertible, dictionary and enumerable cases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Reads JSON text into JsonObject, JsonArray, string, bool, null and numbers: a number without
    /// fraction or exponent that fits is a long, any other a double. Writes those values back.
    /// </summary>
    public static class SimpleJson
    {
        /// <summary>
        /// False, with a null result, when the text is not one complete JSON value.
        /// </summary>
        public static bool TryDeserializeObject(string json, out object result)
        {
            result = null;
            if (json == null)
            {
                return false;
            }

            // This cursor is shared by every parse step through ref and ends just past the last
            // character consumed.
            int index = 0;
            try
            {
                object value = ParseValue(json, ref index);
                // Trailing whitespace is allowed, but any other text after the first value, as in
                // "1 2", leaves index short of the length and gives false.
                SkipWhitespace(json, ref index);
                if (index != json.Length)
                {
                    return false;
                }
                result = value;
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        #region Parsing

        private static object ParseValue(string json, ref int index)
        {
            // Leading whitespace is skipped here, so callers need not skip it first.
            SkipWhitespace(json, ref index);
            // Empty or whitespace-only input ends here, and so does a value missing after ':' or
            // ','.
            if (index >= json.Length)
            {
                throw new FormatException();
            }

            char c = json[index];
            if (c == '{')
            {
                return ParseObject(json, ref index);
            }
            if (c == '[')
            {
                return ParseArray(json, ref index);
            }
            if (c == '"')
            {
                return ParseString(json, ref index);
            }
            // Only '-' or a digit starts a number, so "+1" or ".5" fall through to the word checks
            // and are rejected.
            if (c == '-' || char.IsDigit(c))
            {
                return ParseNumber(json, ref index);
            }
            // TryWord matches a prefix only, so "truex" returns true here and the stray 'x' then
            // fails the caller's end or punctuation check.
            if (TryWord(json, ref index, "true"))
            {
                return true;
            }
            if (TryWord(json, ref index, "false"))
            {
                return false;
            }
            if (TryWord(json, ref index, "null"))
            {
                return null;
            }
            throw new FormatException();
        }

        private static JsonObject ParseObject(string json, ref int index)
        {
            JsonObject obj = new JsonObject();
            // Steps over the '{' that ParseValue has already seen.
            index++;
            SkipWhitespace(json, ref index);
            // Peek gives '\0' past the end, so an unterminated "{" reaches the loop and fails the
            // quote check instead of indexing out of range.
            if (Peek(json, index) == '}')
            {
                index++;
                return obj;
            }

            while (true)
            {
                SkipWhitespace(json, ref index);
                if (Peek(json, index) != '"')
                {
                    throw new FormatException();
                }
                string name = ParseString(json, ref index);
                SkipWhitespace(json, ref index);
                Expect(json, ref index, ':');
                obj[name] = ParseValue(json, ref index);
                SkipWhitespace(json, ref index);
                // A comma must be followed by another member, so {"a":1,} loops back and fails the
                // quote check.
                if (Peek(json, index) == ',')
                {
                    index++;
                    continue;
                }
                Expect(json, ref index, '}');
                return obj;
            }
        }

        private static JsonArray ParseArray(string json, ref int index)
        {
            JsonArray array = new JsonArray();
            index++;
            SkipWhitespace(json, ref index);
            if (Peek(json, index) == ']')
            {
                index++;
                return array;
            }

            while (true)
            {
                array.Add(ParseValue(json, ref index));
                SkipWhitespace(json, ref index);
                // A trailing comma, as in [1,], sends ParseValue to ']', which none of its
                // branches accept, so it throws.
                if (Peek(json, index) == ',')
                {
                    index++;
                    continue;
                }
                Expect(json, ref index, ']');
                return array;
            }
        }

        private static string ParseString(string json, ref int index)
        {
            StringBuilder sb = new StringBuilder();
            // Steps over the opening quote, and the loop stops at the first quote that is not
            // escaped.
            index++;
            while (index < json.Length)
            {
                char c = json[index++];
                if (c == '"')
                {
                    return sb.ToString();
                }
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }

                // A backslash as the last character leaves the loop and reaches the same throw as
                // a missing closing quote.
                if (index >= json.Length)
                {
                    break;
                }
                c = json[index++];
                switch (c)
                {
                    case '"':
                    case '\\':
                    case '/':
                        sb.Append(c);
                        break;
                    case 'b':
                        sb.Append('\b');
                        break;
                    case 'f':
                        sb.Append('\f');
                        break;
                    case 'n':
                        sb.Append('\n');
                        break;
                    case 'r':
                        sb.Append('\r');
                        break;
                    case 't':
                        sb.Append('\t');
                        break;
                    case 'u':
                        int code;
                        if (index + 4 > json.Length ||
                            !int.TryParse(json.Substring(index, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                        {
                            throw new FormatException();
                        }
                        sb.Append((char)code);
                        index += 4;
                        break;
                    default:
                        throw new FormatException();
                }
            }
            // The input ended before a closing quote.
            throw new FormatException();
        }

        private static object ParseNumber(string json, ref int index)
        {
            int start = index;
            bool is_integer = true;
            // The scan takes sign, digit, dot and exponent characters in any order and leaves
            // validation to TryParse, so "1-2" is read as one token and rejected.
            while (index < json.Length && "+-0123456789.eE".IndexOf(json[index]) >= 0)
            {
                // '-' is not in this set because a leading minus still allows an integer. A minus
                // inside an exponent always comes with an 'e' or 'E', which already marks the
                // number.
                if ("+.eE".IndexOf(json[index]) >= 0)
                {
                    is_integer = false;
                }
                index++;
            }

            string text = json.Substring(start, index - start);
            long integer;
            // For example, "12" gives long 12 and "12.0" gives double 12. "99999999999999999999"
            // has an integer shape but overflows long, so it falls through and becomes a double of
            // about 1E20.
            if (is_integer && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out integer))
            {
                return integer;
            }
            double number;
            // NumberStyles.Float takes a sign, a decimal point and an exponent, so "1.5e3" gives
            // 1500.
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number;
            }
            throw new FormatException();
        }

        private static bool TryWord(string json, ref int index, string word)
        {
            // At most word.Length characters are compared, so "tru" at the end of the input
            // compares unequal and returns false rather than throwing.
            if (string.CompareOrdinal(json, index, word, 0, word.Length) != 0)
            {
                return false;
            }
            index += word.Length;
            return true;
        }

        private static char Peek(string json, int index)
        {
            // The '\0' sentinel never matches the punctuation that callers test for, so running
            // past the end turns into a FormatException.
            return index < json.Length ? json[index] : '\0';
        }

        private static void Expect(string json, ref int index, char c)
        {
            if (Peek(json, index) != c)
            {
                throw new FormatException();
            }
            index++;
        }

        private static void SkipWhitespace(string json, ref int index)
        {
            while (index < json.Length && char.IsWhiteSpace(json[index]))
            {
                index++;
            }
        }

        #endregion

        #region Writing

        /// <summary>
        /// JSON text of a value: dictionaries as objects, other enumerables as arrays, numbers in the
        /// invariant culture. Characters outside printable ASCII are written as \u escapes, so the
        /// text survives any encoding.
        /// </summary>
        internal static string SerializeValue(object value)
        {
            StringBuilder sb = new StringBuilder();
            WriteValue(sb, value);
            return sb.ToString();
        }

        private static void WriteValue(StringBuilder sb, object value)
        {
            if (value == null)
            {
                sb.Append("null");
            }
            else if (value is string || value is char || value is Enum)
            {
                // A char is written as a one-character string, and an Enum is written as its
                // ToString text.
                WriteString(sb, value.ToString());
            }
            else if (value is bool)
            {
                sb.Append((bool)value ? "true" : "false");
            }
            else if (value is double || value is float)
            {
                // A float is widened to double, and the "R" format keeps enough digits for the
                // text to read back as the same double.
                sb.Append(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is IConvertible && !(value is DateTime))
            {
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (value is IDictionary<string, object>)
            {
                sb.Append('{');
                bool first = true;
                foreach (KeyValuePair<string, object> member in (IDictionary<string, object>)value)
                {
                    // A comma goes before every entry except the first, so no trailing comma is
                    // written.
                    sb.Append(first ? "" : ",");
                    WriteString(sb, member.Key);
                    sb.Append(':');
                    WriteValue(sb, member.Value);
                    first = false;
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
                    WriteValue(sb, item);
                    first = false;
                }
                sb.Append(']');
            }
            else
            {
                // Any value not matched above, such as a DateTime, is written as a quoted string
                // of its invariant text.
                WriteString(sb, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        private static void WriteString(StringBuilder sb, string text)
        {
            sb.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    default:
                        if (c < ' ' || c > '~')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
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

        #endregion
    }
}
