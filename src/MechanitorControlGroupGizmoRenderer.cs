/*
 * Draws a mechanitor control group gizmo: a group label, recharge and work-mode icon buttons, and
 * a centered grid of mech portraits. Draw reads the gizmo's non-public group fields by reflection
 * and lays out portrait hitboxes once. Those same hitboxes then drive drawing, clicks, the drop
 * preview and drop targeting. A right press on a portrait stores a static drag state that every
 * gizmo drawn here shares. A right release inside any gizmo's rect then reorders the mech within
 * its group, or assigns it to that gizmo's group at the chosen spot. Left clicks on a portrait
 * select mechs, and a click on the label selects the whole group.
 */
using HarmonyLib;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace BetterMechRank
{
	[StaticConstructorOnStartup]
	public static class MechanitorControlGroupGizmoRenderer
	{
		/// <summary>
		/// Reflection handles for the stock gizmo's non-public control group and its list of merged
		/// groups.
		/// </summary>
		private static readonly FieldInfo ControlGroupField = AccessTools.Field(typeof(MechanitorControlGroupGizmo), "controlGroup");
		private static readonly FieldInfo MergedControlGroupsField = AccessTools.Field(typeof(MechanitorControlGroupGizmo), "mergedControlGroups");
		private static readonly Texture2D PowerIcon = ContentFinder<Texture2D>.Get("UI/Icons/MechRechargeSettings");
		/// <summary>
		/// Translucent red, drawn behind the portraits of mechs that the tracker does not currently
		/// control.
		/// </summary>
		private static readonly Color UncontrolledMechBackgroundColor = new Color32(255, 25, 25, 55);
		private static readonly Color DropLineColor = new Color(0.95f, 0.82f, 0.35f);
		private const int InRectPadding = 6;
		private const float Width = 130f;
		private const int IconButtonSize = 26;
		private const float RightDragHoldSeconds = 0.25f;
		/// <summary>
		/// The single pending right-drag, shared by all gizmos drawn through this class. A right
		/// press on a portrait sets it, and a right release clears it: inside a gizmo's rect at
		/// once, elsewhere at the next event.
		/// </summary>
		private static ControlGroupDragState dragState;

		/// <summary>
		/// Returns Mouseover or Clear for the gizmo's area. It returns OpenedFloatMenu with the
		/// event when the mouse goes down over the enabled work-mode button.
		/// </summary>
		public static GizmoResult Draw(MechanitorControlGroupGizmo gizmo, Vector2 topLeft, float maxWidth, GizmoRenderParms parms)
		{
			if (!ModLister.CheckBiotech("Mechanitor control group gizmo"))
			{
				return new GizmoResult(GizmoState.Clear);
			}
			MechanitorControlGroup controlGroup = ControlGroupField.GetValue(gizmo) as MechanitorControlGroup;
			if (controlGroup == null)
			{
				return new GizmoResult(GizmoState.Clear);
			}
			AcceptanceReport canControlMechs = controlGroup.Tracker.CanControlMechs;
			// The disabled state and its reason are refreshed every frame. They gray the gizmo and
			// block both icon buttons, but not portrait clicks, label selection or drags.
			gizmo.Disabled = !canControlMechs;
			gizmo.disabledReason = canControlMechs.Reason;
			// The height is fixed at 75 px, and the width is 130 px unless the caller allows less.
			// Contracting by 6 px on each side gives a 118×63 inner rect at full width.
			Rect rect = new Rect(topLeft.x, topLeft.y, Mathf.Min(Width, maxWidth), 75f);
			Rect innerRect = rect.ContractedBy(InRectPadding);
			bool mouseOverControlGroup = Mouse.IsOver(innerRect);
			List<Pawn> mechs = controlGroup.MechsForReading;
			// Grayscale when the gizmo is disabled, in low light or empty. A null material draws
			// normally.
			Material material = (gizmo.Disabled || parms.lowLight || mechs.Count <= 0) ? TexUI.GrayscaleGUI : null;
			GUI.color = parms.lowLight ? Command.LowLightBgColor : Color.white;
			GenUI.DrawTextureWithMaterial(rect, parms.shrunk ? Command.BGTexShrunk : Command.BGTex, material);
			GUI.color = Color.white;
			Text.Font = GameFont.Small;
			Text.Anchor = TextAnchor.UpperLeft;
			Rect labelRect = DrawGroupLabel(gizmo, controlGroup, innerRect, mechs);
			// A right release that no gizmo took, for example over the map, ends the drag at the
			// next event, before either drop handler sees it.
			if (dragState != null && dragState.Released && Event.current.type != EventType.MouseUp)
			{
				dragState = null;
			}
			// An empty group draws only its placeholder. It can still take a drop, which places
			// the dragged mech at the end of the group.
			if (mechs.Count <= 0)
			{
				DrawEmptyGroup(controlGroup, rect, innerRect);
				HandleEmptyGroupDrop(gizmo, controlGroup, rect);
				return new GizmoResult(Mouse.IsOver(rect) ? GizmoState.Mouseover : GizmoState.Clear);
			}
			// A label click selects every mech in the group and skips the buttons and portraits
			// for this event.
			if (HandleGroupLabelSelection(labelRect, mechs))
			{
				return new GizmoResult(GizmoState.Clear);
			}
			bool mouseOverPowerButton = DrawRechargeButton(gizmo, controlGroup, rect);
			bool interactWithWorkButton = DrawWorkModeButton(gizmo, controlGroup, rect);
			// Portraits sit below the 26 px button row plus a 4 px gap, which leaves 118×33 at
			// full size.
			Rect portraitArea = new Rect(innerRect.x, innerRect.y + IconButtonSize + 4f, innerRect.width, innerRect.height - IconButtonSize - 4f);
			List<PortraitHitbox> hitboxes = CalculatePortraitHitboxes(controlGroup, portraitArea);
			DrawPortraits(controlGroup, hitboxes);
			HandlePortraitDrag(gizmo, controlGroup, rect, hitboxes);
			DrawTooltip(gizmo, controlGroup, rect, mouseOverPowerButton);
			if (interactWithWorkButton && Event.current.type == EventType.MouseDown)
			{
				return new GizmoResult(GizmoState.OpenedFloatMenu, Event.current);
			}
			return new GizmoResult(mouseOverControlGroup ? GizmoState.Mouseover : GizmoState.Clear);
		}

		private static Rect DrawGroupLabel(MechanitorControlGroupGizmo gizmo, MechanitorControlGroup controlGroup, Rect innerRect, List<Pawn> mechs)
		{
			Rect labelRect = innerRect;
			// The plural label is used when merged groups exist. This group's index comes first,
			// then each merged index in ascending order, for example "Groups 1, 3, 4". SortBy
			// reorders the gizmo's own merged list in place.
			TaggedString label = (!MergedControlGroups(gizmo).NullOrEmpty() ? "Groups".Translate() : "Group".Translate()) + " " + controlGroup.Index.ToString();
			List<MechanitorControlGroup> mergedGroups = MergedControlGroups(gizmo);
			if (!mergedGroups.NullOrEmpty())
			{
				mergedGroups.SortBy((MechanitorControlGroup group) => group.Index);
				for (int i = 0; i < mergedGroups.Count; i++)
				{
					label += ", " + mergedGroups[i].Index;
				}
			}
			// The returned rect shrinks to the truncated text's size, so only the text itself
			// highlights and takes clicks.
			label = label.Truncate(innerRect.width);
			Vector2 labelSize = Text.CalcSize(label);
			labelRect.width = labelSize.x;
			labelRect.height = labelSize.y;
			Widgets.Label(labelRect, label);
			return labelRect;
		}

		private static List<MechanitorControlGroup> MergedControlGroups(MechanitorControlGroupGizmo gizmo)
		{
			return MergedControlGroupsField.GetValue(gizmo) as List<MechanitorControlGroup>;
		}

		private static void DrawEmptyGroup(MechanitorControlGroup controlGroup, Rect rect, Rect innerRect)
		{
			GUI.color = ColoredText.SubtleGrayColor;
			Text.Anchor = TextAnchor.MiddleCenter;
			Widgets.Label(innerRect, "(" + "NoMechs".Translate() + ")");
			Text.Anchor = TextAnchor.UpperLeft;
			GUI.color = Color.white;
		}

		private static bool HandleGroupLabelSelection(Rect labelRect, List<Pawn> mechs)
		{
			if (!Mouse.IsOver(labelRect))
			{
				return false;
			}
			Widgets.DrawHighlight(labelRect);
			if (!Widgets.ButtonInvisible(labelRect))
			{
				return false;
			}
			Find.Selector.ClearSelection();
			for (int i = 0; i < mechs.Count; i++)
			{
				Find.Selector.Select(mechs[i]);
			}
			return true;
		}

		private static bool DrawRechargeButton(MechanitorControlGroupGizmo gizmo, MechanitorControlGroup controlGroup, Rect rect)
		{
			// A 26 px square at the top-right, inset 6 px from the gizmo's edges.
			Rect buttonRect = new Rect(rect.x + rect.width - IconButtonSize - InRectPadding, rect.y + InRectPadding, IconButtonSize, IconButtonSize);
			Widgets.DrawTextureFitted(buttonRect, PowerIcon, 1f);
			if (gizmo.Disabled || !Mouse.IsOver(buttonRect))
			{
				return false;
			}
			Widgets.DrawHighlight(buttonRect);
			// Returns true whenever the button is hovered and enabled, clicked or not, so
			// DrawTooltip hides the group tooltip over it.
			if (Widgets.ButtonInvisible(buttonRect))
			{
				Find.WindowStack.Add(new Dialog_RechargeSettings(controlGroup));
			}
			return true;
		}

		private static bool DrawWorkModeButton(MechanitorControlGroupGizmo gizmo, MechanitorControlGroup controlGroup, Rect rect)
		{
			// Sits directly left of the recharge button. It only draws and reports hover; Draw
			// turns a mouse-down here into OpenedFloatMenu.
			Rect buttonRect = new Rect(rect.x + rect.width - 52f - InRectPadding, rect.y + InRectPadding, IconButtonSize, IconButtonSize);
			Widgets.DrawTextureFitted(buttonRect, controlGroup.WorkMode.uiIcon, 1f);
			if (gizmo.Disabled || !Mouse.IsOver(buttonRect))
			{
				return false;
			}
			Widgets.DrawHighlight(buttonRect);
			return true;
		}

		/// <summary>
		/// Tries square sizes from the area height downward in 1 px steps. It keeps the first size
		/// whose columns × rows can hold every mech, then centers that grid. Example: a 118×33 area
		/// with 5 mechs. Size 33 fits 3×1 and size 29 fits 4×1, both too few, but size 23 fits 5×1.
		/// The offsets are then (118−115)/2 = 1.5 across and (33−23)/2 = 5 down.
		/// </summary>
		private static List<PortraitHitbox> CalculatePortraitHitboxes(MechanitorControlGroup controlGroup, Rect portraitArea)
		{
			List<Pawn> mechs = controlGroup.MechsForReading;
			List<PortraitHitbox> hitboxes = new List<PortraitHitbox>();
			if (mechs.Count <= 0)
			{
				return hitboxes;
			}
			float size = portraitArea.height;
			int columns = 1;
			int rows = 1;
			for (float candidateSize = portraitArea.height; candidateSize >= 1f; candidateSize -= 1f)
			{
				columns = Mathf.Max(1, Mathf.FloorToInt(portraitArea.width / candidateSize));
				rows = Mathf.Max(1, Mathf.FloorToInt(portraitArea.height / candidateSize));
				if (columns * rows >= mechs.Count)
				{
					size = candidateSize;
					break;
				}
			}
			float offsetX = (portraitArea.width - columns * size) / 2f;
			float offsetY = (portraitArea.height - rows * size) / 2f;
			for (int i = 0; i < mechs.Count; i++)
			{
				// Filled row by row: mech i goes to row i / columns and column i % columns.
				int row = i / columns;
				int column = i % columns;
				Rect rect = new Rect(portraitArea.x + column * size + offsetX, portraitArea.y + row * size + offsetY, size, size);
				hitboxes.Add(new PortraitHitbox(controlGroup, mechs[i], rect, i));
			}
			return hitboxes;
		}

		private static void DrawPortraits(MechanitorControlGroup controlGroup, List<PortraitHitbox> hitboxes)
		{
			for (int i = 0; i < hitboxes.Count; i++)
			{
				PortraitHitbox portraitHitbox = hitboxes[i];
				Pawn pawn = portraitHitbox.Pawn;
				Vector2 size = portraitHitbox.Rect.size;
				float zoom = pawn.kindDef.controlGroupPortraitZoom;
				// Renders the mech facing east at the hitbox size, zoomed by its kind's
				// control-group portrait zoom.
				RenderTexture image = PortraitsCache.Get(pawn, size, Rot4.East, default(Vector3), zoom);
				if (!controlGroup.Tracker.ControlledPawns.Contains(pawn))
				{
					Widgets.DrawRectFast(portraitHitbox.Rect, UncontrolledMechBackgroundColor);
				}
				GUI.DrawTexture(portraitHitbox.Rect, image);
				if (Mouse.IsOver(portraitHitbox.Rect))
				{
					Widgets.DrawHighlight(portraitHitbox.Rect);
					MouseoverSounds.DoRegion(portraitHitbox.Rect, SoundDefOf.Mouseover_Command);
					// Click handling runs only for the hovered portrait, and only while it is
					// being drawn.
					HandlePortraitClickOrDrag(portraitHitbox);
					TargetHighlighter.Highlight(pawn);
				}
				if (Find.Selector.IsSelected(pawn))
				{
					SelectionDrawerUtility.DrawSelectionOverlayOnGUI(pawn, portraitHitbox.Rect, 0.8f / Mathf.Max(1f, hitboxes.Count), 20f);
				}
			}
			// Drawn after every portrait, so the insertion line sits on top of them.
			DrawDropPreview(hitboxes);
		}

		/// <summary>
		/// A right press records a drag candidate and consumes the event; the drag only takes
		/// effect after later drag events. A shift-left press adds the mech to the selection. A
		/// plain left press jumps the camera to the mech and selects it. Other buttons are ignored.
		/// </summary>
		private static void HandlePortraitClickOrDrag(PortraitHitbox hitbox)
		{
			Event current = Event.current;
			if (current.type != EventType.MouseDown)
			{
				return;
			}
			if (current.button == 1)
			{
				dragState = new ControlGroupDragState(hitbox.Group, hitbox.Pawn, current.mousePosition);
				current.Use();
				return;
			}
			if (current.button != 0)
			{
				return;
			}
			if (current.shift)
			{
				Find.Selector.Select(hitbox.Pawn);
			}
			else
			{
				CameraJumper.TryJumpAndSelect(hitbox.Pawn);
			}
		}

		/// <summary>
		/// The gizmo that receives the right release becomes the drop target, since every gizmo
		/// sees the shared state. A drag event activates the drag once 0.25 s of real time has
		/// passed since the press, and drag events are consumed only after that. A release outside
		/// this rect is left for other gizmos, and marks the drag released. Inside the rect, an
		/// active drag moves the mech, and the state is cleared either way. So a quick right click
		/// never moves anything.
		/// </summary>
		private static void HandlePortraitDrag(MechanitorControlGroupGizmo gizmo, MechanitorControlGroup controlGroup, Rect gizmoRect, List<PortraitHitbox> hitboxes)
		{
			Event current = Event.current;
			if (dragState == null)
			{
				return;
			}
			if (current.type == EventType.MouseDrag && current.button == 1)
			{
				if (!dragState.Active && Time.realtimeSinceStartup - dragState.StartTime >= RightDragHoldSeconds)
				{
					dragState.Active = true;
				}
				if (dragState.Active)
				{
					current.Use();
				}
				return;
			}
			if (current.type != EventType.MouseUp || current.button != 1)
			{
				return;
			}
			if (!gizmoRect.Contains(current.mousePosition))
			{
				dragState.Released = true;
				return;
			}
			if (dragState.Active)
			{
				// A release in a gap between portraits finds no hitbox. The mech is then placed at
				// the end of the group.
				PortraitHitbox targetHitbox = HitboxAt(hitboxes, current.mousePosition);
				MoveDraggedPawn(controlGroup, targetHitbox, current.mousePosition);
				current.Use();
			}
			dragState = null;
		}

		/// <summary>
		/// The same press, hold and release rules as HandlePortraitDrag, for a group with no
		/// portraits. A drop here has no target mech, so the mech lands at the end.
		/// </summary>
		private static void HandleEmptyGroupDrop(MechanitorControlGroupGizmo gizmo, MechanitorControlGroup controlGroup, Rect gizmoRect)
		{
			Event current = Event.current;
			if (dragState == null)
			{
				return;
			}
			if (current.type == EventType.MouseDrag && current.button == 1)
			{
				if (!dragState.Active && Time.realtimeSinceStartup - dragState.StartTime >= RightDragHoldSeconds)
				{
					dragState.Active = true;
				}
				if (dragState.Active)
				{
					current.Use();
				}
				return;
			}
			if (current.type == EventType.MouseUp && current.button == 1)
			{
				if (!gizmoRect.Contains(current.mousePosition))
				{
					dragState.Released = true;
					return;
				}
				if (dragState.Active)
				{
					MoveDraggedPawn(controlGroup, null, current.mousePosition);
					current.Use();
				}
				dragState = null;
			}
		}

		private static PortraitHitbox HitboxAt(List<PortraitHitbox> hitboxes, Vector2 mousePosition)
		{
			for (int i = 0; i < hitboxes.Count; i++)
			{
				if (hitboxes[i].Rect.Contains(mousePosition))
				{
					return hitboxes[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Dropping a mech on its own portrait in its own group does nothing. Otherwise, comparing
		/// the target with the group recorded at press time chooses between reordering and
		/// reassignment.
		/// </summary>
		private static void MoveDraggedPawn(MechanitorControlGroup targetGroup, PortraitHitbox targetHitbox, Vector2 mousePosition)
		{
			if (dragState == null || dragState.Pawn == null || targetGroup == null)
			{
				return;
			}
			Pawn pawn = dragState.Pawn;
			MechanitorControlGroup sourceGroup = dragState.SourceGroup;
			if (targetHitbox != null && targetHitbox.Pawn == pawn && targetGroup == sourceGroup)
			{
				return;
			}
			bool insertAfter = targetHitbox != null && ShouldInsertAfter(targetHitbox.Rect, mousePosition);
			if (targetGroup == sourceGroup)
			{
				MoveWithinGroup(targetGroup, pawn, targetHitbox?.Pawn, insertAfter);
			}
			else
			{
				MoveAcrossGroups(targetGroup, pawn, targetHitbox?.Pawn, insertAfter);
			}
		}

		/// <summary>
		/// Maps the cursor to 0–1 across and down the target square. Past the midpoint on either
		/// axis counts as after, so only the top-left quarter inserts before. For example, a cursor
		/// 30% across and 70% down inserts after.
		/// </summary>
		private static bool ShouldInsertAfter(Rect targetRect, Vector2 mousePosition)
		{
			float across = Mathf.InverseLerp(targetRect.xMin, targetRect.xMax, mousePosition.x);
			float down = Mathf.InverseLerp(targetRect.yMin, targetRect.yMax, mousePosition.y);
			return down > 0.5f || across > 0.5f;
		}

		/// <summary>
		/// The dragged entry is removed first, so the target index is found in the shortened list.
		/// Example: in [A,B,C,D], A is dropped after C. The list becomes [B,C,D], C is at index 1,
		/// and A goes in at index 2, giving [B,C,A,D]. With no target, or a target that is not
		/// found, the index stays at Count, which appends.
		/// </summary>
		private static void MoveWithinGroup(MechanitorControlGroup group, Pawn draggedPawn, Pawn targetPawn, bool insertAfter)
		{
			List<AssignedMech> assignedMechs = group.AssignedMechs;
			AssignedMech assignedMech = assignedMechs.FirstOrDefault((AssignedMech mech) => mech.pawn == draggedPawn);
			if (assignedMech == null)
			{
				return;
			}
			assignedMechs.Remove(assignedMech);
			int insertIndex = assignedMechs.Count;
			if (targetPawn != null)
			{
				int targetIndex = assignedMechs.FindIndex((AssignedMech mech) => mech.pawn == targetPawn);
				if (targetIndex >= 0)
				{
					insertIndex = targetIndex + (insertAfter ? 1 : 0);
				}
			}
			assignedMechs.Insert(Mathf.Clamp(insertIndex, 0, assignedMechs.Count), assignedMech);
		}

		private static void MoveAcrossGroups(MechanitorControlGroup targetGroup, Pawn draggedPawn, Pawn targetPawn, bool insertAfter)
		{
			// After Assign, the dragged mech's last matching entry is taken out and reinserted
			// relative to the target, the same way as within a group. If no entry is found, the
			// mech stays wherever Assign left it.
			targetGroup.Assign(draggedPawn);
			List<AssignedMech> assignedMechs = targetGroup.AssignedMechs;
			AssignedMech assignedMech = assignedMechs.LastOrDefault((AssignedMech mech) => mech.pawn == draggedPawn);
			if (assignedMech == null)
			{
				return;
			}
			assignedMechs.Remove(assignedMech);
			int insertIndex = assignedMechs.Count;
			if (targetPawn != null)
			{
				int targetIndex = assignedMechs.FindIndex((AssignedMech mech) => mech.pawn == targetPawn);
				if (targetIndex >= 0)
				{
					insertIndex = targetIndex + (insertAfter ? 1 : 0);
				}
			}
			assignedMechs.Insert(Mathf.Clamp(insertIndex, 0, assignedMechs.Count), assignedMech);
		}

		/// <summary>
		/// Draws only on Repaint while a drag is active, and nothing over the dragged mech's own
		/// portrait. The 2 px line uses the same rule as ShouldInsertAfter: it goes on the right
		/// edge for after and the left edge for before. So a cursor in the bottom-left quarter
		/// shows a right-edge line.
		/// </summary>
		private static void DrawDropPreview(List<PortraitHitbox> hitboxes)
		{
			if (dragState == null || !dragState.Active || Event.current.type != EventType.Repaint)
			{
				return;
			}
			PortraitHitbox portraitHitbox = HitboxAt(hitboxes, Event.current.mousePosition);
			if (portraitHitbox == null || portraitHitbox.Pawn == dragState.Pawn)
			{
				return;
			}
			bool insertAfter = ShouldInsertAfter(portraitHitbox.Rect, Event.current.mousePosition);
			Rect lineRect = insertAfter ? new Rect(portraitHitbox.Rect.xMax - 1f, portraitHitbox.Rect.y, 2f, portraitHitbox.Rect.height) : new Rect(portraitHitbox.Rect.x, portraitHitbox.Rect.y, 2f, portraitHitbox.Rect.height);
			Widgets.DrawBoxSolid(lineRect, DropLineColor);
		}

		private static void DrawTooltip(MechanitorControlGroupGizmo gizmo, MechanitorControlGroup controlGroup, Rect rect, bool overRecharge)
		{
			// The group tooltip is skipped while any float menu is open, and while the recharge
			// button is hovered.
			if (Find.WindowStack.FloatMenu == null && !overRecharge)
			{
				// The text is built only when the tip is shown. Mechs without an energy need are
				// left out of the list, and the fixed number serves as the tooltip's id.
				TooltipHandler.TipRegion(rect, delegate
				{
					string text = ColoredText.Colorize("ControlGroup".Translate() + " #" + controlGroup.Index.ToString(), ColoredText.TipSectionTitleColor) + "\n\n";
					text = text + ColoredText.Colorize("CurrentMechWorkMode".Translate() + ": " + controlGroup.WorkMode.LabelCap, ColoredText.TipSectionTitleColor) + "\n" + controlGroup.WorkMode.description + "\n\n";
					IEnumerable<string> mechLines = from mech in controlGroup.MechsForReading
						where mech.needs?.energy != null
						select (mech.LabelCap + " (" + mech.needs.energy.CurLevelPercentage.ToStringPercent() + " " + "EnergyLower".Translate() + ")").Resolve();
					text = text + ColoredText.Colorize("AssignedMechs".Translate(), ColoredText.TipSectionTitleColor) + "\n" + mechLines.ToLineList(" - ");
					if (gizmo.Disabled && !gizmo.disabledReason.NullOrEmpty())
					{
						text += ColoredText.Colorize("\n\n" + "DisabledCommand".Translate() + ": " + gizmo.disabledReason, ColorLibrary.RedReadable);
					}
					return text;
				}, 2545872);
			}
		}

		/// <summary>
		/// One portrait's square on screen, with its group and mech, recomputed on every Draw call.
		/// </summary>
		private class PortraitHitbox
		{
			public readonly MechanitorControlGroup Group;
			public readonly Pawn Pawn;
			public readonly Rect Rect;
			public readonly int Index;
			public PortraitHitbox(MechanitorControlGroup group, Pawn pawn, Rect rect, int index)
			{
				Group = group;
				Pawn = pawn;
				Rect = rect;
				Index = index;
			}
		}

		/// <summary>
		/// Records a right press on a portrait: the group and mech the drag started from, and the
		/// real time used for the 0.25 s hold. Active turns true at most once, on the first drag
		/// event after the hold. Released turns true when the right release lands outside a gizmo.
		/// </summary>
		private class ControlGroupDragState
		{
			public readonly MechanitorControlGroup SourceGroup;
			public readonly Pawn Pawn;
			public readonly Vector2 StartMousePosition;
			public readonly float StartTime;
			public bool Active;
			public bool Released;
			public ControlGroupDragState(MechanitorControlGroup sourceGroup, Pawn pawn, Vector2 startMousePosition)
			{
				SourceGroup = sourceGroup;
				Pawn = pawn;
				StartMousePosition = startMousePosition;
				StartTime = Time.realtimeSinceStartup;
			}
		}
	}
}
