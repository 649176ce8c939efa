using System;
using System.Collections;
using System.Text;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    public sealed class StringUtils
    {
        /// <summary>
        /// Sixteen spaces; TabsToSpaces can take at most this many, so tabWidth must be 16 or less.
        /// </summary>
        private static string SPACES = new String("                ".ToCharArray());

        #region Construction and finalization

        private StringUtils()
        {}
	
        #endregion

        /// <summary>
        /// counts the number of occurences of 'ch' in 'str'.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="ch"></param>
        /// <returns>Number of occurences of 'ch' in 'str'.</returns>
        public static int OccurencesOf(string str, char ch)
        {
            int result = 0;
            if (str != null)
            {
                for (int i = 0; i < str.Length; i ++)
                {
                    if (str[i] == ch)
                        result ++;
                }
            }
            return result;
        }

        /// <summary>
        /// counts the number of occurences of 'subString' in 'str'.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="subString"></param>
        /// <returns>Number of occurences of 'subString' in 'str'.</returns>
        public static int OccurencesOf(string str, string subString)
        {
            int count = 0;
            // Counts matches that do not overlap: "aaaa" with "aa" gives 2. An empty subString
            // never ends the loop.
            for (int index = str.IndexOf(subString); index > -1; index = str.IndexOf(subString))
            {
                count ++;
                str = str.Substring(index + subString.Length,str.Length - (index + subString.Length));
            }
				
            return count;
        }

        public static int LineCount(string str) 
        {
            // A null or empty string counts as one line. A trailing newline adds an empty last
            // line.
            return OccurencesOf(str,'\n') + 1;
        }
	
        public static int MaxLineLength(string str)
        {
            int result = 0;
            if (str != null)
            {
                string[] lines = StringToArray(str);
                if (lines != null)
                {
                    for (int i = 0; i < lines.Length; i ++)
                    {
                        if (lines[i].Length > result)
                            result = lines[i].Length;
                    }
                }
            }
            return result; 
        }

        /// <summary>
        /// returns the left subString of 'str' from 0 until 'ch'.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static string LeftString(string str, char ch)
        {
            int index = str.IndexOf(ch);
            // Returns the whole string when ch is missing, and "" when ch is first.
            if (index > 0)
                str = str.Substring(0,index);
            else if (index == 0)
                str = "";
            return str;
        }

        /// <summary>
        /// returns the right subString of 'str' from 'ch' until str.Length.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static string RightString(string str, char ch)
        {
            int index = str.IndexOf(ch);
            // Returns the whole string when ch is missing.
            if (index >= 0)
                str = str.Substring(index + 1);
            return str;
        }

        public static string Wrap(string str, int count)
        {
            // Null and short strings come back unchanged before count is checked, so a bad count
            // passes for them.
            if (str == null || str.Length <= count)
                return str;

            if (count < 1)
                throw new ArgumentException("count = " + count);

            string[] text = StringToArray(str);
            StringBuilder result = new StringBuilder();
            int x = text.Length - 1;
				
            for (int i = 0 ; i <= x ; ++ i)
            {
                string line = text[i];
                // Hard cut every count characters, with no word breaks. For example, "abcdefg"
                // with 3 gives "abc\ndef\ng".
                while (line.Length > count)
                {
                   result.Append(line.Substring(0,count) + "\n");
                   line = line.Substring(count);
                }
                result.Append(line);
                if (i != x)
                    result.Append('\n');
            }
            return result.ToString();
        }

        /// <summary>
        /// replaces the occurences of 'oldSubString' with 'newSubString'.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="oldSubString"></param>
        /// <param name="newSubString"></param>
        /// <returns></returns>
        public static string ReplaceAll(string str, string oldSubString, string newSubString)
        {
            // Searches again just after each inserted replacement. An empty oldSubString never
            // ends the loop.
            for (int index = str.IndexOf(oldSubString); (index > -1); index = str.IndexOf(oldSubString, index + (newSubString != null ? newSubString.Length : 0)))
            {
                string temp1 = str.Substring(0,index);
                string temp2 = str.Substring(index + oldSubString.Length,str.Length - (index + oldSubString.Length));
                if (newSubString != null)
                    str = temp1 + newSubString + temp2;
                else
                    str = temp1 + temp2;
            }
            return str;
        }

        /// <summary>
        /// appends the character 'character' to 'str' and returns the new string object.
        /// In case of a backspace character the last character will be removed.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="character"></param>
        /// <returns></returns>
        public static string AddChar(string str, char character)
        {
            // Drops control characters except backspace (8) and line feed (10).
            if (character < 32 && character != 8 // backspace
                && character != 10) // return
                return str; // do not add if control character other than backspace or return

            if (str == null)
                str = new String("".ToCharArray());
            if (character == 8) { // backspace
                if (str.Length > 0)
                    str = str.Substring(0,str.Length - 1);
            } else {
                char[] temp = new char[1];
                temp[0] = character;
                str += new String(temp);
            }
            return str;
        }

        /// <summary>
        /// return a new string with all '\t' characters replaced by 'tabWidth' times a ' '.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="tabWidth"></param>
        /// <returns></returns>
        public static string TabsToSpaces(string str, int tabWidth)
        {
            for (int index = str.IndexOf('\t'); index >= 0; index = str.IndexOf('\t'))
            {
                // Fills to the next tab stop, counted from the start of the string, not the line.
                // With width 4, a tab at index 6 becomes 2 spaces.
                int fill = index % tabWidth;
                if (fill == 0)
                {
                    str = str.Substring(0,index) + SPACES.Substring(0,tabWidth)
                        + str.Substring(index + 1);
                }
                else
                {
                    str = str.Substring(0,index) + SPACES.Substring(0,tabWidth - fill)
                        + str.Substring(index + 1);
                }
            }
            return str;
        }

        public static string[] StringToArray(string str)
        {
            if (str == null)
                return null;

            // The empty string gives one empty line, matching LineCount.
            if (str.Equals(""))
                return new string[] {""};

            if (LineCount(str) == 1)
                return new string[] {str};

            IList list = new System.Collections.ArrayList(1);
            string temp = str;

            while (temp != null)
            {
                int index = temp.IndexOf("\n");
                string txt;

                if (index >= 0)
                {
                    // LeftString gives "" when the newline comes first, so empty lines are kept.
                    txt = LeftString(temp,'\n');
                    temp = temp.Substring(index + 1);
                }
                else
                {
                    txt = temp;
                    temp = null;
                }
                if (txt != null)
                    list.Add(txt);
            }
            int x = list.Count;
            string[] result = new string[x];
            for (int i = 0; i < x; i ++)
                result[i] = (string) list[i];
            return result;
        }

        public static string ArrayToString(string[] array)
        {
            string result = new String("".ToCharArray());
            for (int i = 0; i < array.Length; i ++)
            {
                // Every element gets a trailing newline, so StringToArray on the result adds one
                // extra empty line.
                result = result + array[i] + "\n";
            }
            return result;
        }

        public static string LeftPadd(string str, char padd, int length)
        {
            return Padd(str, padd, length, false);
        }

        public static string RightPadd(string str, char padd, int length)
        {
            return Padd(str, padd, length, true);
        }

        public static string Padd(string str, char padd, int length, bool rightJustify)
        {
            StringBuilder buf = new StringBuilder(length);
            // A negative remaining adds no padding; longer strings are never cut.
            int remaining = length - str.Length;
            // The name is inverted: rightJustify puts padding on the left, so RightPadd pads the
            // front.
            if (rightJustify) {
                for (int i = 0; i < remaining; i ++)
                    buf.Append(padd);
                buf.Append(str);
            } else {
                buf.Append(str);
                for (int i = 0; i < remaining; i ++)
                    buf.Append(padd);
            }
            return buf.ToString();
        }
    }
}
