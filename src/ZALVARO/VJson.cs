/*
 * Reads a relaxed JSON text, with unquoted keys, // line comments and #/$ colors, into a
 * VJsonElement tree, and writes a tree back out through its ToString. Decode wraps the text in a
 * private VStringReader and calls Parse, which looks at the next significant character and hands
 * off to a ParseX routine. Objects and arrays call Parse again for each member, and every routine
 * reports through its out parameter the position where its caller resumes. ReadNext skips
 * whitespace and comments to the next significant character, and ReadWord cuts out one token,
 * quoted or bare. Errors raise VJsonDecodeException or a runtime exception, which Decode logs
 * before returning null.
 */
using System;

namespace ZALVARO
{
    public class VJson
    {
        /// <summary>
        /// 将简化Json数据编码成标准json。
        /// </summary>
        public static string Encode(VJsonElement data)
        {
            // A null argument throws here, since the formatting is left to VJsonElement.ToString.
            return data.ToString();
        }

        public static VJsonElement ReadAttri(VJsonElement ele, string key, VJsonElement def)
        {
            // A null element returns the fallback, so a missing parent can be passed straight in.
            if (ele == null)
                return def;
            return ele.Read(key, def);
        }

        public static VJsonElement DecodeFile(string filename)
        {
            // The file is read before Decode runs, so a read error throws to the caller instead of
            // being logged and turned into null.
            string cfg = System.IO.File.ReadAllText(filename);
            return Decode(cfg);
        }

