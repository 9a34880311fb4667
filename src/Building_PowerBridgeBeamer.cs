/*
 * Pairs one beamer with one inductor within seven cells on a different power net, and draws a
 * coloured line to it. It also forwards its own power on and off signals to that inductor's
 * output. The pairing is held on both sides, ConnectedInductor here and Beamer on the inductor,
 * and reconnects and resets update both. On a fresh spawn it looks for a partner. On load it drops
 * a saved inductor that already names another beamer.
 */
using System;
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace PowerLogic
{
	[StaticConstructorOnStartup]
	public class Building_PowerBridgeBeamer : Building
	{
		public static readonly Texture2D ReconnectIcon = ContentFinder<Texture2D>.Get("PowerLogic/ReconnectInductor");

		public static readonly Texture2D ColIcon = ContentFinder<Texture2D>.Get("PowerLogic/ColourLine");

		private SimpleColor curCol = SimpleColor.Red;
		public float previousGain;

		public float BeamerGain;
		public Building_PowerBridgeInductor ConnectedInductor;

		private Building_PowerBridgeInductor previousInductor;

		public void changecol()
		{
			var vals = Enum.GetValues(typeof(SimpleColor));
			var max = 0;
			foreach (int val in vals)
			{
				if (val > max)
				{
					max = val;
				}
			}
			// Steps to the next enum value and wraps past the largest one found above: with values
			// 0 to 3, 3 becomes (3 + 1) % 4 = 0. Marking the mesh dirty makes the line redraw in
			// the new colour.
			curCol = (SimpleColor) ((((int) curCol) + 1)%(max + 1));
			Map.mapDrawer.MapMeshDirty(Position, MapMeshFlag.Things);
		}

		public bool HasInductor
		{
			get
			{
				if (ConnectedInductor != null)
				{
					return true;
				}
				return false;
			}
		}

		public override void Draw()
		{
			base.Draw();
			var beamerCenter = Gen.TrueCenter(Position, Rotation, RotatedSize, def.Altitude);
			if (ConnectedInductor != null)
			{
				var inductorCenter = Gen.TrueCenter(ConnectedInductor.Position, ConnectedInductor.Rotation,
					ConnectedInductor.RotatedSize, ConnectedInductor.def.Altitude);
				GenDraw.DrawLineBetween(beamerCenter, inductorCenter, curCol);
			}
		}

		public void ResetInductor()
		{
			// The inductor is told to disconnect only while it still points back at this beamer,
			// so a reset after it has moved to another beamer leaves that new pairing alone.
			if (ConnectedInductor != null && ConnectedInductor.Beamer == this)
			{
				ConnectedInductor.DisconnectBeamer();
			}
			ConnectedInductor = null;
			// A beamer without an inductor outputs nothing, so its trader output is zeroed, but
			// only while the beamer is not destroyed.
			if (!this.DestroyedOrNull())
			{
				GetComp<CompPowerTrader>().PowerOutput = 0;
				Map.mapDrawer.MapMeshDirty(Position, MapMeshFlag.Things);
			}
		}

		public void ReconnectInductor()
		{
			if (ConnectedInductor != null)
			{
				Building_PowerBridgeInductor newInductor = null;
				foreach (
					var building in Map.listerBuildings.AllBuildingsColonistOfClass<Building_PowerBridgeInductor>())
					if (building.Position.InHorDistOf(Position, 7) && building.Beamer == null &&
					    building != previousInductor &&
					    PowerComp.transNet != building.PowerComp.transNet)
					{
						newInductor = building;
						break;
					}
				if (newInductor != null && !newInductor.DestroyedOrNull())
				{
					previousInductor = ConnectedInductor;
					previousInductor.DisconnectBeamer();
					ConnectedInductor = newInductor;
					newInductor.Beamer = this;
					return;
				}
				// With no new candidate, the previous inductor is swapped back in if it still
				// exists and is free, so repeated presses toggle between two inductors.
				if (previousInductor != null && !previousInductor.DestroyedOrNull() && previousInductor.Beamer == null)
				{
					Building_PowerBridgeInductor tempinductor = ConnectedInductor;
					tempinductor.DisconnectBeamer();
					ConnectedInductor = previousInductor;
					previousInductor = tempinductor;
					ConnectedInductor.Beamer = this;
					return;
				}
			}
			else
			{
				foreach (
					var building in Map.listerBuildings.AllBuildingsColonistOfClass<Building_PowerBridgeInductor>())
					if (building.Position.InHorDistOf(Position, 7) && building.Beamer == null &&
					    building.PowerComp.transNet != PowerComp.transNet && !building.DestroyedOrNull())
					{
						ConnectedInductor = building;
						building.Beamer = this;
						Map.mapDrawer.MapMeshDirty(Position, MapMeshFlag.Things);
						break;
					}
			}
		}

		public override IEnumerable<Gizmo> GetGizmos()
		{
			foreach (var gizmo in base.GetGizmos())
			{
				yield return gizmo;
			}
			yield return new Command_Action
			{
				icon = ReconnectIcon,
				defaultLabel = "PowerLogic.BeamerReconnectLabel".Translate(),
				defaultDesc = "PowerLogic.BeamerReconnectDesc".Translate(),
				hotKey = KeyBindingDefOf.Misc1,
				action = delegate { ReconnectInductor(); }
			};

			yield return new Command_Action
			{
				icon = ColIcon,
				defaultIconColor = curCol.ToUnityColor(),
				defaultDesc = "Change Colour of line",
				hotKey = KeyBindingDefOf.Misc2,
				defaultLabel = curCol.ToString(),
				action = delegate { changecol(); }
			};
		}

		public override void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			base.SpawnSetup(map, respawningAfterLoad);
			if (!respawningAfterLoad)
			{
				ReconnectInductor();
			}
		}

		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_References.Look(ref ConnectedInductor, "Inductor");
			Scribe_Values.Look(ref curCol, "BeamColour", SimpleColor.White);
			// After loading, a beamer with no inductor, or whose inductor names a different
			// beamer, keeps zero output, so each inductor is fed by one beamer.
			if (Scribe.mode == LoadSaveMode.PostLoadInit)
			{
				if (ConnectedInductor == null)
				{
					GetComp<CompPowerTrader>().PowerOutput = 0;
				}
				else if (ConnectedInductor.Beamer != null && ConnectedInductor.Beamer != this)
				{
					ConnectedInductor = null;
					GetComp<CompPowerTrader>().PowerOutput = 0;
				}
			}
		}

		protected override void ReceiveCompSignal(string signal)
		{
			base.ReceiveCompSignal(signal);
			if (ConnectedInductor != null)
			{
				if (signal == "PowerTurnedOff")
				{
					ConnectedInductor.PT.PowerOutput = 0;
				}
				else if (signal == "PowerTurnedOn")
				{
					// Turning back on restores the inductor to its allowed draw rather than a
					// fixed value.
					ConnectedInductor.PT.PowerOutput = ConnectedInductor.alloweddraw;
				}
			}
		}

		public void AddInductor(Building_PowerBridgeInductor Inductor)
		{
			// Only the beamer side is set here; the calling inductor assigns its own Beamer field.
			if (Inductor.Position.InHorDistOf(Position, 7))
			{
				ConnectedInductor = Inductor;
				Map.mapDrawer.MapMeshDirty(Position, MapMeshFlag.Things);
			}
		}

		public override void DeSpawn()
		{
			ResetInductor();
			base.DeSpawn();
		}

		public override void TickRare()
		{
			base.TickRare();
		}
	}
}
