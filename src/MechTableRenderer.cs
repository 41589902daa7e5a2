/*
 * Draws the "Mechs" pawn table as a grouped, collapsible, scrolling list in place of the game's
 * flat table. Draw reads the table's private caches by reflection, builds groups through
 * MechGroupOrganizer, and flattens them into TableRow entries according to the saved expanded
 * state. It lays the rows out top to bottom, then handles input and draws rows and a drop line
 * inside a scroll view. A left click on a group row toggles it. A right-button press on any row
 * starts a drag that becomes active after a short hold, and releasing it moves the row among its
 * siblings in the saved order. The static dragState carries a drag across GUI events. After any
 * change the table is marked dirty and the open Mechs window is resized, using the same row
 * building that CalculateTableHeight uses, so window height matches the drawn content.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace BetterMechRank
{
    public static class MechTableRenderer
    {
        /// <summary>
        /// Also used as the left indent of kind-group icons, which pushes them one row-height to
        /// the right of mod-group icons.
        /// </summary>
        private const float GroupRowHeight = 28f;
        /// <summary>
        /// A right-button drag only takes effect once it has been held at least this long; a
        /// shorter press reorders nothing.
        /// </summary>
        private const float RightDragHoldSeconds = 0.25f;

        private static readonly Color BorderColor = new Color(1f, 1f, 1f, 0.2f);
        private static readonly Color ModGroupColor = new Color(0.22f, 0.24f, 0.25f, 0.92f);
        private static readonly Color KindGroupColor = new Color(0.17f, 0.18f, 0.19f, 0.92f);
        private static readonly Color DropLineColor = new Color(0.95f, 0.82f, 0.35f, 1f);
        /// <summary>
        /// Handles to private PawnTable and MainTabWindow members. Draw depends on them to reuse
        /// the game's cached rows, widths, header height and scroll state.
        /// </summary>
        private static readonly FieldInfo DefField = AccessTools.Field(typeof(PawnTable), "def");
        private static readonly FieldInfo CachedPawnsField = AccessTools.Field(typeof(PawnTable), "cachedPawns");
        private static readonly FieldInfo CachedRowHeightsField = AccessTools.Field(typeof(PawnTable), "cachedRowHeights");
        private static readonly FieldInfo CachedColumnWidthsField = AccessTools.Field(typeof(PawnTable), "cachedColumnWidths");
        private static readonly FieldInfo CachedLookTargetsField = AccessTools.Field(typeof(PawnTable), "cachedLookTargets");
        private static readonly FieldInfo CachedHeaderHeightField = AccessTools.Field(typeof(PawnTable), "cachedHeaderHeight");
        private static readonly FieldInfo CachedSizeField = AccessTools.Field(typeof(PawnTable), "cachedSize");
        private static readonly FieldInfo ScrollPositionField = AccessTools.Field(typeof(PawnTable), "scrollPosition");
        private static readonly MethodInfo RecacheIfDirtyMethod = AccessTools.Method(typeof(PawnTable), "RecacheIfDirty");
        private static readonly MethodInfo SetInitialSizeAndPositionMethod = AccessTools.Method(typeof(MainTabWindow), "SetInitialSizeAndPosition");

        /// <summary>
        /// Null while no right-button press is in progress. It is set on the press and cleared on
        /// the right-button release.
        /// </summary>
        private static DragState dragState;

        /// <summary>
        /// Limited to tables whose def is named "Mechs", and only while Biotech is active; every
        /// other table keeps the game's own drawing.
        /// </summary>
        public static bool ShouldHandle(PawnTable table)
        {
            if (table == null || !ModsConfig.BiotechActive)
            {
                return false;
            }

            return DefField.GetValue(table) is PawnTableDef def && def.defName == "Mechs";
        }

        public static void Draw(PawnTable table, Vector2 position)
        {
            // Rows and rects are rebuilt on each non-Layout event, so skipping Layout avoids one
            // rebuild per frame.
            if (Event.current.type == EventType.Layout)
            {
                return;
            }

            // Refreshing first keeps the cached pawn, height, width and look-target lists
            // consistent with each other before they are read below.
            RecacheIfDirtyMethod.Invoke(table, null);

            List<Pawn> cachedPawns = CachedPawnsField.GetValue(table) as List<Pawn>;
            List<float> cachedRowHeights = CachedRowHeightsField.GetValue(table) as List<float>;
            List<float> cachedColumnWidths = CachedColumnWidthsField.GetValue(table) as List<float>;
            List<LookTargets> cachedLookTargets = CachedLookTargetsField.GetValue(table) as List<LookTargets>;
            if (cachedPawns == null || cachedRowHeights == null || cachedColumnWidths == null || cachedLookTargets == null)
            {
                return;
            }

            Vector2 cachedSize = (Vector2)CachedSizeField.GetValue(table);
            float cachedHeaderHeight = (float)CachedHeaderHeightField.GetValue(table);
            // The cached height covers the flat table. Group header rows and collapsed groups
            // change the total, so it is recomputed from the grouped rows.
            cachedSize.y = CalculateTableHeightFromCachedState(table, cachedPawns, cachedRowHeights, cachedHeaderHeight);

            // 16 pixels are reserved for the vertical scrollbar.
            float columnAreaWidth = cachedSize.x - 16f;
            List<PawnColumnDef> columns = table.Columns;
            DrawHeaders(table, position, columns, cachedColumnWidths, cachedHeaderHeight, columnAreaWidth);

            Dictionary<Pawn, float> rowHeightsByPawn = BuildRowHeightsByPawn(cachedPawns, cachedRowHeights);
            Dictionary<Pawn, LookTargets> lookTargetsByPawn = BuildLookTargetsByPawn(cachedPawns, cachedLookTargets);
            List<TableRow> rows = BuildRows(MechGroupOrganizer.BuildGroups(cachedPawns, table), rowHeightsByPawn);
            float contentHeight = AssignRowRects(rows, columnAreaWidth);

            // Coordinates are truncated to whole pixels, and the scroll area starts just below the
            // header row.
            Rect outRect = new Rect((int)position.x, (int)(position.y + cachedHeaderHeight), (int)cachedSize.x, (int)(cachedSize.y - cachedHeaderHeight));
            // The view holds the full content height, so content taller than the clamped window
            // can be scrolled.
            Rect viewRect = new Rect(0f, 0f, outRect.width - 16f, contentHeight);
            Vector2 scrollPosition = (Vector2)ScrollPositionField.GetValue(table);
            Widgets.BeginScrollView(outRect, ref scrollPosition, viewRect, true);

            // Input is handled inside the scroll view, where mouse positions share the row rects'
            // coordinates. It runs before rows are drawn, so an event it consumes is not seen by
            // cell widgets.
            HandleInput(table, rows);
            DrawRows(table, rows, columns, cachedColumnWidths, lookTargetsByPawn, columnAreaWidth, scrollPosition, outRect.height);
            DrawDropLine(rows, columnAreaWidth);

            Widgets.EndScrollView();
            // scrollPosition is a local copy passed by ref, so it has to be written back to
            // persist the scroll across frames.
            ScrollPositionField.SetValue(table, scrollPosition);
        }

        /// <summary>
        /// Every column except the last uses its cached width, and the last takes whatever width is
        /// left. Example: widths 100 and 200 before a last column, with an area of 400, give the
        /// last column 100.
        /// </summary>
        private static void DrawHeaders(PawnTable table, Vector2 position, List<PawnColumnDef> columns, List<float> cachedColumnWidths, float cachedHeaderHeight, float columnAreaWidth)
        {
            int usedWidth = 0;
            for (int i = 0; i < columns.Count; i++)
            {
                int width = i != columns.Count - 1 ? (int)cachedColumnWidths[i] : (int)(columnAreaWidth - usedWidth);
                Rect headerRect = new Rect((int)position.x + usedWidth, (int)position.y, width, (int)cachedHeaderHeight);
                columns[i].Worker.DoHeader(headerRect, table);
                usedWidth += width;
            }
        }

        /// <summary>
        /// Grouping reorders pawns, so heights are looked up by pawn instead of by index. Only
        /// indices present in both lists are mapped.
        /// </summary>
        private static Dictionary<Pawn, float> BuildRowHeightsByPawn(List<Pawn> pawns, List<float> rowHeights)
        {
            Dictionary<Pawn, float> result = new Dictionary<Pawn, float>();
            for (int i = 0; i < pawns.Count && i < rowHeights.Count; i++)
            {
                result[pawns[i]] = rowHeights[i];
            }

            return result;
        }

        private static Dictionary<Pawn, LookTargets> BuildLookTargetsByPawn(List<Pawn> pawns, List<LookTargets> lookTargets)
        {
            Dictionary<Pawn, LookTargets> result = new Dictionary<Pawn, LookTargets>();
            for (int i = 0; i < pawns.Count && i < lookTargets.Count; i++)
            {
                result[pawns[i]] = lookTargets[i];
            }

            return result;
        }

        /// <summary>
        /// Without save data, every group is shown expanded. A collapsed mod group hides its kind
        /// rows, and a collapsed kind group hides its pawns. A pawn with no cached height gets 30.
        /// </summary>
        private static List<TableRow> BuildRows(List<MechModGroup> groups, Dictionary<Pawn, float> rowHeightsByPawn)
        {
            List<TableRow> rows = new List<TableRow>();
            BetterMechRankSaveData data = BetterMechRankSaveData.Current;
            for (int i = 0; i < groups.Count; i++)
            {
                MechModGroup group = groups[i];
                bool modExpanded = data == null || data.IsExpanded(group.Key);
                rows.Add(TableRow.ModGroup(group, modExpanded));
                if (!modExpanded)
                {
                    continue;
                }

                for (int j = 0; j < group.KindGroups.Count; j++)
                {
                    MechKindGroup kindGroup = group.KindGroups[j];
                    bool kindExpanded = data == null || data.IsExpanded(kindGroup.Key);
                    rows.Add(TableRow.KindGroup(kindGroup, kindExpanded));
                    if (!kindExpanded)
                    {
                        continue;
                    }

                    for (int k = 0; k < kindGroup.Pawns.Count; k++)
                    {
                        Pawn pawn = kindGroup.Pawns[k];
                        if (!rowHeightsByPawn.TryGetValue(pawn, out float height))
                        {
                            height = 30f;
                        }

                        rows.Add(TableRow.PawnRow(pawn, kindGroup.Key, height));
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Stacks rows from y = 0 and returns the total height, which becomes the scroll view
        /// height. Example: two group rows of 28 and one pawn of 30 give 86.
        /// </summary>
        private static float AssignRowRects(List<TableRow> rows, float width)
        {
            float y = 0f;
            for (int i = 0; i < rows.Count; i++)
            {
                rows[i].Rect = new Rect(0f, y, width, rows[i].Height);
                y += rows[i].Height;
            }

            return y;
        }

        private static void HandleInput(PawnTable table, List<TableRow> rows)
        {
            Event current = Event.current;
            if (current.type == EventType.MouseDown && current.button == 0)
            {
                // Only group rows respond to a left click, so left clicks on pawn rows fall
                // through to the cell widgets. The event is consumed only when save data exists.
                TableRow row = RowAt(rows, current.mousePosition, groupsOnly: true);
                if (row != null)
                {
                    BetterMechRankSaveData data = BetterMechRankSaveData.Current;
                    if (data != null)
                    {
                        data.ToggleExpanded(row.Key);
                        // Expanding or collapsing changes the table height, so the table is
                        // dirtied and the window resized right away.
                        table.SetDirty();
                        ResizeOpenMechsWindow();
                        current.Use();
                    }
                }
            }
            else if (current.type == EventType.MouseDown && current.button == 1)
            {
                // Any row can start a drag, including pawn rows. The press is consumed whether or
                // not it later becomes a drag.
                TableRow row = RowAt(rows, current.mousePosition, groupsOnly: false);
                if (row != null)
                {
                    dragState = new DragState(row, current.mousePosition);
                    current.Use();
                }
            }
            else if (current.type == EventType.MouseDrag && dragState != null)
            {
                // Activation is checked only when a drag event arrives, so a press held without
                // moving the mouse never becomes active.
                if (!dragState.Active && Time.realtimeSinceStartup - dragState.StartTime >= RightDragHoldSeconds)
                {
                    dragState.Active = true;
                }

                if (dragState.Active)
                {
                    current.Use();
                }
            }
            else if (current.type == EventType.MouseUp && current.button == 1 && dragState != null)
            {
                if (dragState.Active)
                {
                    TryFinishDrag(table, rows, current.mousePosition);
                    current.Use();
                }

                // Cleared on every right-button release, so a short click leaves no pending drag
                // behind.
                dragState = null;
            }
        }

        /// <summary>
        /// The target must share the dragged row's kind and context, which DropTargetAt enforces,
        /// and dropping onto itself does nothing. Below the target's centre means insert after.
        /// Example: a target at y 100 with height 30 has its centre at 115, so a mouse at 120
        /// inserts after.
        /// </summary>
        private static void TryFinishDrag(PawnTable table, List<TableRow> rows, Vector2 mousePosition)
        {
            TableRow target = DropTargetAt(rows, mousePosition);
            if (target == null || target.Key == dragState.Key)
            {
                return;
            }

            BetterMechRankSaveData data = BetterMechRankSaveData.Current;
            if (data == null)
            {
                return;
            }

            bool insertAfter = mousePosition.y > target.Rect.center.y;
            data.MoveKey(dragState.ContextKey, VisibleKeysForContext(rows, dragState), dragState.Key, target.Key, insertAfter);
            // Clears any column sort, because BuildGroups applies saved pawn order only when no
            // column sort is active; otherwise a dropped pawn would not appear in its new place.
            table.SortBy(null, false);
            table.SetDirty();
            ResizeOpenMechsWindow();
        }

        /// <summary>
        /// Returns 0 for tables this code does not handle, or when the caches are missing; the
        /// window-size postfix treats 0 as "leave size alone".
        /// </summary>
        public static float CalculateTableHeight(PawnTable table)
        {
            if (!ShouldHandle(table))
            {
                return 0f;
            }

            RecacheIfDirtyMethod.Invoke(table, null);
            List<Pawn> cachedPawns = CachedPawnsField.GetValue(table) as List<Pawn>;
            List<float> cachedRowHeights = CachedRowHeightsField.GetValue(table) as List<float>;
            if (cachedPawns == null || cachedRowHeights == null)
            {
                return 0f;
            }

            float cachedHeaderHeight = (float)CachedHeaderHeightField.GetValue(table);
            return CalculateTableHeightFromCachedState(table, cachedPawns, cachedRowHeights, cachedHeaderHeight);
        }

        private static float CalculateTableHeightFromCachedState(PawnTable table, List<Pawn> cachedPawns, List<float> cachedRowHeights, float cachedHeaderHeight)
        {
            Dictionary<Pawn, float> rowHeightsByPawn = BuildRowHeightsByPawn(cachedPawns, cachedRowHeights);
            List<TableRow> rows = BuildRows(MechGroupOrganizer.BuildGroups(cachedPawns, table), rowHeightsByPawn);
            float contentHeight = cachedHeaderHeight;
            for (int i = 0; i < rows.Count; i++)
            {
                contentHeight += rows[i].Height;
            }

            // Height is capped at the screen height minus fixed margins. The 53 and 12 subtracted
            // here are added back by the window-size postfix.
            float maxHeight = UI.screenHeight - 35f - 53f - 12f;
            return Mathf.Clamp(contentHeight, 0f, maxHeight);
        }

        /// <summary>
        /// Re-runs the open Mechs window's sizing by reflection so it can pick up the new table
        /// height. Does nothing when that window is not open.
        /// </summary>
        private static void ResizeOpenMechsWindow()
        {
            MainTabWindow_Mechs window = Find.WindowStack.WindowOfType<MainTabWindow_Mechs>();
            if (window != null)
            {
                SetInitialSizeAndPositionMethod.Invoke(window, null);
            }
        }

        /// <summary>
        /// Collects sibling keys in their on-screen order. Rows hidden inside collapsed groups are
        /// not included.
        /// </summary>
        private static List<string> VisibleKeysForContext(List<TableRow> rows, DragState state)
        {
            List<string> keys = new List<string>();
            for (int i = 0; i < rows.Count; i++)
            {
                TableRow row = rows[i];
                if (row.Kind == state.Kind && row.ContextKey == state.ContextKey)
                {
                    keys.Add(row.Key);
                }
            }

            return keys;
        }

        private static void DrawRows(PawnTable table, List<TableRow> rows, List<PawnColumnDef> columns, List<float> cachedColumnWidths, Dictionary<Pawn, LookTargets> lookTargetsByPawn, float columnAreaWidth, Vector2 scrollPosition, float outRectHeight)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                TableRow row = rows[i];
                // Skips rows lying completely above or below the visible part of the scroll area.
                if (row.Rect.yMax - scrollPosition.y < 0f || row.Rect.y - scrollPosition.y > outRectHeight)
                {
                    continue;
                }

                if (row.Kind == RowKind.Pawn)
                {
                    DrawPawnRow(table, row, columns, cachedColumnWidths, lookTargetsByPawn, columnAreaWidth);
                }
                else
                {
                    DrawGroupRow(row);
                }
            }
        }

        /// <summary>
        /// Draw order: top border, cells, selection highlight, then hover highlight together with
        /// the map highlight of the pawn's look target. Downed pawns get a red line through the
        /// row's middle.
        /// </summary>
        private static void DrawPawnRow(PawnTable table, TableRow row, List<PawnColumnDef> columns, List<float> cachedColumnWidths, Dictionary<Pawn, LookTargets> lookTargetsByPawn, float columnAreaWidth)
        {
            GUI.color = BorderColor;
            Widgets.DrawLineHorizontal(row.Rect.x, row.Rect.y, row.Rect.width);
            GUI.color = Color.white;

            int usedWidth = 0;
            for (int i = 0; i < columns.Count; i++)
            {
                int width = i != columns.Count - 1 ? (int)cachedColumnWidths[i] : (int)(columnAreaWidth - usedWidth);
                // Cells start at x = 0 because they are drawn in scroll-view coordinates, unlike
                // the headers.
                Rect cellRect = new Rect(usedWidth, row.Rect.y, width, row.Rect.height);
                columns[i].Worker.DoCell(cellRect, row.Pawn, table);
                usedWidth += width;
            }

            if (Find.Selector.IsSelected(row.Pawn))
            {
                Widgets.DrawHighlight(row.Rect, 0.6f);
            }

            if (Mouse.IsOver(row.Rect))
            {
                Widgets.DrawHighlight(row.Rect);
                if (lookTargetsByPawn.TryGetValue(row.Pawn, out LookTargets lookTarget))
                {
                    lookTarget.Highlight(true, row.Pawn.IsColonist, false);
                }
            }

            if (row.Pawn.Downed)
            {
                GUI.color = new Color(1f, 0f, 0f, 0.5f);
                Widgets.DrawLineHorizontal(0f, row.Rect.center.y, row.Rect.width);
                GUI.color = Color.white;
            }
        }

        /// <summary>
        /// Fills the row, draws a bottom border and hover highlight, then an expand/collapse icon
        /// and the label with its pawn count. The text anchor and font are restored afterwards so
        /// later widgets are unaffected.
        /// </summary>
        private static void DrawGroupRow(TableRow row)
        {
            Widgets.DrawBoxSolid(row.Rect, row.Kind == RowKind.ModGroup ? ModGroupColor : KindGroupColor);
            GUI.color = BorderColor;
            Widgets.DrawLineHorizontal(row.Rect.x, row.Rect.yMax - 1f, row.Rect.width);
            GUI.color = Color.white;
            if (Mouse.IsOver(row.Rect))
            {
                Widgets.DrawHighlight(row.Rect);
            }

            float indent = row.Kind == RowKind.ModGroup ? 6f : GroupRowHeight;
            Rect iconRect = new Rect(row.Rect.x + indent, row.Rect.y + 6f, 16f, 16f);
            GUI.DrawTexture(iconRect, row.Expanded ? TexButton.Collapse : TexButton.Reveal);

            TextAnchor oldAnchor = Text.Anchor;
            GameFont oldFont = Text.Font;
            Text.Anchor = TextAnchor.MiddleLeft;
            Text.Font = GameFont.Small;
            Rect labelRect = new Rect(iconRect.xMax + 6f, row.Rect.y, row.Rect.width - iconRect.xMax - 12f, row.Rect.height);
            Widgets.Label(labelRect, row.Label + " (" + row.Count + ")");
            Text.Anchor = oldAnchor;
            Text.Font = oldFont;
        }

        private static void DrawDropLine(List<TableRow> rows, float width)
        {
            // Drawn only during Repaint, and only while a drag is active.
            if (dragState == null || !dragState.Active || Event.current.type != EventType.Repaint)
            {
                return;
            }

            TableRow target = DropTargetAt(rows, Event.current.mousePosition);
            if (target == null || target.Key == dragState.Key)
            {
                return;
            }

            // The line sits on the target's bottom edge when the mouse is below its centre, and on
            // its top edge otherwise, matching the insertAfter choice in TryFinishDrag.
            float y = Event.current.mousePosition.y > target.Rect.center.y ? target.Rect.yMax : target.Rect.y;
            Widgets.DrawBoxSolid(new Rect(0f, y - 1f, width, 2f), DropLineColor);
        }

        /// <summary>
        /// Returns the first row whose rect contains the point, or null. With groupsOnly set, pawn
        /// rows are ignored.
        /// </summary>
        private static TableRow RowAt(List<TableRow> rows, Vector2 position, bool groupsOnly)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                TableRow row = rows[i];
                if (groupsOnly && row.Kind == RowKind.Pawn)
                {
                    continue;
                }

                if (row.Rect.Contains(position))
                {
                    return row;
                }
            }

            return null;
        }

        /// <summary>
        /// Limits targets to rows of the same kind and order context, so a row can only move among
        /// its own siblings.
        /// </summary>
        private static TableRow DropTargetAt(List<TableRow> rows, Vector2 position)
        {
            if (dragState == null)
            {
                return null;
            }

            for (int i = 0; i < rows.Count; i++)
            {
                TableRow row = rows[i];
                if (row.Kind == dragState.Kind &&
                    row.ContextKey == dragState.ContextKey &&
                    row.Rect.Contains(position))
                {
                    return row;
                }
            }

            return null;
        }

        private enum RowKind
        {
            ModGroup,
            KindGroup,
            Pawn
        }

        /// <summary>
        /// One visible row. Rect is filled in by AssignRowRects. Key and ContextKey match the keys
        /// BuildGroups uses, so a saved move reorders exactly this row among its siblings.
        /// </summary>
        private class TableRow
        {
            public RowKind Kind;
            public string Key;
            public string ContextKey;
            public string Label;
            public int Count;
            public bool Expanded;
            public Pawn Pawn;
            public Rect Rect;
            public float Height;

            public static TableRow ModGroup(MechModGroup group, bool expanded)
            {
                return new TableRow
                {
                    Kind = RowKind.ModGroup,
                    Key = group.Key,
                    ContextKey = MechGroupKey.ModOrderContext,
                    Label = group.Label,
                    Count = group.Count,
                    Expanded = expanded,
                    Height = GroupRowHeight
                };
            }

            public static TableRow KindGroup(MechKindGroup group, bool expanded)
            {
                return new TableRow
                {
                    Kind = RowKind.KindGroup,
                    Key = group.Key,
                    ContextKey = MechGroupKey.KindOrderContext(group.ModKey),
                    Label = group.Label,
                    Count = group.Pawns.Count,
                    Expanded = expanded,
                    Height = GroupRowHeight
                };
            }

            public static TableRow PawnRow(Pawn pawn, string kindKey, float height)
            {
                return new TableRow
                {
                    Kind = RowKind.Pawn,
                    Key = MechGroupKey.PawnKey(pawn),
                    ContextKey = MechGroupKey.PawnOrderContext(kindKey),
                    Pawn = pawn,
                    Height = height
                };
            }
        }

        /// <summary>
        /// Rows are rebuilt on every event, so the drag keeps a copy of the row's kind, key and
        /// context rather than the row itself, together with the press time used for the hold
        /// check.
        /// </summary>
        private class DragState
        {
            public readonly RowKind Kind;
            public readonly string Key;
            public readonly string ContextKey;
            public readonly Vector2 StartMousePosition;
            public readonly float StartTime;
            public bool Active;

            public DragState(TableRow row, Vector2 startMousePosition)
            {
                Kind = row.Kind;
                Key = row.Key;
                ContextKey = row.ContextKey;
                StartMousePosition = startMousePosition;
                StartTime = Time.realtimeSinceStartup;
            }
        }
    }
}
