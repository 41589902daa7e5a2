/*
 * Applies every Harmony patch in this assembly once, as the game starts up.
 */
using HarmonyLib;
using Verse;

namespace BetterMechRank
{
	[StaticConstructorOnStartup]
	public static class BetterMechRankMod
	{
		static BetterMechRankMod()
		{
			var harmony = new Harmony("ZalbeZa.BetterMechRank");
			harmony.PatchAll();
		}
	}
}
