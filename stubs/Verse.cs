/*
 * Stand-in for the game's Verse assembly, not the game itself: only the members the mod calls,
 * doing the work that the mod relies on them to do. Drawing records the call (see GUI.Calls),
 * sound and map highlights do nothing, and Translate returns the key, as there are no language
 * files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute
    {
    }

    public static class StaticConstructorOnStartupUtility
    {
        /// <summary>
        /// Runs the static constructor of every [StaticConstructorOnStartup] class of the loaded
        /// mods, as the game does once its content is loaded.
        /// </summary>
        public static void CallAll()
        {
            foreach (Type type in GenTypes.AllTypes.Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
        }
    }

    internal static class GenTypes
    {
        /// <summary>
        /// The types of this assembly and of every loaded assembly built against it: the mods.
        /// </summary>
        public static IEnumerable<Type> AllTypes
        {
            get
            {
                Assembly game = typeof(GenTypes).Assembly;
                return AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => a == game || a.GetReferencedAssemblies().Any(n => n.Name == game.GetName().Name))
                    .SelectMany(a => a.GetTypes());
            }
        }
    }

    public interface IExposable
    {
        void ExposeData();
    }

    public abstract class GameComponent : IExposable
    {
        public virtual void ExposeData()
        {
        }
    }

    public static class Current
    {
        public static Game Game { get; set; }
    }

    /// <summary>
    /// A running game: its components, its one map, and the UI state that Find hands out.
    /// </summary>
    public class Game : IExposable
    {
        private List<GameComponent> components = new List<GameComponent>();
        public readonly Map CurrentMap = new Map();
        public readonly WindowStack windowStack = new WindowStack();
        public readonly Selector selector = new Selector();

        public Game()
        {
            FillComponents();
        }

        public T GetComponent<T>() where T : GameComponent => components.OfType<T>().FirstOrDefault();

        public void ExposeData()
        {
            Scribe_Collections.Look(ref components, "components", LookMode.Deep, this);
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                components ??= new List<GameComponent>();
                FillComponents();
            }
        }

        /// <summary>
        /// Adds one instance of every game component class with a (Game) constructor that the game
        /// does not hold yet.
        /// </summary>
        private void FillComponents()
        {
            foreach (Type type in GenTypes.AllTypes.Where(t => t.IsSubclassOf(typeof(GameComponent)) && !t.IsAbstract && t.GetConstructor(new[] { typeof(Game) }) != null))
            {
                if (!components.Any(c => c.GetType() == type))
                {
                    components.Add((GameComponent)Activator.CreateInstance(type, this));
                }
            }
        }
    }

    public class Map
    {
        public readonly MapPawns mapPawns = new MapPawns();
    }

    public class MapPawns
    {
        public readonly List<Pawn> SpawnedColonyMechs = new List<Pawn>();
    }

    public static class Find
    {
        public static WindowStack WindowStack => Current.Game.windowStack;
        public static Selector Selector => Current.Game.selector;
        public static Map CurrentMap => Current.Game.CurrentMap;
    }

    public static class UI
    {
        public static int screenWidth = 1920;
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, where the game reads the real screen size scaled by
        /// the UI scale.
        /// </summary>
        public static int screenHeight = 1080;
    }

    public class ModContentPack
    {
        /// <summary>
        /// The package ids of the game itself and of its expansions.
        /// </summary>
        public static readonly HashSet<string> ProductPackageIDs = new HashSet<string>
        {
            "ludeon.rimworld", "ludeon.rimworld.royalty", "ludeon.rimworld.ideology", "ludeon.rimworld.biotech", "ludeon.rimworld.anomaly", "ludeon.rimworld.odyssey"
        };

        public readonly int loadOrder;

        public ModContentPack(string packageId, string name, int loadOrder)
        {
            PackageId = packageId;
            Name = name;
            this.loadOrder = loadOrder;
        }

        public string PackageId { get; }
        public string Name { get; }
        public bool IsOfficialMod => ProductPackageIDs.Contains(PackageId);
    }

    public static class LoadedModManager
    {
        public static readonly List<ModContentPack> RunningModsListForReading = new List<ModContentPack>();
    }

    public static class ModsConfig
    {
        public static bool BiotechActive => LoadedModManager.RunningModsListForReading.Any(m => m.PackageId == "ludeon.rimworld.biotech");
    }

    public static class ModLister
    {
        /// <summary>
        /// featureNameForError is ignored here. In the game, a missing expansion also logs an error
        /// naming the feature.
        /// </summary>
        public static bool CheckBiotech(string featureNameForError) => ModsConfig.BiotechActive;
    }

    public class Def
    {
        public string defName;
        public string label;
        public ModContentPack modContentPack;

        public string LabelCap => label.CapitalizeFirst();
    }

    public class ThingDef : Def
    {
    }

    public class PawnKindDef : Def
    {
        public float controlGroupPortraitZoom = 1f;
    }

    public class SoundDef : Def
    {
    }

    public class Thing
    {
        private static int nextIdNumber;

        public ThingDef def;
        /// <summary>
        /// Numbered on construction from a static counter in this stub. In the game, the number is
        /// -1 until the thing gets an id when it is spawned.
        /// </summary>
        public readonly int thingIDNumber = nextIdNumber++;

        public string ThingID => def.defName + thingIDNumber;
        public virtual string LabelCap => def.LabelCap;

        public override string ToString() => ThingID;
    }

    public class Pawn : Thing
    {
        public PawnKindDef kindDef;
        public Pawn_NeedsTracker needs;

        /// <summary>
        /// Settable here. In the game, Downed comes from the pawn's health and IsColonist from its
        /// faction and race.
        /// </summary>
        public bool Downed { get; set; }
        public bool IsColonist { get; set; }
        public string KindLabel => kindDef.label;
        public override string LabelCap => KindLabel.CapitalizeFirst();
    }

    public struct Rot4
    {
        /// <summary>
        /// The struct carries no rotation, so East equals the default value here, unlike the game,
        /// where East is its own rotation.
        /// </summary>
        public static Rot4 East => new Rot4();
    }

    public struct AcceptanceReport
    {
        private readonly bool accepted;

        public AcceptanceReport(string reason)
        {
            accepted = false;
            Reason = reason;
        }

        private AcceptanceReport(bool accepted)
        {
            this.accepted = accepted;
            Reason = null;
        }

        public string Reason { get; }

        public static implicit operator bool(AcceptanceReport report) => report.accepted;
        public static implicit operator AcceptanceReport(bool accepted) => new AcceptanceReport(accepted);
    }

    /// <summary>
    /// The map highlight of a pawn under the mouse: drawn on the map, so here it does nothing.
    /// </summary>
    public class LookTargets
    {
        public readonly Thing thing;

        public LookTargets(Thing thing)
        {
            this.thing = thing;
        }

        public void Highlight(bool arrow = true, bool colonistBar = true, bool circleOverlay = false)
        {
        }
    }

    public struct TaggedString
    {
        private readonly string rawText;

        public TaggedString(string rawText)
        {
            this.rawText = rawText;
        }

        public string RawText => rawText ?? "";

        public string Resolve() => RawText;

        public override string ToString() => RawText;

        public static implicit operator string(TaggedString str) => str.RawText;
        public static implicit operator TaggedString(string str) => new TaggedString(str);
        public static TaggedString operator +(TaggedString a, string b) => new TaggedString(a.RawText + b);
        public static TaggedString operator +(string a, TaggedString b) => new TaggedString(a + b.RawText);
    }

    public static class Translator
    {
        /// <summary>
        /// The stand-in has no language files, so every key translates to itself.
        /// </summary>
        public static TaggedString Translate(this string key) => new TaggedString(key);
    }

    public static class GenText
    {
        public static bool NullOrEmpty(this string str) => string.IsNullOrEmpty(str);

        public static string CapitalizeFirst(this string str) => str.NullOrEmpty() ? str : char.ToUpperInvariant(str[0]) + str.Substring(1);

        public static string ToStringPercent(this float f) => (f * 100f).ToString("F0") + "%";

        public static string ToLineList(this IEnumerable<string> entries, string prefix) => string.Join("\n", entries.Select(e => prefix + e));

        /// <summary>
        /// Cuts the text, ending it with "...", until it fits the width.
        /// </summary>
        public static TaggedString Truncate(this TaggedString str, float width)
        {
            string text = str.RawText;
            if (Text.CalcSize(text).x <= width)
            {
                return str;
            }
            while (text.Length > 0 && Text.CalcSize(text + "...").x > width)
            {
                text = text.Substring(0, text.Length - 1);
            }
            return text + "...";
        }
    }

    public static class GenCollection
    {
        public static bool NullOrEmpty<T>(this IList<T> list) => list == null || list.Count == 0;

        /// <summary>
        /// Sorts the list in place, keeping the order of equal entries.
        /// </summary>
        public static void SortBy<T, TSortBy>(this List<T> list, Func<T, TSortBy> selector) where TSortBy : IComparable
        {
            List<T> sorted = list.OrderBy(selector).ToList();
            list.Clear();
            list.AddRange(sorted);
        }
    }

    public static class ColoredText
    {
        public static readonly Color SubtleGrayColor = new Color(0.6f, 0.6f, 0.6f);
        public static readonly Color TipSectionTitleColor = new Color(0.9f, 0.9f, 0.3f);

        public static string Colorize(this string text, Color color)
        {
            Color32 c = new Color32((byte)(color.r * 255f), (byte)(color.g * 255f), (byte)(color.b * 255f), (byte)(color.a * 255f));
            return $"<color=#{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}>{text}</color>";
        }
    }

    public static class ColorLibrary
    {
        public static readonly Color RedReadable = new Color(1f, 0.35f, 0.35f);
    }

    public enum GameFont
    {
        Tiny,
        Small,
        Medium
    }

    public static class Text
    {
        public static GameFont Font = GameFont.Small;
        public static TextAnchor Anchor;

        /// <summary>
        /// A fixed-width font: 7 px a character, 22 px a line.
        /// </summary>
        public static Vector2 CalcSize(string text) => new Vector2(text.Length * 7f, 22f);
    }

    public static class Mouse
    {
        public static bool IsOver(Rect rect) => rect.Contains(Event.current.mousePosition);
    }

    public static class ContentFinder<T> where T : class
    {
        /// <summary>
        /// There is no art here: every texture is blank and carries its path as its name.
        /// </summary>
        public static T Get(string itemPath, bool reportFailure = true) => new Texture2D { name = itemPath } as T;
    }

    public static class TexButton
    {
        public static readonly Texture2D Collapse = ContentFinder<Texture2D>.Get("UI/Buttons/Collapse");
        public static readonly Texture2D Reveal = ContentFinder<Texture2D>.Get("UI/Buttons/Reveal");
    }

    public static class Widgets
    {
        private static Vector2 outerOrigin;
        private static Vector2 outerMousePosition;

        public static void Label(Rect rect, string label) => GUI.Record("Label", rect, label);

        public static void DrawHighlight(Rect rect, float opacity = 1f) => GUI.Record("DrawHighlight", rect, null);

        public static void DrawBoxSolid(Rect rect, Color color) => GUI.Record("DrawBoxSolid", rect, color.ToString());

        public static void DrawRectFast(Rect position, Color color) => GUI.Record("DrawRectFast", position, color.ToString());

        public static void DrawLineHorizontal(float x, float y, float length) => GUI.Record("DrawLineHorizontal", new Rect(x, y, length, 1f), GUI.color.ToString());

        public static void DrawTextureFitted(Rect outerRect, Texture tex, float scale) => GUI.Record("DrawTextureFitted", outerRect, tex?.name);

        /// <summary>
        /// True for a left press inside the rect, which it takes.
        /// </summary>
        public static bool ButtonInvisible(Rect butRect, bool doMouseoverSound = true)
        {
            Event current = Event.current;
            if (current.type != EventType.MouseDown || current.button != 0 || !butRect.Contains(current.mousePosition))
            {
                return false;
            }
            current.Use();
            return true;
        }

        /// <summary>
        /// Clamps the scroll position, then moves the drawing origin and the mouse into the view's
        /// coordinates; a mouse outside outRect is placed far away, so nothing inside reacts.
        /// </summary>
        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect, bool showScrollbars = true)
        {
            scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, Mathf.Max(0f, viewRect.width - outRect.width));
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Mathf.Max(0f, viewRect.height - outRect.height));
            Vector2 shift = outRect.position - scrollPosition;
            outerOrigin = GUI.origin;
            outerMousePosition = Event.current.mousePosition;
            GUI.origin = outerOrigin + shift;
            Event.current.mousePosition = outRect.Contains(outerMousePosition) ? outerMousePosition - shift : new Vector2(-1e6f, -1e6f);
        }

        public static void EndScrollView()
        {
            GUI.origin = outerOrigin;
            Event.current.mousePosition = outerMousePosition;
        }
    }

    public static class GenUI
    {
        public static Rect ContractedBy(this Rect rect, float margin) => new Rect(rect.x + margin, rect.y + margin, rect.width - 2f * margin, rect.height - 2f * margin);

        public static void DrawTextureWithMaterial(Rect rect, Texture texture, Material material) => GUI.Record("DrawTextureWithMaterial", rect, texture?.name + (material != null ? " [" + material.name + "]" : ""));
    }

    public static class TooltipHandler
    {
        /// <summary>
        /// Records the tip, with its text, while the mouse is over the rect during a repaint.
        /// </summary>
        public static void TipRegion(Rect rect, Func<string> textGetter, int uniqueId)
        {
            if (Event.current.type == EventType.Repaint && Mouse.IsOver(rect))
            {
                GUI.Record("Tip", rect, textGetter());
            }
        }
    }

    public static class Command
    {
        public static readonly Texture2D BGTex = ContentFinder<Texture2D>.Get("UI/Widgets/DesButBG");
        public static readonly Texture2D BGTexShrunk = ContentFinder<Texture2D>.Get("UI/Widgets/DesButBGShrunk");
        public static readonly Color LowLightBgColor = new Color(0.8f, 0.8f, 0.7f, 0.5f);
    }

    public enum GizmoState
    {
        Clear,
        Mouseover,
        Interacted,
        OpenedFloatMenu
    }

    public struct GizmoRenderParms
    {
        public bool lowLight;
        public bool shrunk;
    }

    public struct GizmoResult
    {
        public GizmoResult(GizmoState state, Event interactEvent = null)
        {
            State = state;
            InteractEvent = interactEvent;
        }

        public GizmoState State { get; }
        public Event InteractEvent { get; }
    }

    public abstract class Gizmo
    {
        public string disabledReason;

        public bool Disabled { get; set; }

        public abstract GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth, GizmoRenderParms parms);

        public virtual void ProcessInput(Event ev)
        {
        }
    }

    public class Selector
    {
        public readonly List<object> SelectedObjects = new List<object>();

        public bool IsSelected(object obj) => SelectedObjects.Contains(obj);

        /// <summary>
        /// playSound and forceDesignatorDeselect are ignored here: no sound plays and nothing else
        /// is deselected.
        /// </summary>
        public void Select(object obj, bool playSound = true, bool forceDesignatorDeselect = true)
        {
            if (!IsSelected(obj))
            {
                SelectedObjects.Add(obj);
            }
        }

        public void ClearSelection() => SelectedObjects.Clear();
    }

    public class Window
    {
        public const float Margin = 18f;

        public Rect windowRect;

        public virtual Vector2 InitialSize => new Vector2(500f, 500f);

        public virtual void PostOpen() => SetInitialSizeAndPosition();

        protected virtual void SetInitialSizeAndPosition()
        {
            Vector2 size = InitialSize;
            windowRect = new Rect((UI.screenWidth - size.x) / 2f, (UI.screenHeight - size.y) / 2f, size.x, size.y);
        }

        public virtual void DoWindowContents(Rect inRect)
        {
        }
    }

    public class FloatMenu : Window
    {
    }

    public class WindowStack
    {
        public readonly List<Window> Windows = new List<Window>();

        public FloatMenu FloatMenu => WindowOfType<FloatMenu>();

        public T WindowOfType<T>() where T : Window => Windows.OfType<T>().FirstOrDefault();

        public void Add(Window window)
        {
            Windows.Add(window);
            window.PostOpen();
        }

        public bool TryRemove(Window window) => Windows.Remove(window);

        /// <summary>
        /// One GUI pass over the open windows; a press closes the float menu first, as it falls
        /// outside the menu.
        /// </summary>
        public void WindowStackOnGUI()
        {
            if (Event.current.type == EventType.MouseDown && FloatMenu != null)
            {
                TryRemove(FloatMenu);
            }
            foreach (Window window in Windows.ToList())
            {
                window.DoWindowContents(window.windowRect.ContractedBy(Window.Margin));
            }
        }
    }
}

namespace Verse.Sound
{
    /// <summary>
    /// Sound is a device this stand-in does not have: the call does nothing.
    /// </summary>
    public static class MouseoverSounds
    {
        public static void DoRegion(Rect region, SoundDef sound)
        {
        }
    }
}
