/*
 * Sorts mech pawns into a two-level tree, first by the content pack that defines them and then by
 * pawn kind within that pack, so each pawn lands in exactly one kind group. MechGroupKey turns a
 * pawn into string keys and display labels. MechGroupOrganizer.BuildGroups walks the pawn list
 * once and creates a group the first time it sees a key. It then orders mod groups by load order
 * and label, and kind groups by label, and lays any saved order over each level. Child keys and
 * order contexts embed their parent's key, so saved orders for different parents never mix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;

namespace BetterMechRank
{
    public static class MechGroupKey
    {
        /// <summary>
        /// Shared display label for every official pack, and for pawns whose pack cannot be found.
        /// </summary>
        public const string CoreLabel = "Core";
        /// <summary>
        /// Context key under which the order of the top-level mod groups is saved.
        /// </summary>
        public const string ModOrderContext = "mods";

        /// <summary>
        /// Official packs and a null pack all map to "mod:Core", so every official expansion merges
        /// into one group; any other pack maps to "mod:" plus its package id.
        /// </summary>
        public static string ModKey(Pawn pawn)
        {
            ModContentPack pack = ModContentPackFor(pawn);
            if (IsOfficial(pack))
            {
                return "mod:Core";
            }

            string packageId = pack != null ? pack.PackageId : "unknown";
            return "mod:" + packageId;
        }

        public static string ModLabel(Pawn pawn)
        {
            ModContentPack pack = ModContentPackFor(pawn);
            if (IsOfficial(pack))
            {
                return CoreLabel;
            }

            if (pack != null && !pack.Name.NullOrEmpty())
            {
                return pack.Name;
            }

            return "Unknown";
        }

        /// <summary>
        /// Official packs get -1, so the Core group sorts ahead of packs with a non-negative load
        /// order.
        /// </summary>
        public static int ModLoadOrder(Pawn pawn)
        {
            ModContentPack pack = ModContentPackFor(pawn);
            if (IsOfficial(pack))
            {
                return -1;
            }

            return pack?.loadOrder ?? int.MaxValue;
        }

        /// <summary>
        /// Prefixing the mod key keeps kinds with the same def name from different packs in
        /// separate groups, e.g. "mod:Core|kind:" followed by the def name. If the pawn has no
        /// kindDef, the race def name is used instead.
        /// </summary>
        public static string KindKey(Pawn pawn)
        {
            string kindDefName = pawn.kindDef != null ? pawn.kindDef.defName : pawn.def.defName;
            return ModKey(pawn) + "|kind:" + kindDefName;
        }

        /// <summary>
        /// Uses the kind def's label when it has one; otherwise falls back to the pawn's own kind
        /// label. Either way the first letter is capitalised.
        /// </summary>
        public static string KindLabel(Pawn pawn)
        {
            if (pawn.kindDef != null && !pawn.kindDef.label.NullOrEmpty())
            {
                return pawn.kindDef.label.CapitalizeFirst();
            }

            return pawn.KindLabel.CapitalizeFirst();
        }

        /// <summary>
        /// ThingID identifies one pawn, so its saved drag position follows that pawn rather than
        /// its slot in the list.
        /// </summary>
        public static string PawnKey(Pawn pawn)
        {
            return "pawn:" + pawn.ThingID;
        }

        /// <summary>
        /// Saved kind order is scoped per mod group, so reordering kinds in one pack leaves the
        /// others alone.
        /// </summary>
        public static string KindOrderContext(string modKey)
        {
            return "kinds|" + modKey;
        }

        public static string PawnOrderContext(string kindKey)
        {
            return "pawns|" + kindKey;
        }

        /// <summary>
        /// Prefers the pack of the pawn kind over the pack of the race def. Returns null only when
        /// the pawn or its def is missing.
        /// </summary>
        private static ModContentPack ModContentPackFor(Pawn pawn)
        {
            if (pawn?.kindDef?.modContentPack != null)
            {
                return pawn.kindDef.modContentPack;
            }

            if (pawn?.def != null)
            {
                return pawn.def.modContentPack;
            }

            return null;
        }

        /// <summary>
        /// A null pack counts as official, so pawns with no known pack fall into the Core group.
        /// </summary>
        private static bool IsOfficial(ModContentPack pack)
        {
            if (pack == null)
            {
                return true;
            }

            if (pack.IsOfficialMod)
            {
                return true;
            }

            return ModContentPack.ProductPackageIDs.Contains(pack.PackageId);
        }
    }

    public class MechModGroup
    {
        public string Key;
        public string Label;
        public int LoadOrder;
        public readonly List<MechKindGroup> KindGroups = new List<MechKindGroup>();

        /// <summary>
        /// Recomputed on every read by adding up the pawns in all kind groups.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                for (int i = 0; i < KindGroups.Count; i++)
                {
                    count += KindGroups[i].Pawns.Count;
                }

                return count;
            }
        }
    }

    public class MechKindGroup
    {
        public string Key;
        public string Label;
        public string ModKey;
        public readonly List<Pawn> Pawns = new List<Pawn>();
    }

    public static class MechGroupOrganizer
    {
        /// <summary>
        /// One pass fills both dictionaries. A kind group is appended to its mod group only when it
        /// is first created, so each kind appears once per mod. After that, the groups get a
        /// default order and the saved orders are laid over it.
        /// </summary>
        public static List<MechModGroup> BuildGroups(List<Pawn> pawns, PawnTable table)
        {
            Dictionary<string, MechModGroup> groupsByMod = new Dictionary<string, MechModGroup>();
            Dictionary<string, MechKindGroup> groupsByKind = new Dictionary<string, MechKindGroup>();

            for (int i = 0; i < pawns.Count; i++)
            {
                Pawn pawn = pawns[i];
                string modKey = MechGroupKey.ModKey(pawn);
                MechModGroup modGroup;
                if (!groupsByMod.TryGetValue(modKey, out modGroup))
                {
                    modGroup = new MechModGroup
                    {
                        Key = modKey,
                        Label = MechGroupKey.ModLabel(pawn),
                        LoadOrder = MechGroupKey.ModLoadOrder(pawn)
                    };
                    groupsByMod.Add(modKey, modGroup);
                }

                string kindKey = MechGroupKey.KindKey(pawn);
                MechKindGroup kindGroup;
                if (!groupsByKind.TryGetValue(kindKey, out kindGroup))
                {
                    kindGroup = new MechKindGroup
                    {
                        Key = kindKey,
                        Label = MechGroupKey.KindLabel(pawn),
                        ModKey = modKey
                    };
                    groupsByKind.Add(kindKey, kindGroup);
                    modGroup.KindGroups.Add(kindGroup);
                }

                kindGroup.Pawns.Add(pawn);
            }

            // Default mod order is load order, with ties broken by label; the saved order below
            // takes precedence where it exists.
            List<MechModGroup> groups = groupsByMod.Values
                .OrderBy(group => group.LoadOrder)
                .ThenBy(group => group.Label)
                .ToList();

            ApplySavedOrder(groups, MechGroupKey.ModOrderContext, group => group.Key);

            for (int i = 0; i < groups.Count; i++)
            {
                MechModGroup group = groups[i];
                // Case-insensitive ordinal label order is the baseline for kinds that have no
                // saved position.
                group.KindGroups.Sort((a, b) => string.Compare(a.Label, b.Label, StringComparison.OrdinalIgnoreCase));
                ApplySavedOrder(group.KindGroups, MechGroupKey.KindOrderContext(group.Key), kind => kind.Key);

                for (int j = 0; j < group.KindGroups.Count; j++)
                {
                    MechKindGroup kindGroup = group.KindGroups[j];
                    // Saved pawn order is applied only while no column sort is active, so clicking
                    // a column header overrides the dragged order.
                    if (table.SortingBy == null)
                    {
                        ApplySavedOrder(kindGroup.Pawns, MechGroupKey.PawnOrderContext(kindGroup.Key), MechGroupKey.PawnKey);
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// Items listed in the saved order are sorted by their saved index, and listed items come
        /// before unlisted ones, which keep their default order. Example: saved ["b","a"] with items
        /// [a, c, b] gives b, a, c.
        /// Nothing happens when there is no save data or the order is empty.
        /// </summary>
        private static void ApplySavedOrder<T>(List<T> items, string contextKey, Func<T, string> keyGetter)
        {
            BetterMechRankSaveData data = BetterMechRankSaveData.Current;
            if (data == null)
            {
                return;
            }

            List<string> order = data.OrderFor(contextKey);
            if (order == null || order.Count == 0)
            {
                return;
            }

            Dictionary<string, int> indexByKey = new Dictionary<string, int>();
            // If a key appears more than once in the saved list, its first index wins.
            for (int i = 0; i < order.Count; i++)
            {
                if (!indexByKey.ContainsKey(order[i]))
                {
                    indexByKey.Add(order[i], i);
                }
            }

            // List.Sort is not stable, so unlisted items fall back to their default positions.
            Dictionary<T, int> defaultIndexByItem = new Dictionary<T, int>();
            for (int i = 0; i < items.Count; i++)
            {
                defaultIndexByItem[items[i]] = i;
            }

            items.Sort((a, b) =>
            {
                bool aHas = indexByKey.TryGetValue(keyGetter(a), out int aIndex);
                bool bHas = indexByKey.TryGetValue(keyGetter(b), out int bIndex);
                if (aHas && bHas)
                {
                    return aIndex.CompareTo(bIndex);
                }

                if (aHas)
                {
                    return -1;
                }

                if (bHas)
                {
                    return 1;
                }

                return defaultIndexByItem[a].CompareTo(defaultIndexByItem[b]);
            });
        }
    }
}
