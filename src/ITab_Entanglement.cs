/*
 * Lets the player choose a power building to pair with the selected Building_EntangledSwitch.
 * FillTab lists candidate buildings and previews the hovered one on the map through the switch's
 * previewTarget and trydraw fields. Clicking a row opens a confirmation dialog, and confirming
 * sets Entanglement. Once a pairing is set, the tab only shows it. CloseTab clears the preview.
 */
using System;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace PowerLogic
{

    public class ITab_Entanglement : ITab
	{
        static readonly Vector2 WinSize = new Vector2(400f, 500f);
        private Vector2 scrollpos = Vector2.zero;

		public ITab_Entanglement()
		{
            size = ITab_Entanglement.WinSize;
			labelKey = "PowerLogic.Entanglement";       
		}
		protected override void FillTab()
		{
			Text.Font = GameFont.Small;
			GUI.color = Color.white;
			Rect rect = new Rect(0f, 20f, this.size.x, this.size.y - 20f);

            // Candidates are the map's colonist buildings, nearest first, other than the switch
            // itself. Each must transmit power and have a CompPowerTransmitter as its power comp.
            // Plain conduits and anything whose comp is a battery or power plant are excluded.
            var list = from el in this.SelThing.Map.listerBuildings.allBuildingsColonist orderby el.Position.DistanceTo(this.SelThing.Position)
                       where el != this.SelThing && el.PowerComp != null && el.def.EverTransmitsPower && el.def != ThingDefOf.PowerConduit && 
                              !(el.PowerComp is CompPowerBattery ||   el.PowerComp is CompPowerPlant) && el.PowerComp is CompPowerTransmitter
                       select el;
            var candidates = list.ToList();

            // Each candidate row is 30 pixels high.
            Rect viewRect = new Rect(0f, 0f, rect.width - 10f, 30f * candidates.Count());
            Widgets.BeginScrollView(rect, ref scrollpos, viewRect, true);
            
            Building_EntangledSwitch entswitch = this.SelThing as Building_EntangledSwitch;

            if (entswitch.Entanglement == null)
            {
                bool hover = false;
                for (int index = 0; index < candidates.Count; index++)
                {
                    Rect area = new Rect(5f, index * 30, viewRect.width - 10f, 30f);
                    Widgets.Label(area, candidates[index].LabelCap + " " + candidates[index].Position.DistanceTo(this.SelThing.Position).ToString());
                    Widgets.DrawHighlightIfMouseover(area);

                    if (entswitch != null && entswitch.Entanglement != null && entswitch.Entanglement == candidates[index])
                    {
                        Widgets.DrawHighlightSelected(area);
                    }

                    // Hovering a row points the preview at that building and marks the switch's
                    // map mesh dirty, so the preview is redrawn.
                    if (Mouse.IsOver(area))
                    {
                        hover = true;
                        entswitch.previewTarget = candidates[index];
                        entswitch.trydraw = true;
                        entswitch.Map.mapDrawer.MapMeshDirty(entswitch.Position, MapMeshFlag.Things, true, false);
                    }
                    if (Widgets.ButtonInvisible(area, false) && entswitch != null)
                    {
                        // The building is copied into a local before the closure because all
                        // iterations share the single loop variable index. By the time the dialog
                        // is confirmed, index would no longer point at this row.
                        var building = candidates[index];
                        Action action = delegate
                        {
                            entswitch.Entanglement = building;
                        };
                        Find.WindowStack.Add(Dialog_MessageBox.CreateConfirmation("PowerLogic.EntangleConfirm".Translate(candidates[index].LabelCap), action, false));
                    }
                }
                // With no row hovered, the preview is reset to the switch itself and redrawn, so
                // it disappears once the mouse leaves the list.
                if (!hover)
                {
                    entswitch.trydraw = false;
                    entswitch.previewTarget = entswitch;
                    this.SelThing.Map.mapDrawer.MapMeshDirty(entswitch.Position, MapMeshFlag.Things, true, false);
                }
            }
            else
            {
                Widgets.Label(new Rect(5f, 0f, viewRect.width - 10f, 60f), "PowerLogic.EntanglementState".Translate(entswitch.Entanglement.LabelCap));
            }
            Widgets.EndScrollView();
            
		}
        /// <summary>
        /// Closing resets the same preview state, so no preview stays drawn after the tab is gone.
        /// </summary>
        protected override void CloseTab()
        {
            var entswitch = this.SelThing as Building_EntangledSwitch;
            if (entswitch != null)
            {
                entswitch.trydraw = false;
                entswitch.previewTarget = entswitch;
                this.SelThing.Map.mapDrawer.MapMeshDirty(entswitch.Position, MapMeshFlag.Things, true, false);
            }
            base.CloseTab();
        }
    }
}
