/*
 * Collects general-purpose extension helpers for list and set filling, seeded shuffles, number
 * formatting and tolerance checks. It also covers CSV cell quoting and splitting, image resizing,
 * case folding for sequences with bracketed parts, and numeric type tests. The CSV helpers work as
 * a pair on the double-quote character: ToCSVCell wraps a cell and doubles its quotes, and
 * ContextSplit with parseCSVCell undoes that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.ComponentModel;
using System.Reflection;
using System.Security.Cryptography;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Windows.Forms;

namespace EnvironmentVariables
{
    public static class TELVOTROExtensionMethods
    {
        /// <summary>
        /// Pads with fillerValue until index exists: a list of 2 with index 5 gets fillers at
        /// indices 2 to 5, and index 5 is then overwritten with value. A negative index fails in
        /// the List indexer.
        /// </summary>
        public static void SetIndex<T>(this List<T> list, int index, T value, T fillerValue = default(T))
        {
            while (index >= list.Count)
            {
                list.Add(fillerValue);
            }
            list[index] = value;
        }

        public static void Shuffle<T>(this IList<T> list)
        {
            // Seed 0 makes every call give the same permutation for lists of the same length.
            Random r = new Random(0);
            Shuffle(list, r);
        }

        public static bool IsNumber(this double value)
        {
            return !(Double.IsNaN(value) || Double.IsInfinity(value));
        }

        public static string ToFormattedString(this float value, string nanString = null)
        {
            return ToFormattedString((double)value, nanString);
        }

        /// <summary>
        /// A value of 1000 or more in magnitude gets the current culture's group separator in its
        /// integer part. For 1234567.5, dotIdx is 7 and the first group is 7 % 3 = 1 digit; cuts at
        /// 4 and 7 then give "1,234,567.5" under a comma-grouping culture. Smaller values use plain
        /// ToString, and NaN returns nanString if one is given.
        /// </summary>
        public static string ToFormattedString(this double value, string nanString = null)
        {
            if (Double.IsNaN(value))
            {
                if (nanString != null)
                {
                    return nanString;
                }
                else
                {
                    return Double.NaN.ToString();
                }
            }

            double absdouble = Math.Abs(value);
            string str = absdouble.ToString();
            if (absdouble < 1000d)
            {
                return value.ToString();
            }

            StringBuilder sb = new StringBuilder();
            if (value < 0)
            {
                sb.Append("-");
            }
            int dotIdx = str.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            if (dotIdx < 0) { dotIdx = str.Length; }
            string separator = "";
            int lastStartIdx = 0;

            // A remainder of 0 means the digit count is a multiple of 3, so the first group is
            // full: "123456" gives "123,456".
            int firstLength = dotIdx % 3;
            if (firstLength == 0) { firstLength = 3; }

            for (int cut = firstLength; cut <= dotIdx; cut += 3)
            {
                int finalCut = cut - lastStartIdx;
                string number = str.Substring(lastStartIdx, finalCut);

                sb.Append(separator);
                sb.Append(number);
                separator = NumberFormatInfo.CurrentInfo.NumberGroupSeparator;
                lastStartIdx = cut;
            }
            if (dotIdx < str.Length)
            {
                sb.Append(str.Substring(dotIdx, str.Length - dotIdx));
            }

            return sb.ToString();
        }

        public static string ToFormattedString(this int value)
        {
            return ToFormattedString((double)value, null);
        }

        public static bool IsNumber(this float value)
        {
            return !(Single.IsNaN(value) || Single.IsInfinity(value));
        }

        /// <summary>
        /// The comparison is strict, so a difference equal to the tolerance, or any pair with
        /// tolerance 0, is not equal.
        /// </summary>
        public static bool EqualsWithTolerance(this double a, double b, double tolerance)
        {
            return Math.Abs(a - b) < tolerance;
        }

        public static bool EqualsWithTolerance(this float a, float b, float tolerance)
        {
            return Math.Abs(a - b) < tolerance;
        }

        public static void SaveAddRange<T>(this List<T> list, IEnumerable<T> toAdd)
        {
            if (toAdd != null)
            {
                list.AddRange(toAdd);
            }
        }

        public static bool Contains(this string s, string value, StringComparison comparison)
        {
            return s.IndexOf(value, comparison) >= 0;
        }

        /// <summary>
        /// Fisher–Yates: each position from the end swaps with a random position at or before it. A
        /// null rng falls back to seed 0.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list, Random rng)
        {
            rng = rng == null ? new Random(0) : rng;
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = rng.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// Adds one column per public instance property, by name only, which makes them string
        /// columns. Each element becomes one row, in list order.
        /// </summary>
        public static DataTable ToDataTable<T>(this BindingList<T> list)
        {
            DataTable table = new DataTable(typeof(T).Name);
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var prop in props)
            {
                table.Columns.Add(prop.Name);
            }
            foreach (var tElement in list)
            {
                var values = new object[props.Length];
                for (int i = 0; i < props.Length; i++)
                {
                    values[i] = props[i].GetValue(tElement, null);
                }

                table.Rows.Add(values);
            }
            return table;
        }

        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
        {
            foreach (T elem in items)
            {
                set.Add(elem);
            }
        }

        /// <summary>
        /// Returns a reversed copy and leaves values unchanged.
        /// </summary>
        public static T[] Invert<T>(this T[] values)
        {
            T[] result = new T[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                result[result.Length - 1 - i] = values[i];
            }
            return result;
        }

        /// <summary>
        /// Not an extension: shuffles the given array in place and returns that same array.
        /// </summary>
        public static T[] Shuffle<T>(T[] values, Random rng)
        {
            rng = rng == null ? new Random(0) : rng;
            for (int i = values.Length; i > 1; i--)
            {
                int k = rng.Next(i);
                T value = values[k];
                values[k] = values[i - 1];
                values[i - 1] = value;
            }
            return values;
        }

        /// <summary>
        /// Uppercases ASCII lowercase letters only outside (...) and [...] groups, tracking nesting
        /// on a stack of expected closers: "ac(m)[ox]d" gives "AC(m)[ox]D". A closer that does not
        /// match the innermost open group is copied and closes nothing.
        /// </summary>
        public static string ToUpperPeptideSequence(this string sequence)
        {
            string upperSequence = "";
            int diff = (int)'A' - (int)'a';

            Stack<char> subSequenceMarkerStack = new Stack<char>();

            for (int i = 0; i < sequence.Length; i++)
            {
                bool toUpper = false;
                if (sequence[i] == '(')
                {
                    subSequenceMarkerStack.Push(')');
                }
                else
                {
                    if (sequence[i] == '[')
                    {
                        subSequenceMarkerStack.Push(']');
                    }
                    else
                    {

                        if (subSequenceMarkerStack.Count > 0 && sequence[i].Equals(subSequenceMarkerStack.Peek()))
                        {
                            subSequenceMarkerStack.Pop();
                        }
                        else

                            if (sequence[i] >= 'a' && sequence[i] <= 'z' && subSequenceMarkerStack.Count == 0)
                        {
                            toUpper = true;
                        }
                    }
                }
                if (toUpper)
                {
                    upperSequence += ((char)(sequence[i] + diff));
                }
                else
                {
                    upperSequence += sequence[i];
                }
            }
            return upperSequence;
        }

        /// <summary>
        /// Splits on separator but keeps separators inside double quotes: a,"b,c",d with ',' gives
        /// a, b,c and d. A cell that holds a quote without being wrapped at both ends, or an odd
        /// quote count, drops the quoted parsing and returns a plain Split. A line with no quote,
        /// or a quote used as separator, goes straight to that plain Split.
        /// </summary>
        public static string[] ContextSplit(this string line, char separator)
        {
            if (ContainsAny(line, CELL_WRAPPER) && !separator.Equals(CELL_WRAPPER))
            {
                List<string> cells = new List<string>();

                bool isOpen = false;
                bool isMalformed = false;
                int uneven = 0;

                string nextCell = "";
                int nextStart = 0;

                for (int i = 0; i < line.Length && !isMalformed; i++)
                {
                    if (line[i] == separator && !isOpen)
                    {
                        nextCell = line.Substring(nextStart, i - nextStart);
                        isMalformed = !isCellValid(nextCell, separator);
                        cells.Add(parseCSVCell(nextCell));
                        nextStart = i + 1;
                    }
                    else if (line[i] == CELL_WRAPPER)
                    {
                        isOpen = !isOpen;
                        uneven++;
                    }
                }
                nextCell = line.Substring(nextStart);
                // uneven counts every quote, including doubled ones inside a cell, so only an odd
                // total marks the line as malformed.
                isMalformed = isMalformed || (uneven & 1) != 0 || !isCellValid(nextCell, separator);

                if (!isMalformed)
                {
                    cells.Add(parseCSVCell(nextCell));
                    return cells.ToArray();
                }
                //else -> trust the user, ignore "
            }

            return line.Split(new char[] { separator });
        }

        private static bool isCellValid(string cell, char separator)
        {
            return !cell.ContainsAny(separator, CELL_WRAPPER) || cell.Length == 0
                || (cell.Length > 1 && cell[0] == CELL_WRAPPER && cell[cell.Length - 1] == CELL_WRAPPER);
        }

        /// <summary>
        /// True when any of chars occurs, since Split then yields more than one piece; null gives
        /// false.
        /// </summary>
        public static bool ContainsAny(this string line, params Char[] chars)
        {
            return line != null && line.Split(chars).Length > 1;
        }

        public static string ToCSVCell(this object o, char usedSeparator)
        {
            return ToCSVCell(o, usedSeparator + "");
        }

        /// <summary>
        /// Quotes the cell only when needed: say "hi" with ',' becomes "say ""hi""", and a,b
        /// becomes "a,b". Only the first character of usedSeparator counts for the first check. A
        /// failure, such as a null object, prints the stack trace and returns an empty string.
        /// </summary>
        public static string ToCSVCell(this object o, string usedSeparator)
        {
            try
            {
                String cell = o.ToString();
                bool containsSeparatorOrWrapper = cell.ContainsAny(CELL_WRAPPER, usedSeparator[0]);
                if (containsSeparatorOrWrapper)
                {
                    String wrappedQuotes = cell.Replace(CELL_WRAPPER_STRING_LIT, CELL_WRAPPER_STRING_LIT + CELL_WRAPPER_STRING_LIT);

                    if (wrappedQuotes.Length > cell.Length || cell.Contains(usedSeparator))
                    {
                        cell = CELL_WRAPPER_STRING_LIT + wrappedQuotes + CELL_WRAPPER_STRING_LIT;
                    }
                }
                return cell;
            }
            catch (Exception e)
            {
                Console.Write(e.StackTrace);
            }
            return "";
        }

        public static Image Resize(this Image img, int? width, int? height)
        {
            return Resize(img, width, height, InterpolationMode.HighQualityBicubic);
        }

        /// <summary>
        /// Returns the same instance without converting or copying.
        /// </summary>
        public static Image ToBitmap(this Image img)
        {
            return img;
        }

        /// <summary>
        /// A missing dimension keeps the aspect ratio: a 200 × 100 image given only height 50 gets
        /// width 200 / (100 / 50) = 100. With neither dimension given, or with the given ones
        /// already matching, the original object is returned. Otherwise a new Bitmap is returned,
        /// and the original is not disposed.
        /// </summary>
        public static Image Resize(this Image img, int? width, int? height, InterpolationMode mode)
        {
            if (width.HasValue || height.HasValue)
            {
                int imgWidth = img.Width;
                int imgHeight = img.Height;

                if (width.HasValue && width != imgWidth || height.HasValue && height != imgHeight)
                {
                    int newWidth = width.HasValue ? (int)width : (int)(imgWidth / ((double)imgHeight / (double)height));
                    int newHeight = height.HasValue ? (int)height : (int)(imgHeight / ((double)imgWidth / (double)width));
                    Bitmap resizedImage = new Bitmap(newWidth, newHeight);

                    Graphics g = Graphics.FromImage(resizedImage);
                    g.InterpolationMode = mode;

                    g.DrawImage(img, 0, 0, newWidth, newHeight);
                    g.Dispose();

                    return resizedImage;
                }
            }

            return img;
        }

        static readonly char CELL_WRAPPER = '"';
        static readonly String CELL_WRAPPER_STRING_LIT = CELL_WRAPPER + "";

        /// <summary>
        /// Removes one outer pair of quotes and turns each doubled quote back into one. A cell
        /// without both outer quotes is returned unchanged.
        /// </summary>
        public static string parseCSVCell(String cell)
        {
            if (cell.Length > 1 && cell[0] == CELL_WRAPPER && cell[cell.Length-1] == CELL_WRAPPER)
            {
                cell = cell.Substring(1, cell.Length - 2);
                cell = cell.Replace(CELL_WRAPPER_STRING_LIT + CELL_WRAPPER_STRING_LIT, CELL_WRAPPER_STRING_LIT);
            }
            return cell;
        }

        /// <summary>
        /// Checks the boxed runtime type, so null, char, bool and numeric strings give false.
        /// </summary>
        public static bool IsNumber(this object value)
        {
            return value is sbyte
                    || value is byte
                    || value is short
                    || value is ushort
                    || value is int
                    || value is uint
                    || value is long
                    || value is ulong
                    || value is float
                    || value is double
                    || value is decimal;
        }

        /// <summary>
        /// Uses the TypeCode, so an enum counts by its underlying integer type, while nullable
        /// types, char and bool do not count.
        /// </summary>
        public static bool IsNumericType(this Type t)
        {
            TypeCode tc = Type.GetTypeCode(t);
            switch (tc)
            {
                case TypeCode.Byte:
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.SByte:
                case TypeCode.Single:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    return true;
            }
            return false;
        }
    }
}
