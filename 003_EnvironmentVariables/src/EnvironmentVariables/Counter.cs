/*
 * Tracks which parent IDs are identified across a series of runs, in two variants: one keyed only
 * by parent ID and one that also keeps, per parent, the set of precursor IDs behind it. Callers
 * feed a run's observations through Add or AddRange, then call finishedRun, passing true for the
 * first run. That call folds the run into the sparse set (parents identified in any finished run)
 * and the full set, then empties the per-run data for the next run. The full set grows only on
 * calls with first set to true and otherwise can only shrink. A global record of everything added
 * grows with each Add and is not reset between runs.
 */
using System.Collections.Generic;

namespace EnvironmentVariables
{
    public class PrecursorBasedProfileIDCounter : IProfileCountStrategy
    {
        /// <summary>
        /// Parent ID to the precursor IDs identified in the current run; emptied by finishedRun.
        /// </summary>
        private Dictionary<string, HashSet<string>> identifiedPerRun;
        /// <summary>
        /// Parent ID to every precursor ID seen in the current run, identified or not; emptied by
        /// finishedRun.
        /// </summary>
        private Dictionary<string, HashSet<string>> allPerRun;
        private Dictionary<string, HashSet<string>> sparseProfiles;
        /// <summary>
        /// Parent ID to the precursors still counted as full; a parent drops out once ExceptWidth
        /// leaves its set empty.
        /// </summary>
        private Dictionary<string, HashSet<string>> fullProfiles;
        /// <summary>
        /// Every parent to precursor pair ever added; finishedRun leaves it untouched, so AllCount
        /// counts parents across all runs.
        /// </summary>
        private Dictionary<string, HashSet<string>> globalAll;

        public PrecursorBasedProfileIDCounter() : this(100)
        {
        }

        /// <summary>
        /// The capacity is only the initial size given to each of the five dictionaries; the
        /// parameterless constructor uses 100.
        /// </summary>
        public PrecursorBasedProfileIDCounter(int capacity)
        {
            identifiedPerRun = new Dictionary<string, HashSet<string>>(capacity);
            allPerRun = new Dictionary<string, HashSet<string>>(capacity);
            sparseProfiles = new Dictionary<string, HashSet<string>>(capacity);
            fullProfiles = new Dictionary<string, HashSet<string>>(capacity);
            globalAll = new Dictionary<string, HashSet<string>>(capacity);
        }

        public void AddRange(IEnumerable<string> parentIds, string precursorId, bool identified)
        {
            foreach (string parentId in parentIds)
            {
                Add(parentId, precursorId, identified);
            }
        }

        public void Clear()
        {
            // Inner sets are cleared before the fields are set to null, so dictionaries a caller
            // got from SparseProfiles or All are emptied too; afterwards the fields are null and
            // any further Add, finishedRun or count throws.
            Clear(identifiedPerRun); Clear(sparseProfiles); Clear(fullProfiles); Clear(allPerRun); Clear(globalAll);
            identifiedPerRun = null; sparseProfiles = null; fullProfiles = null; allPerRun = null; globalAll = null;
        }

        public void Add(string parentId, string precursorId, bool identified)
        {
            if (identified)
            {
                addToSet(identifiedPerRun, parentId, precursorId);
            }
            // Unidentified observations still go into the per-run and global maps, which is what
            // lets finishedRun find precursors seen but not identified.
            addToSet(allPerRun, parentId, precursorId);
            addToSet(globalAll, parentId, precursorId);
        }

        /// <summary>
        /// The sets passed in are copied (see addToSet), so the caller's sets stay unchanged.
        /// </summary>
        public void Add(Dictionary<string, HashSet<string>> identified, Dictionary<string, HashSet<string>> all)
        {
            addToSet(identifiedPerRun, identified);
            addToSet(allPerRun, all);
            addToSet(globalAll, all);
        }

