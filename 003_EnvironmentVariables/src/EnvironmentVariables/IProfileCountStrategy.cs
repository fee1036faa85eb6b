using System.Collections.Generic;

namespace EnvironmentVariables
{
    /// <summary>
    /// Counting of parent ids over runs: all ids seen, ids identified in at least one run (sparse)
    /// and ids identified in every run (full).
    /// </summary>
    public interface IProfileCountStrategy
    {
        void Add(string parentId, string precursorId, bool identified);
        void AddRange(IEnumerable<string> parentIds, string precursorId, bool identified);
        void finishedRun(bool first);
        void Clear();
        int SparseCount { get; }
        int FullCount { get; }
        int AllCount { get; }
    }
}
