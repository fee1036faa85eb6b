using System;
using System.Collections.Generic;

namespace System
{
    /// <summary>
    /// A bool that may also be unknown; the default value is UNKNOWN.
    /// </summary>
    public enum TriStateBool
    {
        UNKNOWN = 0,
        TRUE = 1,
        FALSE = 2
    }

    /// <summary>
    /// Orders TRUE first, then UNKNOWN, then FALSE, by mapping each value to a rank.
    /// </summary>
    public class TriStateTrueUnknownFalseOrder : IComparer<TriStateBool>
    {
        private static int[] ORDER;
        static TriStateTrueUnknownFalseOrder()
        {
            // The enum values must cast to distinct indices 0 to 2 for this table.
            ORDER = new int[3];
            ORDER[(int)TriStateBool.UNKNOWN] = 1;
            ORDER[(int)TriStateBool.TRUE] = 0;
            ORDER[(int)TriStateBool.FALSE] = 2;
        }
        public int Compare(TriStateBool x, TriStateBool y)
        {
            return CompareValues(x, y);
        }

        public static int CompareValues(TriStateBool x, TriStateBool y)
        {
            return ORDER[(int)x].CompareTo(ORDER[(int)y]);
        }
    }

    public static class TriStateBoolMethods
    {
        /// <summary>
        /// null maps to UNKNOWN.
        /// </summary>
        public static TriStateBool Parse(bool? value)
        {
            return value == null ? TriStateBool.UNKNOWN : ((bool)value ? TriStateBool.TRUE : TriStateBool.FALSE);
        }
    }
}
