/*
 * Passes power only while flow is wanted and a powered neighbour has been seen, so
 * TransmitsPowerNow depends on two flags. Each tick it checks the four cardinal cells, ignoring
 * any that hold a logic gate or another socket. It counts as powered if an adjacent transmitting
 * net has a power source or an inductor with nonzero output. On a fresh spawn it registers with
 * the first adjacent gate that accepts it, and on despawn it tells every colonist gate to drop it.
 * Subclasses that set skipbase bypass both the scan and the registration.
 */
using RimWorld;
using Verse;

namespace PowerLogic
{
	public class Building_InputSocket : Building
	{
		public bool Powered;
		public bool WantsFlow;

		protected bool justmade;

		public bool hasgate;
		protected bool skipbase;

		public override bool TransmitsPowerNow
		{
			get { return WantsFlow && Powered; }
		}

		public void AllowFlow(bool flow)
		{
			// The power net manager is notified only on a real change, because the transmitting
			// state depends on WantsFlow; repeated calls with the same value do nothing.
			if (flow != WantsFlow)
			{
				WantsFlow = flow;
				Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(PowerComp);
			}
		}

		public override void Tick()
		{
			base.Tick();
			var isPowered = false;
			if (!skipbase)
			{
				foreach (var cell in GenAdj.CellsAdjacentCardinal(this))
				{
					// A cell holding a gate or socket is skipped entirely, so power reaching it
					// through those buildings never counts for this socket.
					var isgate = false;
					foreach (var thing in cell.GetThingList(Map))
					{
						var gate = thing as Building_BaseLogicGate;
						var soc = thing as Building_InputSocket;
						if (gate != null || soc != null)
						{
							isgate = true;
							break;
						}
					}
					if (!isgate)
					{
						var building = cell.GetTransmitter(Map);
						if (building != null && building.TransmitsPowerNow && building.PowerComp.transNet != null)
						{
							if (building.PowerComp.transNet.hasPowerSource)
							{
								isPowered = true;
								break;
							}
							// A net without a power source still counts as powered when any
							// inductor on it is outputting, positive or negative.
							for (var i = 0; i < building.PowerComp.transNet.transmitters.Count; i++)
							{
								var inductor = building.PowerComp.transNet.transmitters[i].parent as Building_PowerBridgeInductor;
								if (inductor != null && inductor.PT.PowerOutput != 0)
								{
									isPowered = true;
									break;
								}
							}
							if (isPowered)
								break;
						}
					}
				}
				// Skipped entirely when skipbase is set, so subclasses keep their own Powered
				// value. While flow is allowed this changes TransmitsPowerNow, so the power net
				// manager is told as AllowFlow does.
				var changed = WantsFlow && Powered != isPowered;
				Powered = isPowered;
				if (changed)
					Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(PowerComp);
			}
		}

		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_Values.Look(ref Powered, "IsPowered", false);
			Scribe_Values.Look(ref WantsFlow, "WantsFlow", false);
			Scribe_Values.Look(ref hasgate, "HasGate", false);
		}

		public override void PostMake()
		{
			base.PostMake();
			justmade = true;
		}

		public override void DeSpawn()
		{
			if (hasgate)
			{
				foreach (var building in Map.listerBuildings.allBuildingsColonist)
				{
					var gate = building as Building_BaseLogicGate;
					//Only Gates contain this method, so checking if building is the correct class is irrelevant.
					gate?.CheckInputsDespawn(this);
				}
			}
			base.DeSpawn();
		}

		public override void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			base.SpawnSetup(map, respawningAfterLoad);
			if (!respawningAfterLoad)
			{
				if (!skipbase)
				{
					foreach (var cell in GenAdj.CellsAdjacentCardinal(this))
					{
						// Checked before each cell so the socket joins at most one gate, even when
						// several surround it.
						if (hasgate)
							break;
						foreach (var thing in cell.GetThingList(Map))
						{
							var gate = thing as IBaseGate;
							if (gate != null && gate.AddInput(this))
							{
								hasgate = true;
								break;
							}
						}
					}
				}
			}
		}
		public override string GetInspectString()
		{
			var sb = new System.Text.StringBuilder(base.GetInspectString());
			if (sb.Length != 0)
				sb.AppendLine();
			if (hasgate)
				sb.Append("Connected To Gate");
			else
				sb.Append("Unconnected");
			return sb.ToString();
		}
	}
}
