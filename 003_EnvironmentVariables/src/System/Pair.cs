/*
 * Mutable generic holders that keep two or three values together in settable properties, each
 * filled by its constructor.
 */
namespace System
{
    public class Pair<T1, T2>
    {
        public T1 First
        {
            set; get;
        }

        public T2 Second
        {
            set; get;
        }

        public Pair(T1 f, T2 s)
        {
            this.First = f;
            this.Second = s;
        }
    }

    /// <summary>
    /// The same holder with a Third slot; the constructor sets all three values.
    /// </summary>
    public class Pair<T1, T2, T3>
    {
        public T1 First
        {
            set; get;
        }

        public T2 Second
        {
            set; get;
        }

        public T3 Third
        {
            set; get;
        }

        public Pair(T1 f, T2 s, T3 t)
        {
            this.First = f;
            this.Second = s;
            this.Third = t;
        }
    }
}
