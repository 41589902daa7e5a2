/*
 * Plays the game's part on the stand-in of stubs/, and no more: starts the mod as the game does,
 * builds a world from the lines read on standard input, and runs GUI passes over the Mechs window
 * and the mechanitor's control-group gizmos. README.md lists the lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using RimWorld;
using UnityEngine;
using Verse;

namespace BetterMechRank.Example
{
    /// <summary>
    /// Turns each input line into one step on a single shared world: Run parses the line and then
    /// changes the world (mods, mechs, save, load), waits, prints the groups, or drives a GUI pass.
    /// Frame sends a Repaint event and prints every recorded draw call and the window size. Mouse
    /// lines go through MousePass, which prints only what the pass changed. Pass rebuilds the Mechs
    /// window whenever mechsWindowStale was set, draws all windows, then draws one control-group
    /// gizmo per group in a row below that window. The constructor must run first, since it loads
    /// the mod and creates the game and the mechanitor that every later call uses.
    /// </summary>
    public class Program
    {
        private readonly TextWriter output;
        /// <summary>
        /// One PawnKindDef per mod and kind, keyed "modId/kind": mechs of one kind from one mod
        /// share a def, while the same kind name in two mods gives two defs.
        /// </summary>
        private readonly Dictionary<string, PawnKindDef> kindDefs = new Dictionary<string, PawnKindDef>();
        /// <summary>
        /// Last position given by a down, drag or up line; Frame reuses it, so a repaint sees the
        /// pointer where the last mouse line left it.
        /// </summary>
        private Vector2 mousePosition;
        /// <summary>
        /// Starts true so the first pass opens the Mechs window; set again after a mech is added or
        /// a game is loaded, because the window's table is built when the window opens.
        /// </summary>
        private bool mechsWindowStale = true;

        /// <summary>
        /// Loads and starts the mod, then creates the game and a mechanitor with four control groups.
        /// </summary>
        public Program(TextWriter output)
        {
            this.output = output;
            // Empties the running mods list so it holds only mods from "mod" lines, which AddMech
            // looks up by package id.
            LoadedModManager.RunningModsListForReading.Clear();
            // Loads the mod's assembly by name so it is loaded when CallAll runs next.
            Assembly.Load("BetterMechRank");
            StaticConstructorOnStartupUtility.CallAll();
            Current.Game = new Game();
            Mechanitor = new Pawn_MechanitorTracker(new Pawn { def = new ThingDef { defName = "Human", label = "mechanitor" }, IsColonist = true });
            // Four groups to start; AddMech adds more when a mech line names a higher group.
            for (int i = 0; i < 4; i++)
            {
                Mechanitor.controlGroups.Add(new MechanitorControlGroup(Mechanitor));
            }
        }

        public Pawn_MechanitorTracker Mechanitor { get; }

        public static void Main()
        {
            Program program = new Program(Console.Out);
            string line;
            // Lines are handled in order until end of input, so each line sees the world the
            // earlier ones built.
            while ((line = Console.ReadLine()) != null)
            {
                program.Run(line);
            }
        }

        public void Run(string line)
        {
            // RemoveEmptyEntries makes a blank or all-space line give no words, so FirstOrDefault
            // returns null and the line is ignored.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float seconds = 0f;
            switch (words.FirstOrDefault())
            {
                case null:
                    break;
                case "mod" when words.Length >= 3:
                    List<ModContentPack> mods = LoadedModManager.RunningModsListForReading;
                    // The name is the rest of the line joined with single spaces, so runs of
                    // spaces collapse; the last argument is the count before adding, so 0, 1, 2 in
                    // line order.
                    mods.Add(new ModContentPack(words[1], string.Join(" ", words.Skip(2)), mods.Count));
                    break;
                // Group is 1-based and must be above 0; five words mean controlled, a sixth must
                // be exactly "uncontrolled". E.g. "mech Lifter lifter my.mod 2" adds a controlled
                // mech to group 2.
                case "mech" when (words.Length == 5 || words.Length == 6 && words[5] == "uncontrolled") && int.TryParse(words[4], out int group) && group > 0:
                    AddMech(words[1], words[2], words[3], group, words.Length == 5);
                    break;
                case "frame" when words.Length == 1:
                    Frame();
                    break;
                // The guard covers all three words; numbers are read with a dot whatever the
                // machine's locale, and a fifth word must be "shift".
                case "down" or "drag" or "up" when (words.Length == 4 || words.Length == 5 && words[4] == "shift") && Number(words[1], out float x) && Number(words[2], out float y) && int.TryParse(words[3], out int button):
                    EventType type = words[0] == "down" ? EventType.MouseDown : words[0] == "drag" ? EventType.MouseDrag : EventType.MouseUp;
                    mousePosition = new Vector2(x, y);
                    MousePass(new Event { type = type, button = button, mousePosition = mousePosition, shift = words.Length == 5 });
                    break;
                // Negative or unparsable seconds fall to the error line; the sleep lets real time
                // pass before the next line, as Time.realtimeSinceStartup counts it.
                case "wait" when words.Length == 2 && Number(words[1], out seconds) && seconds >= 0f:
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    break;
                case "save" when words.Length == 2:
                    GameDataSaveLoader.SaveGame(words[1]);
                    output.WriteLine("saved " + words[1]);
                    break;
                case "load" when words.Length == 2:
                    GameDataSaveLoader.LoadGame(words[1]);
                    // A load can change what the window shows, so it is rebuilt on the next pass.
                    mechsWindowStale = true;
                    output.WriteLine("loaded " + words[1]);
                    break;
                case "groups" when words.Length == 1:
                    foreach (MechanitorControlGroup controlGroup in Mechanitor.controlGroups)
                    {
                        output.WriteLine("Group " + controlGroup.Index + ": " + string.Join(", ", controlGroup.MechsForReading));
                    }
                    break;
                // Any other first word, or a known one that fails its guard, lands here, e.g.
                // "mech a b c 0" since the group must be above 0.
                default:
                    output.WriteLine("error: unknown line: " + line);
                    break;
            }
        }

        /// <summary>
        /// Float styles with the invariant culture accept "1e2" and "-3.5" but reject "3,5", as
        /// thousands separators are not allowed.
        /// </summary>
        private static bool Number(string text, out float value) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        private void AddMech(string kind, string label, string modId, int group, bool controlled)
        {
            ModContentPack mod = LoadedModManager.RunningModsListForReading.FirstOrDefault(m => m.PackageId == modId);
            // The mod must come from an earlier mod line; otherwise no mech is added.
            if (mod == null)
            {
                output.WriteLine("error: unknown mod: " + modId);
                return;
            }
            if (!kindDefs.TryGetValue(modId + "/" + kind, out PawnKindDef kindDef))
            {
                kindDef = new PawnKindDef { defName = kind, label = label, modContentPack = mod };
                kindDefs.Add(modId + "/" + kind, kindDef);
            }
            // Each mech gets its own ThingDef but the shared kind def, plus an energy need for
            // code that reads the energy level.
            Pawn mech = new Pawn
            {
                def = new ThingDef { defName = kind, label = label, modContentPack = mod },
                kindDef = kindDef,
                needs = new Pawn_NeedsTracker { energy = new Need_MechEnergy() }
            };
            // Spawned colony mechs are the pawns the Mechs window lists.
            Find.CurrentMap.mapPawns.SpawnedColonyMechs.Add(mech);
            // A group above the current count adds empty groups up to it, e.g. group 6 with four
            // groups adds groups 5 and 6.
            while (Mechanitor.controlGroups.Count < group)
            {
                Mechanitor.controlGroups.Add(new MechanitorControlGroup(Mechanitor));
            }
            Mechanitor.controlGroups[group - 1].Assign(mech);
            // An uncontrolled mech still sits in its group and on the map but not in
            // ControlledPawns.
            if (controlled)
            {
                Mechanitor.ControlledPawns.Add(mech);
            }
            mechsWindowStale = true;
            output.WriteLine("added " + mech.ThingID);
        }

        /// <summary>
        /// One GUI pass: the open windows, the Mechs window among them, then one gizmo a control
        /// group in a row below that window. Returns each gizmo's result.
        /// </summary>
        private List<GizmoResult> Pass(Event ev)
        {
            if (mechsWindowStale)
            {
                // Removing the old window first keeps a single Mechs window on the stack, which
                // the WindowOfType lookups below rely on.
                Find.WindowStack.TryRemove(Find.WindowStack.WindowOfType<MainTabWindow_Mechs>());
                Find.WindowStack.Add(new MainTabWindow_Mechs());
                mechsWindowStale = false;
            }
            // Widgets read the event from Event.current, so it is set before anything draws.
            Event.current = ev;
            // Cleared so Frame prints only this pass's drawing.
            GUI.Calls.Clear();
            Find.WindowStack.WindowStackOnGUI();
            // The gizmo row starts 10 px below the window's bottom edge, e.g. a window ending at
            // y=700 gives 710.
            float y = Find.WindowStack.WindowOfType<MainTabWindow_Mechs>().windowRect.yMax + 10f;
            List<GizmoResult> results = new List<GizmoResult>();
            for (int i = 0; i < Mechanitor.controlGroups.Count; i++)
            {
                // A new gizmo per group on each pass, so no gizmo state lasts between passes.
                MechanitorControlGroupGizmo gizmo = new MechanitorControlGroupGizmo(Mechanitor.controlGroups[i]);
                // Each gizmo is 130 wide with 10 px gaps: group i starts at 10 + 140·i, e.g. 10,
                // 150, 290, 430 for four groups.
                GizmoResult result = gizmo.GizmoOnGUI(new Vector2(10f + i * 140f, y), 130f, new GizmoRenderParms());
                // A result asking for the float menu is acted on here, so the menu window opens
                // within this same pass.
                if (result.State == GizmoState.OpenedFloatMenu)
                {
                    gizmo.ProcessInput(result.InteractEvent);
                }
                results.Add(result);
            }
            return results;
        }

        private void Frame()
        {
            Pass(new Event { type = EventType.Repaint, mousePosition = mousePosition });
            foreach (DrawCall call in GUI.Calls)
            {
                // Newlines are escaped so each draw call stays on one output line.
                output.WriteLine(call.Kind + " " + call.Rect + " " + call.What?.Replace("\n", "\\n"));
            }
            Vector2 size = Find.WindowStack.WindowOfType<MainTabWindow_Mechs>().RequestedTabSize;
            output.WriteLine($"window size {size.x} x {size.y}");
        }

        /// <summary>
        /// Runs the pass, then prints what it changed: the selection, the windows opened and the
        /// gizmo results other than Clear.
        /// </summary>
        private void MousePass(Event ev)
        {
            // Both are copied before the pass, which may change the live selection and window
            // stack.
            List<object> selectedBefore = Find.Selector.SelectedObjects.ToList();
            List<Window> windowsBefore = Find.WindowStack.Windows.ToList();
            List<GizmoResult> results = Pass(ev);
            // The same objects in a new order also count as a change.
            if (!selectedBefore.SequenceEqual(Find.Selector.SelectedObjects))
            {
                output.WriteLine("selected: " + string.Join(", ", Find.Selector.SelectedObjects));
            }
            // Only windows new since before the pass are printed; closed ones are not reported.
            foreach (Window window in Find.WindowStack.Windows.Except(windowsBefore))
            {
                output.WriteLine("opened: " + window.GetType().Name);
            }
            for (int i = 0; i < results.Count; i++)
            {
                if (results[i].State != GizmoState.Clear)
                {
                    // Gizmos are numbered from 1, matching the group indices.
                    output.WriteLine("gizmo " + (i + 1) + ": " + results[i].State);
                }
            }
        }
    }
}