        /// <summary>
        /// 将简化json数据解析成json对象。
        /// 简化json的数据中省略了一些不必须部分。
        /// 1.键名不用加引号
        /// 2.可以使用“//"写注释
        /// 解析失败时返回null。
        /// </summary>
        public static VJsonElement Decode(string text)
        {
            try
            {
                VStringReader sr = new VStringReader(text);
                int to = 0;
                // Only the first value is parsed, and text after it is not examined.
                object o = Parse(sr, 0, out to);
                // Objects and arrays already come back as VJsonElement, while a bare scalar such
                // as 5 is wrapped in a new one; empty or blank text, or a literal null, makes
                // Parse return null, so GetType throws and the catch returns null.
                if (o.GetType() == typeof(VJsonElement))
                    return o as VJsonElement;

                return new VJsonElement(o);
            }
            catch (Exception ex)
            {
                // Logs the whole input together with the message, and the exception itself goes no
                // further.
                VLog.AddLog("Decode Json Error:" + text + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sets to to pos first, so returning null at the end of the text leaves the caller's
        /// position where it was.
        /// </summary>
        private static object Parse(VStringReader sr, int pos, out int to)
        {
            to = pos;
            char ch = '\0';
            pos = sr.ReadNext(pos, out ch);
            if (pos < 0) return null;

            if (ch == '{')
            {
                return ParseElement(sr, pos, out to);
            }
            else if (ch == '[')
            {
                return ParseArray(sr, pos,out to);
            }
            else if (ch == '"')
            {
                return ParseString(sr, pos, out to);
            }
            else if (ch == '+' || ch == '-' || ch == '.' || ('0' <= ch && ch <= '9'))
            {
                // A leading sign, point or digit selects a number, and t, T, f or F selects a
                // boolean, so an unquoted word like fast also ends up in ParseBoolean and throws
                // there.
                return ParseNumber(sr, pos,out to);
            }
            else if (ch == 't' || ch == 'T' || ch == 'f' || ch == 'F')
            {
                return ParseBoolean(sr, pos, out to);
            }
            else if (ch == 'n' || ch == 'N')
            {
                return ParseNull(sr, pos, out to);
            }
            else if (ch == '#' || ch == '$')
            {
                return ParseColor(sr, pos, out to);
            }

            throw new VJsonDecodeException("invalid ch:"+ch);
        }

        /// <summary>
        /// pos points at the opening brace; each pass reads a key, requires a colon, parses the
        /// value that follows and then requires a comma or closing brace, and to ends one past that
        /// brace.
        /// </summary>
        private static VJsonElement ParseElement(VStringReader sr, int pos, out int to)
        {
            VJsonElement ele = new VJsonElement();
            string key;

            char ch = '\0';
            pos = sr.ReadNext(pos + 1, out ch);
            while (ch != '}')
            {
                // Quotes are stripped from the key, so quoted and bare keys read the same; pos
                // becomes the place where ReadWord stopped, normally the colon.
                VJson.ReadKey(sr, pos, out key, out pos);
                pos = sr.ReadNext(pos, out ch);
                if (ch != ':')
                {
                    throw new VJsonDecodeException("invalid ch:"+ch);
                }

                // For a bare value, Parse leaves pos on the separator that follows it; for a
                // nested object or array, one past its closing bracket.
                object o = VJson.Parse(sr, pos+1, out pos);
                ele.Add(key, o);
                pos = sr.ReadNext(pos, out ch);
                if (ch != ',' && ch != '}')
                {
                    throw new VJsonDecodeException("invalid ch:" + ch);
                }
                else if (ch == ',')
                {
                    // After a comma the loop tests the next character, so {a:1,} ends cleanly at
                    // the brace.
                    pos = sr.ReadNext(pos + 1, out ch);
                }
            }

            to = pos + 1;
            return ele;
        }

        /// <summary>
        /// Works like ParseElement but without keys; for [1, 2] the passes read 1, see a comma,
        /// read 2 and see the bracket, and a trailing comma before the bracket is accepted.
        /// </summary>
        private static VJsonElement ParseArray(VStringReader sr, int pos,out int to)
        {
            VJsonElement ele = new VJsonElement();
            char ch = '\0';

            pos = sr.ReadNext(pos + 1, out ch);
            while (ch != ']')
            {
                object o = VJson.Parse(sr, pos, out pos);
                ele.Add(o);
                pos = sr.ReadNext(pos, out ch);
                if (ch != ',' && ch != ']')
                {
                    throw new VJsonDecodeException("parse array error!");
                }else if( ch == ','){
                    pos = sr.ReadNext(pos+1,out ch);
                }
            }

            to = pos + 1;
            return ele;
        }

        /// <summary>
        /// ReadWord already drops the surrounding quotes and turns each backslash-quote into a
        /// quote; Trim then also removes any quote characters left at either end of the content.
        /// </summary>
        private static object ParseString(VStringReader sr, int pos, out int to)
        {
            string s = sr.ReadWord(pos, out to);
            s = s.Trim(new char[] { '"' });
            return s;
        }

        private static object ParseNumber(VStringReader sr, int pos, out int to)
        {
            string s = sr.ReadWord(pos,out to);
            // A point, an exponent or a value past the int range makes a double, read with a
            // decimal point whatever the culture.
            int e = 0;
            // 12 gives the int 12; 1.5 and 3e2 give the doubles 1.5 and 300; 3000000000 does not
            // fit in an int and becomes a double; text that neither parser accepts, such as a lone
            // minus sign, gives 0.0.
            if (0 <= s.IndexOfAny(new char[] { '.', 'e', 'E' }) || !int.TryParse(s, out e))
            {
                double d = 0;
                double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d);
                return d;
            }
            return e;
        }

        private static object ParseBoolean(VStringReader sr, int pos, out int to)
        {
            string str = sr.ReadWord(pos, out to);
            // The comparison ignores case, so TRUE and False are both accepted.
            if (str.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                return true;
            if (str.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                return false;
            throw new VJsonDecodeException("invalid boolean:" + str);
        }

        private static object ParseColor(VStringReader sr, int pos, out int to)
        {
            string str = sr.ReadWord(pos, out to);
            try
            {
                // A dollar prefix is dropped, so $Red goes to FromHtml as the named color Red,
                // while a # prefix is kept, so #FF0000 is read as hex; any failure becomes a
                // decode error.
                if (str[0] == '$')
                    str = str.Substring(1);
                return System.Drawing.ColorTranslator.FromHtml(str);
            }
            catch (Exception)
            {
                throw new VJsonDecodeException("invalid color:" + str);
            }
        }

        private static object ParseNull(VStringReader sr, int pos, out int to)
        {
            string str = sr.ReadWord(pos, out to);
            str = str.Trim();
            // Any casing of null is accepted, and the null reference returned is stored as the
            // value.
            if (str.Equals("null", StringComparison.CurrentCultureIgnoreCase))
                return null;
            throw new VJsonDecodeException("invalid null:" + str);
        }
        
        /// <summary>
        /// Moves to the first significant character, reads one word there and strips its quotes; it
        /// returns true in every case and reports problems only by throwing.
        /// </summary>
        private static bool ReadKey(VStringReader sr, int from, out string key, out int to)
        {
            char ch = '\0';

            from = sr.ReadNext(from, out ch);
            string word = sr.ReadWord(from,out to);
            key = word.Trim(new char[] { '"' });

            return true;
        }

        /// <summary>
        /// Holds the whole input; positions passed in and out are indexes into it, and -1 means the
        /// end of the text.
        /// </summary>
        private class VStringReader
        {
            private String m_text = "";

            public VStringReader(String text)
            {
                m_text = text;
            }
            /// <summary>
            /// Returns the index of the first character at or after pos that is not a space, tab,
            /// CR, LF or part of a // comment, with that character in ch; when none is left, or pos
            /// is out of range, it returns -1 and ch stays '\0'.
            /// </summary>
            public int ReadNext(int pos, out char ch)
            {
                ch = '\0';
                if (pos < 0 || m_text.Length <= pos)
                    return -1;

                while (pos < m_text.Length)
                {
                    char c = m_text[pos];
                    if (c == ' ' || c == '\t' || c == '\r' || c == '\n')
                    {
                        pos++;
                        continue;
                    }

                    // The comment is skipped up to its newline, which the next pass treats as
                    // whitespace; quoted strings are consumed whole by ReadWord, so a // inside
                    // one never reaches this check.
                    if (c == '/' && pos + 1 < m_text.Length && m_text[pos + 1] == '/')
                    {
                        for (; pos < m_text.Length; pos++)
                        {
                            if (m_text[pos] == '\n')
                                break;
                        }
                        continue;
                    }

                    break;
                }
                if (pos < m_text.Length)
                {
                    ch = m_text[pos];
                    return pos;
                }
                return -1;
            }

            public string ReadWord(int pos,out int to)
            {
                // Scans for a closing quote that is not preceded by a backslash; to becomes the
                // next significant character after it, or -1 if the quote is never closed, in
                // which case the rest of the text is taken.
                if (m_text[pos] == '"')
                {
                    int save = pos;
                    for (pos++; pos < m_text.Length; pos++)
                    {
                        if (m_text[pos] == '"' && m_text[pos-1]!='\\')
                            break;
                    }
                    if (pos >= m_text.Length)
                    {
                        to = -1;
                        string str = m_text.Substring(save + 1);
                        return str.Replace("\\\"", "\"");
                    }
                    char ch = '\0';
                    to = ReadNext(pos + 1, out ch);
                    string s= m_text.Substring(save + 1, pos - save - 1);
                    return s.Replace("\\\"", "\"");
                }

                // A bare word runs to the next comma, bracket, brace or colon, to a following //,
                // or to the end of the text, and is trimmed, so inner spaces stay part of it; to
                // points at the separator itself, not past it.
                to = m_text.IndexOfAny(new char[] { ',', ']', '}', ':' }, pos);
                // A line comment after the word ends it too; ReadNext skips the comment.
                int cmt = m_text.IndexOf("//", pos, StringComparison.Ordinal);
                if (cmt >= 0 && (to < 0 || cmt < to)) to = cmt;
                string exp = "";
                if (to < 0)
                {
                    exp = m_text.Substring(pos);
                }
                else
                {
                    exp = m_text.Substring(pos, to - pos);
                }

                return exp.Trim();
            }
        }
    }
}
