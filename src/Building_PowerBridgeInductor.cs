/*
 * Receives power from a paired beamer and puts it onto its own net through a power plant comp,
 * whose output the beamer sets from alloweddraw. It looks for a beamer within seven cells on a
 * different net, with the same search the beamer uses. On each rare tick it creates its
 * InductorNet if missing and asks that net to check this inductor. Disconnecting, flicking off or
 * losing the beamer zeroes both its own output and the beamer's. Draw settings persist across
 * loads, while the shared net list is cleared on load.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RimWorld;
using UnityEngine;
using Verse;

namespace PowerLogic
{
	public class Building_PowerBridgeInductor : Building
	{
		public InductorNet Net;

		public bool positiveonly;

		/// <summary>
		/// drawlimiter is a boolean view of this mode: true means StaticDraw and false means
		/// AdaptiveDraw.
		/// </summary>
		public InductorMode DrawMode = InductorMode.AdaptiveDraw;
		public float drawchangecompensator = 200;

		//Amount of power this building wants.
		public float currentdesireddraw;
		public float drawsync;
		public float overdrawsync;
		public float alloweddraw;
		private float prevdraw;
		public float overdraw;

		public float drawlimitersdraw;
		public bool ForcedOverDraw;

		public Building_PowerBridgeBeamer Beamer;

		private Building_PowerBridgeBeamer PrevBeamer;

		public CompPowerPlant PT;

		public CompFlickable Flicker;

		public bool drawlimiter
		{
			get { return DrawMode == InductorMode.StaticDraw; }

			set
			{
				if (value)
				{
					DrawMode = InductorMode.StaticDraw;
				}
				else
				{
					DrawMode = InductorMode.AdaptiveDraw;
				}
			}
		}

		public override bool TransmitsPowerNow => base.TransmitsPowerNow;

		public override void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			base.SpawnSetup(map, respawningAfterLoad);
			PT = GetComp<CompPowerPlant>();
			Flicker = GetComp<CompFlickable>();
			Net = new InductorNet(this);
			if (!respawningAfterLoad)
			{
				findsource();
			}
		}

		protected override void ReceiveCompSignal(string signal)
		{
			base.ReceiveCompSignal(signal);
			if (signal == "FlickedOff")
			{
				alloweddraw = 0;
				PT.PowerOutput = 0;
				// The beamer's output is cleared as well, so neither side keeps drawing while the
				// inductor is flicked off.
				var beamerpt = Beamer.TryGetComp<CompPowerTrader>();
				if (beamerpt != null)
				{
					beamerpt.PowerOutput = 0;
				}
			}
		}

		public override void DeSpawn()
		{
			if (Beamer != null)
			{
				Beamer.ResetInductor();
				Map.mapDrawer.MapMeshDirty(Position, MapMeshFlag.Things);
			}
			Net.RemoveReciever(this);
			base.DeSpawn();
		}

		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_Values.Look(ref alloweddraw, "AllowedDraw");
			Scribe_Values.Look(ref currentdesireddraw, "CurrentDesiredDraw");
			Scribe_Values.Look(ref prevdraw, "PreviousDraw");
			Scribe_References.Look(ref Beamer, "Beamer");
			Scribe_Values.Look(ref overdraw, "OverDraw");
			Scribe_Values.Look(ref drawlimitersdraw, "DrawLimit");
			Scribe_Values.Look(ref DrawMode, "DrawMode", InductorMode.AdaptiveDraw);
			Scribe_Values.Look(ref drawchangecompensator, "DrawCompensator", 200f);
			Scribe_Values.Look(ref ForcedOverDraw, "ForcedOverDraw");
			Scribe_Values.Look(ref positiveonly, "AllowPositiveOnly");
			// PT and Flicker may still be null here, so they are fetched before the zeroing below
			// uses PT. The static net list is emptied and Net set to null, and TickRare creates a
			// new net for this inductor on its next call.
			if (Scribe.mode == LoadSaveMode.PostLoadInit)
			{
				if (PT == null)
				{
					PT = GetComp<CompPowerPlant>();
				}
				if (Beamer == null)
				{
					currentdesireddraw = 0;
					PT.PowerOutput = 0;
				}
				if (Flicker == null)
				{
					Flicker = GetComp<CompFlickable>();
				}
				if (InductorNet.Nets == null)
				{
					InductorNet.Nets = new List<InductorNet>();
				}
				InductorNet.Nets.Clear();
				Net = null;
			}
		}

		public void DisconnectBeamer()
		{
			currentdesireddraw = 0;
			if (Beamer != null)
			{
				var pt = Beamer.TryGetComp<CompPowerTrader>();
				if (pt != null)
				{
					pt.PowerOutput = 0;
					PT.PowerOutput = 0;
				}
			}

			Beamer = null;
		}

		private void findsource()
		{
			// Takes the first colonist beamer within seven cells that has no inductor and sits on
			// a different net. AddInductor sets the beamer side, and the line below sets this
			// side.
			var newbeamer =
				Map.listerBuildings.AllBuildingsColonistOfClass<Building_PowerBridgeBeamer>().FirstOrDefault(
					x =>
						x.Position.InHorDistOf(Position, 7) && !x.HasInductor &&
						x.PowerComp.transNet != PowerComp.transNet);
			if (newbeamer != null)
			{
				newbeamer.AddInductor(this);
				Beamer = newbeamer;
			}
		}

		public override void TickRare()
		{
			if (Net == null)
				Net = new InductorNet(this);
			Net.CheckInductorNet(this);
			base.TickRare();
		}

		public void ReconnectInductor()
		{
			if (Beamer != null)
			{
				Building_PowerBridgeBeamer newbeamer = null;
				foreach (
					var building in Map.listerBuildings.AllBuildingsColonistOfClass<Building_PowerBridgeBeamer>())
					if (building.Position.InHorDistOf(Position, 7) && building != PrevBeamer &&
					    !building.HasInductor && building != Beamer &&
					    PowerComp.transNet != building.PowerComp.transNet)
					{
						newbeamer = building;
						break;
					}
				if (newbeamer != null)
				{
					SwitchBeamer(newbeamer);
					return;
				}
				else
				{
					if (PrevBeamer != null && !PrevBeamer.DestroyedOrNull() && !PrevBeamer.HasInductor)
					{
						SwitchBeamer(PrevBeamer);
						return;
					}
				}
			}
			else
			{
				findsource();
			}
		}

		private void SwitchBeamer(Building_PowerBridgeBeamer NewBeamer)
		{
			// Order matters: DisconnectBeamer clears Beamer first, so the old beamer's
			// ResetInductor sees this inductor no longer pointing back and does not disconnect it
			// again. It only clears its link and zeroes its own output.
			PrevBeamer = Beamer;
			DisconnectBeamer();
			PrevBeamer.ResetInductor();
			Beamer = NewBeamer;
			NewBeamer.AddInductor(this);
		}

		public override IEnumerable<Gizmo> GetGizmos()
		{
			foreach (var gizmo in base.GetGizmos())
			{
				yield return gizmo;
			}
			yield return new Command_Action
			{
				icon = Building_PowerBridgeBeamer.ReconnectIcon,
				defaultLabel = "PowerLogic.BeamerReconnectLabel".Translate(),
				defaultDesc = "PowerLogic.InductorReconnectDesc".Translate(),
				hotKey = KeyBindingDefOf.Misc1,
				action = delegate { ReconnectInductor(); }
			};
		}

		public override string GetInspectString()
		{
			var sb = new StringBuilder(base.GetInspectString());
			// Desired draw is shown only when it is positive and no solar flare is active.
			if ((currentdesireddraw > 0) && !Map.GameConditionManager.ConditionIsActive(GameConditionDefOf.SolarFlare))
			{
				if (sb.Length != 0)
				{
					sb.AppendLine();
				}

				sb.Append("PowerLogic.InductorDesiredDraw".Translate(currentdesireddraw.ToStringDecimalIfSmall()));
			}
			return sb.ToString();
		}
	}
}