        /// <summary>
        /// A key missing from set1 takes a copy of set2's HashSet, so later unions into set1
        /// leave the caller's set unchanged.
        /// </summary>
        protected static void addToSet(Dictionary<string, HashSet<string>> set1, Dictionary<string, HashSet<string>> set2)
        {
            foreach (var kvp in set2)
            {
                HashSet<string> hashSet = null;
                if (!set1.TryGetValue(kvp.Key, out hashSet))
                {
                    set1[kvp.Key] = new HashSet<string>(kvp.Value);
                }
                else
                {
                    hashSet.UnionWith(kvp.Value);
                }
            }
        }

        protected static void addToSet(Dictionary<string, HashSet<string>> set, string key, string id)
        {
            HashSet<string> hashSet;
            if (!set.TryGetValue(key, out hashSet))
            {
                // A parent's set is created on its first ID; adding the same ID again leaves the
                // set unchanged, so duplicates count once.
                hashSet = new HashSet<string>();
                set[key] = hashSet;
            }
            hashSet.Add(id);
        }

        /// <summary>
        /// Must be called at the end of each run. For example, run 1 identifies A:{p1,p2}, so full
        /// is A:{p1,p2}. Run 2 then sees p1 unidentified and p2 identified, so notIdentified is
        /// A:{p1} and full becomes A:{p2}, still counting A.
        /// </summary>
        public void finishedRun(bool first)
        {
            // sparse profiles
            sparseProfiles = UnionWith(sparseProfiles, identifiedPerRun);

            // full profiles
            if (first)
            {
                // if first session, then all peptides are full profiles.
                fullProfiles = UnionWith(fullProfiles, identifiedPerRun);
            }
            else
            {
                // otherwise, only those that are not with no precursor found are full profiles.
                var notIdentified = Copy(allPerRun);
                // notIdentified keeps, per parent, the precursors seen but not identified in this run. Copy
                // copies the HashSets, so this ExceptWith leaves allPerRun's sets unchanged.
                notIdentified = ExceptWidth(notIdentified, identifiedPerRun);
                // A parent leaves the full set only when its remaining precursors are all removed,
                // e.g. full {A:{p1,p2}} minus notIdentified {A:{p1}} leaves A:{p2}.
                fullProfiles = ExceptWidth(fullProfiles, notIdentified);
            }

            //clear for the next run
            identifiedPerRun.Clear();
            // Only the dictionaries are emptied, not their inner sets; sparse and full do not
            // depend on them because UnionWith and Copy give them their own sets.
            allPerRun.Clear();
        }

        /// <summary>
        /// Gives a new dictionary and a new HashSet per key holding the same string IDs, so the
        /// caller can change the sets without touching the original.
        /// </summary>
        private static Dictionary<string, HashSet<string>> Copy(Dictionary<string, HashSet<string>> original)
        {
            Dictionary<string, HashSet<string>> dic = new Dictionary<string, HashSet<string>>();
            foreach (var kvp in original)
            {
                dic[kvp.Key] = new HashSet<string>(kvp.Value);
            }
            return dic;
        }

        /// <summary>
        /// Merges dicB into dicA in place and returns dicA; a key missing from dicA gets a fresh
        /// set, so dicA never shares a HashSet object with dicB.
        /// </summary>
        private static Dictionary<string, HashSet<string>> UnionWith(Dictionary<string, HashSet<string>> dicA, Dictionary<string, HashSet<string>> dicB)
        {
            foreach (var kvp in dicB)
            {
                HashSet<string> hashSet;
                if (!dicA.TryGetValue(kvp.Key, out hashSet))
                {
                    hashSet = new HashSet<string>();
                    dicA[kvp.Key] = hashSet;
                }
                hashSet.UnionWith(kvp.Value);
            }
            return dicA;
        }

        /// <summary>
        /// Empties each inner set as well as the dictionary, which also empties those sets for
        /// anyone else holding them.
        /// </summary>
        public static void Clear(Dictionary<string, HashSet<string>> dic)
        {
            foreach (var kvp in dic)
            {
                kvp.Value.Clear();
            }
            dic.Clear();
        }

