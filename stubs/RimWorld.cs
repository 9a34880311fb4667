// A stand-in for the game's RimWorld namespace as the mod calls it: power comps and nets, flick and
// forbid switches, doors, factions, work givers and the DefOf holders. Not the game's code.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
	public class CompProperties_Power : CompProperties
	{
		public bool transmitsPower;
		/// <summary>Negative for a producer: a trader's output starts at minus this.</summary>
		public float basePowerConsumption;
	}

	public class CompProperties_Battery : CompProperties_Power
	{
		public float storedEnergyMax;
		public float efficiency;
	}

	public class CompPower : ThingComp
	{
		public PowerNet transNet;

		public CompProperties_Power Props => (CompProperties_Power)props;
	}

	public class CompPowerTransmitter : CompPower
	{
	}

	public class CompPowerTrader : CompPower
	{
		private bool powerOnInt;

		public float PowerOutput { get; set; }

		/// <summary>A change broadcasts PowerTurnedOn or PowerTurnedOff.</summary>
		public bool PowerOn
		{
			get { return powerOnInt; }
			set
			{
				if (powerOnInt == value)
					return;
				powerOnInt = value;
				parent.BroadcastCompSignal(value ? "PowerTurnedOn" : "PowerTurnedOff");
			}
		}

		public override void Initialize(CompProperties props)
		{
			base.Initialize(props);
			PowerOutput = -Props.basePowerConsumption;
		}

		public override void PostExposeData()
		{
			base.PostExposeData();
			Scribe_Values.Look(ref powerOnInt, "powerOn");
			var output = PowerOutput;
			Scribe_Values.Look(ref output, "powerOutput", -Props.basePowerConsumption);
			PowerOutput = output;
		}
	}

	public class CompPowerPlant : CompPowerTrader
	{
	}

	/// <summary>Keeps whatever energy the host sets; the stand-in neither charges nor drains it.</summary>
	public class CompPowerBattery : CompPower
	{
		private float storedEnergy;

		public new CompProperties_Battery Props => (CompProperties_Battery)props;

		public float StoredEnergy
		{
			get { return storedEnergy; }
			set { storedEnergy = value; }
		}

		public override void PostExposeData()
		{
			base.PostExposeData();
			Scribe_Values.Look(ref storedEnergy, "storedPower");
		}
	}

	public class PowerNet
	{
		public readonly List<CompPower> transmitters = new List<CompPower>();
		public readonly List<CompPowerTrader> powerComps = new List<CompPowerTrader>();
		public readonly List<CompPowerBattery> batteryComps = new List<CompPowerBattery>();

		public bool hasPowerSource => powerComps.Any(c => c is CompPowerPlant) || batteryComps.Count != 0;

		public float CurrentStoredEnergy() => batteryComps.Sum(b => b.StoredEnergy);

		public float CurrentEnergyGainRate() => powerComps.Where(c => c.PowerOn).Sum(c => c.PowerOutput);

		/// <summary>Consumers that want to be on are on while production covers consumption or energy is stored.</summary>
		internal void PowerNetTick()
		{
			var wanting = powerComps.Where(c => c.parent.WantsToBeOn()).ToList();
			var on = wanting.Sum(c => c.PowerOutput) >= 0f || CurrentStoredEnergy() > 0f;
			foreach (var comp in powerComps.ToList())
				comp.PowerOn = on && wanting.Contains(comp);
		}
	}

	public class PowerNetManager
	{
		private readonly Map map;
		private readonly List<PowerNet> nets = new List<PowerNet>();

		public PowerNetManager(Map map)
		{
			this.map = map;
		}

		/// <summary>
		/// This stub rebuilds every net at once; the game queues the change and applies it on its
		/// next power net update.
		/// </summary>
		public void Notfiy_TransmitterTransmitsPowerNowChanged(CompPower newTransmitter) => RebuildNets();

		/// <summary>
		/// Transmitting buildings joined by cardinal adjacency form one net; every other power comp joins the net of a
		/// transmitting building on its cell or a cardinal neighbour, or none.
		/// </summary>
		public void RebuildNets()
		{
			nets.Clear();
			var buildings = map.listerBuildings.allBuildingsColonist.Where(b => b.PowerComp != null).ToList();
			foreach (var building in buildings)
				building.PowerComp.transNet = null;
			var transmitting = buildings.Where(b => b.TransmitsPowerNow).ToList();
			var byCell = transmitting.ToLookup(b => b.Position);
			foreach (var start in transmitting.Where(b => b.PowerComp.transNet == null))
			{
				var net = new PowerNet();
				nets.Add(net);
				var queue = new Queue<Building>();
				Join(net, start, true);
				queue.Enqueue(start);
				while (queue.Count != 0)
				{
					var current = queue.Dequeue();
					foreach (var cell in GenAdj.CellsAdjacentCardinal(current))
						foreach (var next in byCell[cell].Where(b => b.PowerComp.transNet == null))
						{
							Join(net, next, true);
							queue.Enqueue(next);
						}
				}
			}
			foreach (var building in buildings.Except(transmitting))
			{
				// Here a consumer or battery joins only a transmitter on its own cell or a
				// cardinal neighbour; in the game it connects to a transmitter within a wider
				// radius.
				var host = GenAdj.CellsAdjacentCardinal(building).Prepend(building.Position).SelectMany(c => byCell[c]).FirstOrDefault();
				if (host != null)
					Join(host.PowerComp.transNet, building, false);
			}
		}

		private static void Join(PowerNet net, Building building, bool transmits)
		{
			var comp = building.PowerComp;
			comp.transNet = net;
			if (transmits)
				net.transmitters.Add(comp);
			if (comp is CompPowerTrader trader)
				net.powerComps.Add(trader);
			else if (comp is CompPowerBattery battery)
				net.batteryComps.Add(battery);
		}

		internal void PowerNetsTick()
		{
			foreach (var net in nets)
				net.PowerNetTick();
			foreach (var building in map.listerBuildings.allBuildingsColonist.ToList())
				if (building.PowerComp is CompPowerTrader trader && trader.transNet == null)
					trader.PowerOn = false;
		}
	}

	public class CompFlickable : ThingComp
	{
		private bool switchOnInt = true;

		/// <summary>A change broadcasts FlickedOn or FlickedOff and rebuilds the power nets.</summary>
		public bool SwitchIsOn
		{
			get { return switchOnInt; }
			set
			{
				if (switchOnInt == value)
					return;
				switchOnInt = value;
				parent.BroadcastCompSignal(value ? "FlickedOn" : "FlickedOff");
				if (parent.Spawned)
					parent.Map.powerNetManager.RebuildNets();
			}
		}

		public override void PostExposeData()
		{
			base.PostExposeData();
			Scribe_Values.Look(ref switchOnInt, "switchOn", true);
		}

		public override IEnumerable<Gizmo> CompGetGizmosExtra()
		{
			yield return new Command_Toggle
			{
				defaultLabel = "PowerSwitch_Power".Translate(),
				isActive = () => SwitchIsOn,
				toggleAction = () => SwitchIsOn = !SwitchIsOn
			};
		}
	}

	public static class FlickUtility
	{
		/// <summary>False only when the thing is flicked off.</summary>
		public static bool WantsToBeOn(this Thing t)
		{
			var flick = t.TryGetComp<CompFlickable>();
			return flick == null || flick.SwitchIsOn;
		}
	}

	public class CompForbiddable : ThingComp
	{
		private bool forbiddenInt;

		public bool Forbidden
		{
			get { return forbiddenInt; }
			set { forbiddenInt = value; }
		}

		public override void PostExposeData()
		{
			base.PostExposeData();
			Scribe_Values.Look(ref forbiddenInt, "forbidden");
		}

		public override string CompInspectStringExtra() => forbiddenInt ? "Forbidden" : null;
	}

	/// <summary>A door that opens for a number of ticks and then closes, unless it is held open.</summary>
	public class Building_Door : Building
	{
		private bool openInt;
		private bool holdOpenInt;
		private int ticksUntilClose;

		public bool Open => openInt;

		public bool HoldOpen => holdOpenInt;

		/// <summary>The stand-in keeps no record of pawns touching a door.</summary>
		public void FriendlyTouched()
		{
		}

		private void DoorOpen(int ticksToClose = 60)
		{
			openInt = true;
			ticksUntilClose = ticksToClose;
		}

		private bool DoorTryClose()
		{
			if (holdOpenInt)
				return false;
			openInt = false;
			return true;
		}

		public override void Tick()
		{
			base.Tick();
			if (openInt && !holdOpenInt && --ticksUntilClose <= 0)
				DoorTryClose();
		}

		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_Values.Look(ref openInt, "open");
			Scribe_Values.Look(ref holdOpenInt, "holdOpen");
			Scribe_Values.Look(ref ticksUntilClose, "ticksUntilClose");
		}

		public override string GetInspectString()
		{
			var state = (openInt ? "Open" : "Closed") + (holdOpenInt ? " (held open)" : "");
			var rest = base.GetInspectString();
			return rest.Length == 0 ? state : state + "\n" + rest;
		}
	}

	public class Faction
	{
		public string name;
		public bool hostile;

		public static readonly Faction OfPlayer = new Faction { name = "Player" };
		/// <summary>The one faction hostile to the player that the host's pawns can belong to.</summary>
		public static readonly Faction OfHostile = new Faction { name = "Hostile", hostile = true };

		public static Faction Named(string name) => name == OfPlayer.name ? OfPlayer : name == OfHostile.name ? OfHostile : null;
	}

	public static class GenHostility
	{
		public static bool HostileTo(Thing t, Faction fac) =>
			t.Faction != null && fac != null && t.Faction != fac && (t.Faction.hostile || fac.hostile);
	}

	public abstract class WorkGiver
	{
		public WorkGiverDef def;
	}

	/// <summary>Offers the things it could work on; a pawn takes the first that has a job.</summary>
	public abstract class WorkGiver_Scanner : WorkGiver
	{
		public virtual IEnumerable<Thing> PotentialWorkThingsGlobal(Pawn pawn) => null;

		public virtual bool HasJobOnThing(Pawn pawn, Thing t, bool forced = false) => JobOnThing(pawn, t, forced) != null;

		public virtual Job JobOnThing(Pawn pawn, Thing t, bool forced = false) => null;
	}

	public static class KeyBindingDefOf
	{
		public static readonly KeyBindingDef Misc1 = new KeyBindingDef { defName = "Misc1" };
		public static readonly KeyBindingDef Misc2 = new KeyBindingDef { defName = "Misc2" };
		public static readonly KeyBindingDef Misc3 = new KeyBindingDef { defName = "Misc3" };
		public static readonly KeyBindingDef Misc4 = new KeyBindingDef { defName = "Misc4" };
		public static readonly KeyBindingDef Misc10 = new KeyBindingDef { defName = "Misc10" };
		public static readonly KeyBindingDef Misc11 = new KeyBindingDef { defName = "Misc11" };
		public static readonly KeyBindingDef Misc12 = new KeyBindingDef { defName = "Misc12" };
		public static readonly KeyBindingDef DesignatorRotateLeft = new KeyBindingDef { defName = "DesignatorRotateLeft" };
		public static readonly KeyBindingDef DesignatorRotateRight = new KeyBindingDef { defName = "DesignatorRotateRight" };
	}

	public static class SoundDefOf
	{
		public static readonly SoundDef FlickSwitch = new SoundDef { defName = "FlickSwitch" };
		public static readonly SoundDef Click = new SoundDef { defName = "Click" };
	}

	public static class MessageTypeDefOf
	{
		public static readonly MessageTypeDef RejectInput = new MessageTypeDef { defName = "RejectInput" };
	}

	public static class ThingDefOf
	{
		public static ThingDef PowerConduit => DefDatabase<ThingDef>.GetNamed("PowerConduit");
	}

	public static class GameConditionDefOf
	{
		public static GameConditionDef SolarFlare => DefDatabase<GameConditionDef>.GetNamed("SolarFlare");
	}
}
