/*
 * Hooks the grouped mech table into the game with Harmony. The window's requested size is taken
 * from the grouped table height, the control-group gizmo is drawn by
 * MechanitorControlGroupGizmoRenderer, and the Mechs pawn table is drawn by MechTableRenderer.
 */
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;

namespace BetterMechRank
{
    [HarmonyPatch(typeof(MainTabWindow_PawnTable), "get_RequestedTabSize")]
    public static class Patch_MainTabWindow_PawnTable_RequestedTabSize
    {
        private static readonly System.Reflection.FieldInfo TableField = AccessTools.Field(typeof(MainTabWindow_PawnTable), "table");

        /// <summary>
        /// Changes only the height, and only for the Mechs window when its table is handled and has
        /// a positive height; the 53 and 12 offset the margins subtracted in
        /// CalculateTableHeightFromCachedState.
        /// </summary>
        public static void Postfix(MainTabWindow_PawnTable __instance, ref Vector2 __result)
        {
            if (!(__instance is MainTabWindow_Mechs))
            {
                return;
            }

            PawnTable table = TableField.GetValue(__instance) as PawnTable;
            if (table == null || !MechTableRenderer.ShouldHandle(table))
            {
                return;
            }

            float tableHeight = MechTableRenderer.CalculateTableHeight(table);
            if (tableHeight <= 0f)
            {
                return;
            }

            __result.y = tableHeight + 53f + 12f;
        }
    }

    [HarmonyPatch(typeof(MechanitorControlGroupGizmo), "GizmoOnGUI")]
    public static class Patch_MechanitorControlGroupGizmo_GizmoOnGUI
    {
        /// <summary>
        /// Returning false skips the game's gizmo drawing completely; the result comes from the
        /// custom renderer.
        /// </summary>
        public static bool Prefix(MechanitorControlGroupGizmo __instance, Vector2 topLeft, float maxWidth, GizmoRenderParms parms, ref GizmoResult __result)
        {
            __result = MechanitorControlGroupGizmoRenderer.Draw(__instance, topLeft, maxWidth, parms);
            return false;
        }
    }

    [HarmonyPatch(typeof(PawnTable), "PawnTableOnGUI")]
    public static class Patch_PawnTable_PawnTableOnGUI
    {
        /// <summary>
        /// Returning true lets the game draw every table that ShouldHandle rejects.
        /// </summary>
        public static bool Prefix(PawnTable __instance, Vector2 position)
        {
            if (!MechTableRenderer.ShouldHandle(__instance))
            {
                return true;
            }

            MechTableRenderer.Draw(__instance, position);
            return false;
        }
    }
}
