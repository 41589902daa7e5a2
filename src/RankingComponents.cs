/*
 * Keeps per-game display state: a set of collapsed group keys, and an ordered list of keys for
 * each context key. At runtime the orders live in a dictionary that Scribe never sees directly.
 * ExposeData copies the dictionary into MechOrderRecord entries just before saving, and rebuilds
 * the dictionary from those entries after loading. MoveKey first appends any visible keys missing
 * from a context's stored order, then moves the dragged key next to its target. This way, keys
 * never ranked before settle after the ranked ones.
 */
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace BetterMechRank
{
    public class BetterMechRankSaveData : GameComponent
    {
        /// <summary>
        /// A key that is absent from this set counts as expanded, so a group starts expanded until
        /// it is toggled.
        /// </summary>
        private HashSet<string> collapsedGroups = new HashSet<string>();
        private List<MechOrderRecord> orderRecords = new List<MechOrderRecord>();

        /// <summary>
        /// Live orders, keyed by context key. They are saved only through orderRecords and rebuilt
        /// from them after load.
        /// </summary>
        private Dictionary<string, List<string>> ordersByContext = new Dictionary<string, List<string>>();

        public BetterMechRankSaveData(Game game)
        {
        }
        /// <summary>
        /// Returns null while no game is loaded, so callers must check the result before using it.
        /// </summary>
        public static BetterMechRankSaveData Current
        {
            get
            {
                if (Verse.Current.Game == null)
                {
                    return null;
                }
                return Verse.Current.Game.GetComponent<BetterMechRankSaveData>();
            }
        }

        public override void ExposeData()
        {
            // Refreshes orderRecords from the live dictionary first, so the saved records match
            // the current orders.
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                SyncRecordsFromRuntime();
            }
            Scribe_Collections.Look(ref collapsedGroups, "collapsedGroups", LookMode.Value);
            Scribe_Collections.Look(ref orderRecords, "orderRecords", LookMode.Deep);
            // A save without these entries leaves them null after loading, so they are replaced
            // with empty collections before the dictionary is rebuilt from them.
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                if (collapsedGroups == null)
                {
                    collapsedGroups = new HashSet<string>();
                }
                if (orderRecords == null)
                {
                    orderRecords = new List<MechOrderRecord>();
                }
                RebuildRuntimeOrders();
            }
        }

        /// <summary>
        /// A null or empty key always reports expanded, and ToggleExpanded ignores it, so such a
        /// group can never collapse.
        /// </summary>
        public bool IsExpanded(string groupKey)
        {
            return groupKey.NullOrEmpty() || !collapsedGroups.Contains(groupKey);
        }

        public void ToggleExpanded(string groupKey)
        {
            if (groupKey.NullOrEmpty())
            {
                return;
            }
            // Add returns false when the key is already collapsed, so the toggle removes it
            // instead.
            if (!collapsedGroups.Add(groupKey))
            {
                collapsedGroups.Remove(groupKey);
            }
        }

        /// <summary>
        /// Returns the stored list itself, creating and storing an empty one on first request.
        /// Edits made by callers therefore change the saved order. A null or empty context gives
        /// null.
        /// </summary>
        public List<string> OrderFor(string contextKey)
        {
            if (contextKey.NullOrEmpty())
            {
                return null;
            }
            if (!ordersByContext.TryGetValue(contextKey, out List<string> order))
            {
                order = new List<string>();
                ordersByContext[contextKey] = order;
            }
            return order;
        }

        /// <summary>
        /// Example: the order is [A,B], the visible keys are [A,B,C], and C is dropped after A. The
        /// merge gives [A,B,C], removing C gives [A,B], A is at index 0, the index plus one is 1,
        /// and the result is [A,C,B]. If the target is not in the order, the dragged key goes to
        /// the end. Empty keys, or a key dropped on itself, change nothing.
        /// </summary>
        public void MoveKey(string contextKey, List<string> visibleKeys, string draggedKey, string targetKey, bool insertAfterTarget)
        {
            if (contextKey.NullOrEmpty() || draggedKey.NullOrEmpty() || targetKey.NullOrEmpty() || draggedKey == targetKey)
            {
                return;
            }
            List<string> order = OrderFor(contextKey);
            MergeVisibleKeys(order, visibleKeys);
            order.Remove(draggedKey);
            int targetIndex = order.IndexOf(targetKey);
            if (targetIndex < 0)
            {
                order.Add(draggedKey);
                return;
            }
            if (insertAfterTarget)
            {
                targetIndex++;
            }
            order.Insert(targetIndex, draggedKey);
        }

        /// <summary>
        /// Appends keys in visible order without reordering existing entries, and skips null or
        /// empty keys.
        /// </summary>
        private static void MergeVisibleKeys(List<string> order, List<string> visibleKeys)
        {
            if (visibleKeys == null)
            {
                return;
            }
            for (int i = 0; i < visibleKeys.Count; i++)
            {
                string key = visibleKeys[i];
                if (!key.NullOrEmpty() && !order.Contains(key))
                {
                    order.Add(key);
                }
            }
        }

        private void SyncRecordsFromRuntime()
        {
            if (ordersByContext == null)
            {
                ordersByContext = new Dictionary<string, List<string>>();
            }
            // Rebuilt from scratch on each save. Contexts with null or empty lists are not
            // written.
            orderRecords = new List<MechOrderRecord>();
            foreach (KeyValuePair<string, List<string>> kvp in ordersByContext)
            {
                if (!kvp.Key.NullOrEmpty() && kvp.Value != null && kvp.Value.Count > 0)
                {
                    orderRecords.Add(new MechOrderRecord(kvp.Key, kvp.Value));
                }
            }
        }

        private void RebuildRuntimeOrders()
        {
            // Each context gets its own copy of the list. If two records share a context key, the
            // later one wins.
            ordersByContext = new Dictionary<string, List<string>>();
            for (int i = 0; i < orderRecords.Count; i++)
            {
                MechOrderRecord record = orderRecords[i];
                if (record != null && !record.ContextKey.NullOrEmpty())
                {
                    ordersByContext[record.ContextKey] = new List<string>(record.OrderedKeys ?? new List<string>());
                }
            }
        }
    }

    /// <summary>
    /// The saved form of one dictionary entry: a context key and its ordered keys.
    /// </summary>
    public class MechOrderRecord : IExposable
    {
        private string contextKey;
        private List<string> orderedKeys = new List<string>();
        public string ContextKey => contextKey;
        public List<string> OrderedKeys => orderedKeys;

        public MechOrderRecord()
        {
        }

        public MechOrderRecord(string contextKey, List<string> orderedKeys)
        {
            this.contextKey = contextKey;
            // Copies the list, so later edits to the live order do not change an existing record.
            this.orderedKeys = new List<string>(orderedKeys);
        }

        public void ExposeData()
        {
            Scribe_Values.Look(ref contextKey, "contextKey");
            Scribe_Collections.Look(ref orderedKeys, "orderedKeys", LookMode.Value);
            // An entry saved without a key list loads as null, so it becomes an empty list.
            if (Scribe.mode == LoadSaveMode.PostLoadInit && orderedKeys == null)
            {
                orderedKeys = new List<string>();
            }
        }
    }
}
