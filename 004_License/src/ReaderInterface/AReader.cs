namespace ReaderInterface
{
    /// <summary>
    /// Reads text line by line from a source that has to be closed after use.
    /// </summary>
    public abstract class AReader
    {
        /// <summary>
        /// The next line, or null at the end.
        /// </summary>
        public abstract string ReadLine();

        public abstract string ReadToEnd();

        public abstract void Close();
    }
}
