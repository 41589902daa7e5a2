/*
 * Stand-in for the game's RimWorld assembly, not the game itself: only the members the mod calls,
 * doing the work that the mod relies on them to do. The methods that the mod's Harmony patches
 * name are kept from being inlined, so the patches take effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld.Planet;
using UnityEngine;
using Verse;

namespace RimWorld
{
    /// <summary>
    /// The Mechs table here holds only a name column, so its width, height and sorting are those of
    /// that one column, unlike the game's Mechs table of many columns.
    /// </summary>
    public class PawnTableDef : Def
    {
        public List<PawnColumnDef> columns = new List<PawnColumnDef>();
    }

    public class PawnColumnDef : Def
    {
        public Type workerClass;
        private PawnColumnWorker workerInt;

        public PawnColumnWorker Worker
        {
            get
            {
                if (workerInt == null)
                {
                    workerInt = (PawnColumnWorker)Activator.CreateInstance(workerClass);
                    workerInt.def = this;
                }
                return workerInt;
            }
        }
    }

    public static class PawnTableDefOf
    {
        public static readonly PawnTableDef Mechs = new PawnTableDef
        {
            defName = "Mechs",
            columns = { new PawnColumnDef { defName = "Label", label = "name", workerClass = typeof(PawnColumnWorker_Label) } }
        };
    }

    public abstract class PawnColumnWorker
    {
        public PawnColumnDef def;

        /// <summary>
        /// Draws the column's label; a left click sorts the table by this column, a second click
        /// sorts it descending and a third clears the sort.
        /// </summary>
        public virtual void DoHeader(Rect rect, PawnTable table)
        {
            Widgets.Label(rect, def.LabelCap);
            if (!Widgets.ButtonInvisible(rect))
            {
                return;
            }
            if (table.SortingBy != def)
            {
                table.SortBy(def, false);
            }
            else
            {
                table.SortBy(table.SortingDescending ? null : def, !table.SortingDescending);
            }
        }

        public abstract void DoCell(Rect rect, Pawn pawn, PawnTable table);

        public virtual int GetOptimalWidth(PawnTable table) => 100;

        public virtual int GetMinCellHeight(Pawn pawn) => 30;

        public virtual int GetMinHeaderHeight(PawnTable table) => 30;

        public virtual int Compare(Pawn a, Pawn b) => 0;
    }

    /// <summary>
    /// The name column: a click on a name jumps to and selects that pawn.
    /// </summary>
    public class PawnColumnWorker_Label : PawnColumnWorker
    {
        public override void DoCell(Rect rect, Pawn pawn, PawnTable table)
        {
            Widgets.Label(rect, pawn.LabelCap);
            if (Widgets.ButtonInvisible(rect))
            {
                CameraJumper.TryJumpAndSelect(pawn);
            }
        }

        public override int GetOptimalWidth(PawnTable table) => 165;

        public override int Compare(Pawn a, Pawn b) => string.Compare(a.LabelCap, b.LabelCap, StringComparison.OrdinalIgnoreCase);
    }

    public class PawnTable
    {
        private readonly PawnTableDef def;
        private readonly Func<IEnumerable<Pawn>> pawnsGetter;
        private readonly int maxTableWidth;
        private readonly int maxTableHeight;
        private bool dirty = true;
        private List<Pawn> cachedPawns = new List<Pawn>();
        private List<float> cachedRowHeights = new List<float>();
        private List<float> cachedColumnWidths = new List<float>();
        private List<LookTargets> cachedLookTargets = new List<LookTargets>();
        private float cachedHeaderHeight;
        private Vector2 cachedSize;
        private Vector2 scrollPosition;
        private PawnColumnDef sortByColumn;
        private bool sortDescending;

        public PawnTable(PawnTableDef def, Func<IEnumerable<Pawn>> pawnsGetter, int uiWidth, int uiHeight)
        {
            this.def = def;
            this.pawnsGetter = pawnsGetter;
            maxTableWidth = uiWidth;
            maxTableHeight = uiHeight;
        }

        public List<PawnColumnDef> Columns => def.columns;
        public PawnColumnDef SortingBy => sortByColumn;
        public bool SortingDescending => sortDescending;

        public Vector2 Size
        {
            get
            {
                RecacheIfDirty();
                return cachedSize;
            }
        }

        public void SetDirty() => dirty = true;

        public void SortBy(PawnColumnDef column, bool descending)
        {
            sortByColumn = column;
            sortDescending = descending;
            SetDirty();
        }

        /// <summary>
        /// The flat table: a header row, then one row a pawn in a scroll view.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PawnTableOnGUI(Vector2 position)
        {
            if (Event.current.type == EventType.Layout)
            {
                return;
            }
            RecacheIfDirty();
            float x = position.x;
            for (int i = 0; i < Columns.Count; i++)
            {
                Columns[i].Worker.DoHeader(new Rect(x, position.y, cachedColumnWidths[i], cachedHeaderHeight), this);
                x += cachedColumnWidths[i];
            }
            Rect outRect = new Rect(position.x, position.y + cachedHeaderHeight, cachedSize.x, cachedSize.y - cachedHeaderHeight);
            Widgets.BeginScrollView(outRect, ref scrollPosition, new Rect(0f, 0f, cachedSize.x - 16f, cachedRowHeights.Sum()));
            float y = 0f;
            for (int j = 0; j < cachedPawns.Count; j++)
            {
                x = 0f;
                for (int i = 0; i < Columns.Count; i++)
                {
                    Columns[i].Worker.DoCell(new Rect(x, y, cachedColumnWidths[i], cachedRowHeights[j]), cachedPawns[j], this);
                    x += cachedColumnWidths[i];
                }
                y += cachedRowHeights[j];
            }
            Widgets.EndScrollView();
        }

        /// <summary>
        /// Refills every cache from the pawns and the columns, sorted by the sort column if any.
        /// The size leaves 16 px for the scrollbar and stays within the table's maximum size.
        /// </summary>
        private void RecacheIfDirty()
        {
            if (!dirty)
            {
                return;
            }
            dirty = false;
            cachedPawns = pawnsGetter().ToList();
            if (sortByColumn != null)
            {
                cachedPawns = cachedPawns.OrderBy(p => p, Comparer<Pawn>.Create(sortByColumn.Worker.Compare)).ToList();
                if (sortDescending)
                {
                    cachedPawns.Reverse();
                }
            }
            cachedRowHeights = cachedPawns.Select(p => (float)Columns.Max(c => c.Worker.GetMinCellHeight(p))).ToList();
            cachedLookTargets = cachedPawns.Select(p => new LookTargets(p)).ToList();
            cachedColumnWidths = Columns.Select(c => (float)c.Worker.GetOptimalWidth(this)).ToList();
            cachedHeaderHeight = Columns.Max(c => c.Worker.GetMinHeaderHeight(this));
            cachedSize = new Vector2(Mathf.Min(cachedColumnWidths.Sum() + 16f, maxTableWidth), Mathf.Min(cachedHeaderHeight + cachedRowHeights.Sum(), maxTableHeight));
        }
    }

    /// <summary>
    /// A window of the bottom bar: it sits on the left, just above the 35 px bar.
    /// </summary>
    public class MainTabWindow : Window
    {
        public virtual Vector2 RequestedTabSize => new Vector2(1010f, 640f);

        protected override void SetInitialSizeAndPosition()
        {
            Vector2 size = RequestedTabSize;
            windowRect = new Rect(0f, UI.screenHeight - 35f - size.y, size.x, size.y);
        }
    }

    public abstract class MainTabWindow_PawnTable : MainTabWindow
    {
        private const float ExtraBottomSpace = 29f;

        private PawnTable table;

        protected abstract PawnTableDef PawnTableDef { get; }
        protected abstract IEnumerable<Pawn> Pawns { get; }

        public override Vector2 RequestedTabSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => new Vector2(table.Size.x + Margin * 2f, table.Size.y + ExtraBottomSpace + Margin * 2f);
        }

        public override void PostOpen()
        {
            table = new PawnTable(PawnTableDef, () => Pawns, UI.screenWidth - (int)(Margin * 2f), UI.screenHeight - 35 - (int)(ExtraBottomSpace + Margin * 2f));
            base.PostOpen();
        }

        public override void DoWindowContents(Rect rect) => table.PawnTableOnGUI(rect.position);
    }

    public class MainTabWindow_Mechs : MainTabWindow_PawnTable
    {
        protected override PawnTableDef PawnTableDef => PawnTableDefOf.Mechs;
        protected override IEnumerable<Pawn> Pawns => Find.CurrentMap.mapPawns.SpawnedColonyMechs;
    }

    public class MechWorkModeDef : Def
    {
        public Texture2D uiIcon;
        public string description;
    }

    public static class MechWorkModeDefOf
    {
        public static readonly MechWorkModeDef Work = new MechWorkModeDef
        {
            defName = "Work",
            label = "work",
            description = "Mechs do the work they are made for.",
            uiIcon = ContentFinder<Texture2D>.Get("UI/Icons/WorkMode/Work")
        };
    }

    public class Pawn_NeedsTracker
    {
        public Need_MechEnergy energy;
    }

    public class Need_MechEnergy
    {
        /// <summary>
        /// Starts full and changes only when set, unlike the game's need, which derives the
        /// percentage from its current and maximum level and changes as the game runs.
        /// </summary>
        public float CurLevelPercentage { get; set; } = 1f;
    }

    public class AssignedMech
    {
        public Pawn pawn;

        public AssignedMech(Pawn pawn)
        {
            this.pawn = pawn;
        }
    }

    public class Pawn_MechanitorTracker
    {
        public readonly Pawn Pawn;
        public readonly List<MechanitorControlGroup> controlGroups = new List<MechanitorControlGroup>();

        public Pawn_MechanitorTracker(Pawn pawn)
        {
            Pawn = pawn;
        }

        public List<Pawn> ControlledPawns { get; } = new List<Pawn>();

        public AcceptanceReport CanControlMechs => Pawn.Downed ? new AcceptanceReport("MechanitorDowned".Translate()) : true;
    }

    public class MechanitorControlGroup
    {
        public MechanitorControlGroup(Pawn_MechanitorTracker tracker)
        {
            Tracker = tracker;
        }

        public Pawn_MechanitorTracker Tracker { get; }
        public int Index => Tracker.controlGroups.IndexOf(this) + 1;
        /// <summary>
        /// The work mode is fixed at Work and has no setter, unlike the game, where a group's work
        /// mode can be changed.
        /// </summary>
        public MechWorkModeDef WorkMode { get; } = MechWorkModeDefOf.Work;
        public List<AssignedMech> AssignedMechs { get; } = new List<AssignedMech>();
        public List<Pawn> MechsForReading => AssignedMechs.Select(m => m.pawn).ToList();

        /// <summary>
        /// Takes the mech out of the mechanitor's other groups and puts it at the end of this one.
        /// </summary>
        public void Assign(Pawn pawn)
        {
            foreach (MechanitorControlGroup group in Tracker.controlGroups)
            {
                group.AssignedMechs.RemoveAll(m => m.pawn == pawn);
            }
            AssignedMechs.Add(new AssignedMech(pawn));
        }
    }

    public class MechanitorControlGroupGizmo : Gizmo
    {
        private readonly MechanitorControlGroup controlGroup;
        private readonly List<MechanitorControlGroup> mergedControlGroups = new List<MechanitorControlGroup>();

        public MechanitorControlGroupGizmo(MechanitorControlGroup controlGroup)
        {
            this.controlGroup = controlGroup;
        }

        /// <summary>
        /// The game's own drawing, which the mod replaces: here only the background.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth, GizmoRenderParms parms)
        {
            GenUI.DrawTextureWithMaterial(new Rect(topLeft.x, topLeft.y, 130f, 75f), Command.BGTex, null);
            return new GizmoResult(GizmoState.Clear);
        }

        /// <summary>
        /// Opens the menu of work modes.
        /// </summary>
        public override void ProcessInput(Event ev) => Find.WindowStack.Add(new FloatMenu());
    }

    public class Dialog_RechargeSettings : Window
    {
        public readonly MechanitorControlGroup controlGroup;

        public Dialog_RechargeSettings(MechanitorControlGroup controlGroup)
        {
            this.controlGroup = controlGroup;
        }
    }

    public static class CameraJumper
    {
        /// <summary>
        /// The camera is not modelled: this selects the target alone.
        /// </summary>
        public static void TryJumpAndSelect(GlobalTargetInfo target)
        {
            Find.Selector.ClearSelection();
            Find.Selector.Select(target.Thing);
        }
    }

    /// <summary>
    /// A highlight drawn on the map, which this stand-in does not draw.
    /// </summary>
    public static class TargetHighlighter
    {
        public static void Highlight(GlobalTargetInfo target, bool arrow = true, bool colonistBar = true, bool circleOverlay = false)
        {
        }
    }

    public static class SelectionDrawerUtility
    {
        public static void DrawSelectionOverlayOnGUI(Thing thing, Rect rect, float scale, float minSize) => GUI.Record("SelectionOverlay", rect, thing.ThingID);
    }

    public static class PortraitsCache
    {
        /// <summary>
        /// Each call makes a new texture with nothing rendered, named after the pawn so the draw
        /// record shows whose portrait it is; the game renders the pawn and keeps cached portraits.
        /// </summary>
        public static RenderTexture Get(Pawn pawn, Vector2 size, Rot4 rotation, Vector3 cameraOffset = default, float cameraZoom = 1f) => new RenderTexture { name = "Portrait " + pawn.ThingID };
    }

    public static class TexUI
    {
        public static readonly Material GrayscaleGUI = new Material { name = "GrayscaleGUI" };
    }

    public static class SoundDefOf
    {
        public static readonly SoundDef Mouseover_Command = new SoundDef { defName = "Mouseover_Command" };
    }
}

namespace RimWorld.Planet
{
    public struct GlobalTargetInfo
    {
        public readonly Thing Thing;

        public GlobalTargetInfo(Thing thing)
        {
            Thing = thing;
        }

        public static implicit operator GlobalTargetInfo(Thing thing) => new GlobalTargetInfo(thing);
    }
}
