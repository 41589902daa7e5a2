using System.Collections.Generic;
using System.IO;
using System.Linq;
using BetterMechRank.Example;
using UnityEngine;
using Xunit;
using static System.FormattableString;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BetterMechRank.Tests
{
    /// <summary>
    /// The example's program fed line by line, as its standard input would be, with the points
    /// the last frame drew things at.
    /// </summary>
    public class World
    {
        public static readonly string[] Colony =
        {
            "mod ludeon.rimworld Core",
            "mod ludeon.rimworld.biotech Biotech",
            "mod example.moremechs More Mechs",
            "mech Mech_Lifter lifter ludeon.rimworld.biotech 1",
            "mech Mech_Lifter lifter ludeon.rimworld.biotech 1",
            "mech Mech_Militor militor ludeon.rimworld.biotech 2",
            "mech Mech_Hauler hauler example.moremechs 2 uncontrolled",
        };

        private readonly StringWriter output = new StringWriter();

        public World(params string[] lines)
        {
            Program = new Program(output);
            Run(lines.Length > 0 ? lines : Colony);
        }

        public Program Program { get; }

        /// <summary>
        /// Runs the lines and returns what they printed.
        /// </summary>
        public string Run(params string[] lines)
        {
            int start = output.GetStringBuilder().Length;
            foreach (string line in lines)
            {
                Program.Run(line);
            }
            return output.ToString().Substring(start);
        }

        /// <summary>
        /// Draws a frame and returns the rects of the calls that drew this text or texture.
        /// </summary>
        public List<Rect> Drawn(string what)
        {
            Run("frame");
            return GUI.Calls.Where(call => call.What == what).Select(call => call.Rect).ToList();
        }

        public Vector2 At(string what, int index = 0) => Drawn(what)[index].center;

        public string Click(Vector2 point, int button = 0, string modifier = "") => Run(Invariant($"down {point.x} {point.y} {button} {modifier}"), Invariant($"up {point.x} {point.y} {button}"));

        /// <summary>
        /// A right press held for the seconds given, by default past the 0.25 s that make it a drag,
        /// and moved to the target, not yet released.
        /// </summary>
        public string RightHold(Vector2 from, Vector2 to, float seconds = 0.3f) => Run(Invariant($"down {from.x} {from.y} 1"), Invariant($"wait {seconds}"), Invariant($"drag {to.x} {to.y} 1"));

        public string RightDrag(Vector2 from, Vector2 to, float seconds = 0.3f) => RightHold(from, to, seconds) + Run(Invariant($"up {to.x} {to.y} 1"));
    }
}
