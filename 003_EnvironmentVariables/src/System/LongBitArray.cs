/*
 * Stores bits in an array of 64-bit words that grows on demand, with bit i in word i/64 at
 * position i%64. Increment can also treat the words as one unbounded little-endian counter.
 */
using System;

namespace System
{
    public class LongBitArray
    {
        private static readonly int SUBBITSIZE = 64;
        private ulong[] data;
        private int size;

        public LongBitArray()
        {
            data = new ulong[1];
        }

        public LongBitArray(int size)
        {
            // Rounded up: a size of 100 gives two words and a size of 63 gives one. The indexer
            // adds words later when needed.
            int avail = (int)Math.Ceiling(((double)size) / (double)SUBBITSIZE);
            data = new ulong[avail];
        }

        public LongBitArray(bool[] values) : this(values.Length)
        {
            for (int i = 0; i < values.Length; i++)
            {
                this[i] = values[i];
            }
        }

        /// <summary>
        /// Fills whole words, so with a size of 100 and true, all 128 bits of both words read as
        /// set.
        /// </summary>
        public LongBitArray(int size, bool initValue) : this(size)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = initValue ? ulong.MaxValue : 0UL;
            }
        }

        public bool this[int index]
        {
            get
            {
                // Reading or writing past the end grows the array first, so an out-of-range read
                // returns false instead of throwing.
                int arrindex = getRespectiveDataPartIndex(ref index);
                return getFlag(data[arrindex], index);
            }
            set
            {
                int arrindex = getRespectiveDataPartIndex(ref index);
                data[arrindex] = setFlag(data[arrindex], value, index);
            }
        }

        /// <summary>
        /// Adds one with carry: a word is incremented, and only if it wrapped to 0 does the carry
        /// move to the next word, added on demand. Example: words {MaxValue} become {0, 1}.
        /// </summary>
        public void Increment()
        {
            int index = -1;
            do
            {
                index++;
                if (index >= data.Length)
                {
                    expandDataArray(index);
                }
                data[index]++;
            } while (data[index] == 0);
        }

        private void expandDataArray(int targetIndex)
        {
            // Grows to exactly targetIndex + 1 words and copies the old ones; the new words start
            // at zero.
            ulong[] newArray = new ulong[targetIndex + 1];
            for (int i = 0; i < data.Length; i++)
            {
                newArray[i] = data[i];
            }

            data = newArray;
        }

        private int getRespectiveDataPartIndex(ref int index)
        {
            int datapartindex = index / SUBBITSIZE;
            if (datapartindex >= data.Length)
            {
                expandDataArray(datapartindex);
            }

            // Turns the global bit index into its position inside the word, so 130 gives word 2
            // and position 2.
            index = index - (SUBBITSIZE * datapartindex);
            return datapartindex;
        }

        private static ulong setFlag(ulong data, bool value, int position)
        {
            if (value)
            {
                ulong flag = 1UL << position;
                data = data | flag;
            }
            else
            {
                ulong flag = ~(1UL << position);
                data = data & flag;
            }

            return data;
        }

        private static bool getFlag(ulong data, int position)
        {
            return (data & (1UL << position)) != 0;
        }
    }
}