        /// <summary>
        /// Subtracts dicB from dicA key by key in place and returns dicA, dropping any key whose
        /// set ends up empty.
        /// </summary>
        private static Dictionary<string, HashSet<string>> ExceptWidth(Dictionary<string, HashSet<string>> dicA, Dictionary<string, HashSet<string>> dicB)
        {
            HashSet<string> remove = new HashSet<string>();
            foreach (var kvp in dicB)
            {
                HashSet<string> hashSet;
                if (!dicA.TryGetValue(kvp.Key, out hashSet))
                {
                    // A key only in dicB gets an empty set here, which the Count check below
                    // always marks for removal, so dicA gains no keys; e.g. dicB {B:{p3}} with B
                    // absent from dicA leaves dicA without B.
                    hashSet = new HashSet<string>();
                    dicA[kvp.Key] = hashSet;
                }
                hashSet.ExceptWith(kvp.Value);
                if (hashSet.Count == 0)
                    remove.Add(kvp.Key);
            }
            // batch delete
            foreach (var kvp in remove)
            {
                dicA.Remove(kvp);
            }
            return dicA;
        }

        /// <summary>
        /// Returns a copy of the parent IDs, so callers can change it without touching the full
        /// profiles.
        /// </summary>
        public HashSet<string> getAllFullIds() => new HashSet<string>(fullProfiles.Keys);

        /// <summary>
        /// SparseProfiles and All return the live dictionaries, not copies, so changes made by the
        /// caller alter the counter's state.
        /// </summary>
        public Dictionary<string, HashSet<string>> SparseProfiles { get { return sparseProfiles; } }
        public Dictionary<string, HashSet<string>> All { get { return globalAll; } }
        public int SparseCount { get { return sparseProfiles.Count; } }
        public int FullCount { get { return fullProfiles.Count; } }
        public int AllCount { get { return globalAll.Count; } }

    }

    /// <summary>
    /// Same run rules as the precursor-based counter, but only parent IDs are kept, so one
    /// identified precursor in a run is enough to keep a parent full. For example, run 1 identifies
    /// {A,B}; run 2 sees A only unidentified and never sees B, so notIdentified is {A} and full
    /// becomes {B}.
    /// </summary>
    public class ProfileIDCounter : IProfileCountStrategy
    {

        private HashSet<string> identifiedPerRun = new HashSet<string>();
        private HashSet<string> allPerRun = new HashSet<string>();

        private HashSet<string> sparseProfiles = new HashSet<string>();
        private HashSet<string> fullProfiles = new HashSet<string>();
        /// <summary>
        /// Grows on every Add and is emptied only by Clear.
        /// </summary>
        private HashSet<string> globalAll = new HashSet<string>();

        public void AddRange(IEnumerable<string> parentIds, string precursorId, bool identified)
        {
            foreach (string parentId in parentIds)
            {
                Add(parentId, precursorId, identified);
            }
        }

        public void Add(string parentId, string precursorId, bool identified)
        {
            if(identified)
            {
                identifiedPerRun.Add(parentId);
            }
            allPerRun.Add(parentId);
            globalAll.Add(parentId);
        }

        public void finishedRun(bool first)
        {
            // sparse profiles
            sparseProfiles.UnionWith(identifiedPerRun);

            // full profiles
            if(first)
            {
                // if first session, then all peptides are full profiles.
                fullProfiles.UnionWith(identifiedPerRun);
            }
            else
            {
                // otherwise, only those that are not with no precursor found are full profiles.
                HashSet<string> notIdentified = new HashSet<string>(allPerRun);
                // notIdentified holds the parents seen but not identified in this run.
                notIdentified.ExceptWith(identifiedPerRun);
                fullProfiles.ExceptWith(notIdentified);

            }

            //clear for the next run
            identifiedPerRun.Clear();
            allPerRun.Clear();
        }

        public int SparseCount => sparseProfiles.Count;
        public int FullCount => fullProfiles.Count;
        public int AllCount => globalAll.Count;

        /// <summary>
        /// The sets stay allocated here, so this counter can be reused after Clear.
        /// </summary>
        public void Clear()
        {
            identifiedPerRun.Clear();
            sparseProfiles.Clear();
            fullProfiles.Clear();
            allPerRun.Clear();
            globalAll.Clear();
        }

    }
}
