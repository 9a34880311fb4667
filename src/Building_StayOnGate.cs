/*
 * Conducts power once at least two cardinally adjacent transmitting cells sit on nets with a power
 * source or a positive energy gain rate, and stops only when none do. Tick polls every 20 ticks. A
 * flick either way switches it off and suspends polling for 480 ticks. The on state and cooldown
 * are saved, and Graphic picks on or off art from the on state.
 */
using System;
using System.Text;
using Verse;
using RimWorld;
using UnityEngine;

namespace PowerLogic
{
	[StaticConstructorOnStartup]
	public class Building_StayOnGate : Building
	{
		/// <summary>
		/// Cooldown after a flick; while above zero, neighbours are not checked.
		/// </summary>
		private int ticksafterflick;
		public static readonly Graphic GraphicOn = GraphicDatabase.Get<Graphic_Single>("Things/Buildings/PowerLogic/AndGate_On");
		public static readonly Graphic GraphicOff = GraphicDatabase.Get<Graphic_Single>("Things/Buildings/PowerLogic/AndGate_Off");
		private bool switchOn;
		private int powerconnections;
		private int currenttick;

		public override bool TransmitsPowerNow
		{
			get
			{
				return switchOn;
			}
		}

		public override void Tick()
		{
			currenttick++;
			if (ticksafterflick > 0)
			{
				ticksafterflick--;
				// The counter still wraps at 20 during cooldown, so polling resumes on the same
				// 20-tick cadence.
				if (currenttick >= 20)
				{
					currenttick = 0;
				}
			}
			else if (currenttick >= 20)
			{
				currenttick = 0;
				var powercons = 0;
				foreach (var c in GenAdj.CellsAdjacentCardinal(this))
				{
					var transmitter = c.GetTransmitter(Map);
					if (transmitter == null || !transmitter.TransmitsPowerNow || transmitter.PowerComp.transNet == null)
						continue;
					if (transmitter.PowerComp.transNet.hasPowerSource || transmitter.PowerComp.transNet.CurrentEnergyGainRate() > 0)//Theortically that's enough since external wires have none hopefully
					{
						powercons++;
					}
				}
				// Two or more sources turn it on and zero turns it off, so exactly one leaves the
				// current state unchanged.
				if (powercons >= 2)
				{
					if (!switchOn)
					{
						powerconnections = powercons;
						switchOn = true;
						UpdatePowerGrid();
					}
				}
				else if (powercons == 0 && switchOn)
				{
					powerconnections = 0;
					switchOn = false;
					UpdatePowerGrid();
				}
			}
			base.Tick();
		}


		public override Graphic Graphic
		{
			get
			{
				if (switchOn)
				{
					return GraphicOn;
				}
				
				return GraphicOff;
			}
		}

		CompFlickable flickableComp;

		public override void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			base.SpawnSetup(map, respawningAfterLoad);
			flickableComp = GetComp<CompFlickable>();
		}

		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_Values.Look(ref switchOn, "AndSwitchOn", false, false);
			Scribe_Values.Look(ref ticksafterflick, "FlickCooldown", 0, false);
			if (Scribe.mode == LoadSaveMode.PostLoadInit)
			{
				if (flickableComp == null)
					flickableComp = this.GetComp<CompFlickable>();
			}
		}

		protected override void ReceiveCompSignal(string signal)
		{
			// Any other signal is ignored, and the base handler is not called.
			if (!(signal == "FlickedOff" || signal == "FlickedOn")) return;
			ticksafterflick = 480;
			switchOn = false;
			UpdatePowerGrid();
		}

		public override string GetInspectString()
		{
			var stringBuilder = new StringBuilder(base.GetInspectString());
			if (stringBuilder.Length != 0)
				stringBuilder.AppendLine();
			stringBuilder.Append("PowerSwitch_Power".Translate() + ": ");
			stringBuilder.Append(switchOn ? "On".Translate().ToLower() : "Off".Translate().ToLower());

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Makes the power net re-read TransmitsPowerNow after switchOn changes.
		/// </summary>
		private void UpdatePowerGrid()
		{
			Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(PowerComp);
		}
	}
}
