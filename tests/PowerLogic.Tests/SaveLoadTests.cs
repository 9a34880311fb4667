/*
 * Builds gates, sensors, switches, radio buildings, a door and a power bridge with non-default
 * settings, runs 500 ticks and saves the map. The original then runs 300 more ticks and records
 * each colonist building's transmit and power state. The save is loaded and saved again, and the
 * two files must match text for text. The loaded map must show each link and setting restored and,
 * after the same 300 ticks, the same power results as the original.
 */
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace PowerLogic.Tests
{
	public class SaveLoadTests
	{
		/// <summary>
		/// Writes one entry per colonist building, ordered by ThingID so both maps list them alike.
		/// An entry shows T when the building transmits power, P when its trader is on, and a dash
		/// otherwise.
		/// </summary>
		private static string PowerResults(Map map) => string.Join(",", map.listerBuildings.allBuildingsColonist.OrderBy(b => b.ThingID)
			.Select(b => $"{b.ThingID}:{(b.TransmitsPowerNow ? "T" : "-")}{((b.PowerComp as CompPowerTrader)?.PowerOn == true ? "P" : "-")}"));

		/// <summary>
		/// First throws when the cell holds no thing of that type, so a building lost on load fails
		/// the test here.
		/// </summary>
		private static T Find<T>(Map map, int x, int z) where T : Thing => new IntVec3(x, 0, z).GetThingList(map).OfType<T>().First();

		[Fact]
		public void SaveAndLoadKeepEveryBuildingsStateAndLinks()
		{
			var colony = new Colony();
			var map = colony.Map;
			// Finishing the research first lets the second-channel clicks below take effect.
			DefDatabase<ResearchProjectDef>.GetNamed("PowerLogicRemotesMultiChannel").IsFinished = true;
			colony.Build("Generator", 1, 5);
			colony.Conduits(2, 5, 6);
			colony.Conduits(2, 5, 4);
			colony.Build("PowerConduit", 2, 5);
			var gate = colony.Build("Building_BaseLogicGate", 6, 5);
			colony.Build("Building_InputSocket", 6, 6);
			colony.Build("Building_InputSocket", 6, 4);
			colony.Build("Building_NotInverter", 5, 5);
			colony.Build("Lamp", 7, 5);
			Colony.Click(gate, "XOR");

			colony.Build("Generator", 1, 9);
			colony.Build("Building_StayOnGate", 2, 9);
			colony.Build("PowerConduit", 2, 10);
			colony.Build("PowerConduit", 1, 10);
			// The stay-on gate gets 25 ticks before its conduit at 2,10 goes, and after loading it
			// must still be transmitting.
			colony.Tick(25);
			colony.At(2, 10).Destroy();
			var battery = colony.Build("Battery", 9, 5);
			var cutoff = colony.Build<Building_CutoffSwitch>("Building_CutoffSwitch", 10, 5);
			battery.TryGetComp<CompPowerBattery>().StoredEnergy = 100f;
			cutoff.HighCutOff = true;
			cutoff.ShortGrab = true;
			cutoff.maxnest = 4;
			cutoff.range = new FloatRange(0.3f, 0.6f);
			var light = colony.Build("Building_LightSensor", 11, 8);
			Colony.Click(light, "Day mode");
			// One step down from the default 50% leaves a 40% target, which is checked after
			// loading.
			Colony.Click(light, "Threshold down");
			var pressure = colony.Build("TorneliaPressureSensor", 13, 8);
			Colony.Click(pressure, "Foes ignored");
			var prox = colony.Build("Building_ProxSensor", 15, 8);
			Colony.Click(prox, "Range up");
			Colony.Click(prox, "Friends ignored");

			colony.Build("Generator", 1, 14);
			var remoteProx = colony.Build("Building_RemoteProxSensor", 1, 15);
			Colony.Click(remoteProx, "Foes ignored");
			Colony.Click(remoteProx, "Channel up");
			Colony.Click(remoteProx, "Channel up", 1);
			// A hostile 2 cells from the remote sensor keeps it sending, so the switch at 15,15
			// has a signal origin to restore.
			Host.SpawnPawn(new IntVec3(1, 0, 17), map, true);
			colony.Build("Generator", 8, 14);
			var repeater = colony.Build("Building_SignalRepeater", 8, 15);
			Colony.Click(repeater, "Channel up");
			colony.Build("Generator", 14, 15);
			var remote = colony.Build("Building_RemoteSwitch", 15, 15);
			colony.Build("Lamp", 16, 15);
			Colony.Click(remote, "Channel up");
			colony.Build("Generator", 5, 18);
			var door = colony.Build("RemoteDoor", 5, 19);
			// DoorAction takes a name, an info value and two integers, and the check after loading
			// reads them back in that order.
			door.TryGetComp<CompRemoteDoor>().ActionList.Add(new CompRemoteDoor.DoorAction("DoorAddOpenAction", 120));
			door.TryGetComp<CompRemoteDoor>().ActionList.Add(new CompRemoteDoor.DoorAction("DoorChannelSwitch", 60, 2, 4));
			Colony.Click(door, "Channel up");

			colony.Build("Generator", 20, 20);
			var beamer = colony.Build<Building_PowerBridgeBeamer>("Building_PowerBridgeBeamer", 21, 20);
			var inductor = colony.Build<Building_PowerBridgeInductor>("Building_PowerBridgeInductor", 25, 20);
			colony.Build("Lamp", 26, 20);
			Colony.Click(beamer, "Red");
			inductor.overdraw = 50f;
			inductor.drawchangecompensator = 100f;
			inductor.positiveonly = true;
			colony.Build("Generator", 20, 25);
			var entangled = colony.Build<Building_EntangledSwitch>("Building_EntangledSwitch", 21, 25);
			colony.Build("Lamp", 22, 25);
			entangled.Entanglement = light;
			colony.Tick(500);

			// The first file holds the original map; the second holds the reload of the first,
			// saved again.
			var first = Path.GetTempFileName();
			var second = Path.GetTempFileName();
			Host.Save(map, first);
			// The original keeps running after the save, so before is what the loaded map must
			// reach after the same 300 ticks.
			colony.Tick(300);
			var before = PowerResults(map);

			var loaded = Host.Load(first);
			Host.Save(loaded, second);
			// Equal text means loading and saving again lost nothing that is written and added
			// nothing to it.
			Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
			var loadedGate = Find<Building_BaseLogicGate>(loaded, 6, 5);
			Assert.Contains("Connected to 2 Input(s)\nConnected to Inverter", loadedGate.GetInspectString());
			Assert.Same(Find<Building>(loaded, 25, 20), Find<Building_PowerBridgeBeamer>(loaded, 21, 20).ConnectedInductor);
			Assert.Same(Find<Building>(loaded, 11, 8), Find<Building_EntangledSwitch>(loaded, 21, 25).Entanglement);
			Assert.Same(Find<Thing>(loaded, 1, 15), Find<Thing>(loaded, 15, 15).TryGetComp<CompTransceiver>().SignalOrigin);
			// No colonist is on this map, so the switch's channel change is still pending as 0(1)
			// after the save.
			Assert.Contains("Channel: 0(1), 0", Find<Thing>(loaded, 15, 15).GetInspectString());
			// Collects the command labels of five buildings, keeping toggles only while they are
			// active and dropping threshold, range, reconnect and power labels. The modes chosen
			// above must then appear in building order.
			Assert.Equal("XOR Day mode Foes trigger Friends trigger Green",
				string.Join(" ", new[] { Find<Thing>(loaded, 6, 5), Find<Thing>(loaded, 11, 8), Find<Thing>(loaded, 13, 8), Find<Thing>(loaded, 15, 8), Find<Thing>(loaded, 21, 20) }
					.SelectMany(t => t.GetGizmos().OfType<Command>()).Where(g => !(g is Command_Toggle toggle) || toggle.isActive()).Select(g => g.defaultLabel)
					.Where(l => !l.StartsWith("Threshold") && !l.StartsWith("Range") && l != "Reconnect" && l != "Power")));
			Assert.True(Find<Building>(loaded, 2, 9).TransmitsPowerNow);
			var loadedCutoff = Find<Building_CutoffSwitch>(loaded, 10, 5);
			Assert.Equal((true, true, 4, 0.3f, 0.6f), (loadedCutoff.HighCutOff, loadedCutoff.ShortGrab, loadedCutoff.maxnest, loadedCutoff.range.min, loadedCutoff.range.max));
			Assert.Contains("Target light: 40%", Find<Thing>(loaded, 11, 8).GetInspectString());
			Assert.Equal(5.8f, Find<Thing>(loaded, 15, 8).TryGetComp<CompProxSensor>().SensorRange);
			Assert.Equal(new[] { "DoorAddOpenAction:120:0:0", "DoorChannelSwitch:60:2:4" },
				Find<Thing>(loaded, 5, 19).TryGetComp<CompRemoteDoor>().ActionList.Select(a => $"{a.Name}:{a.info}:{a.dataint1}:{a.dataint2}"));
			var loadedInductor = Find<Building_PowerBridgeInductor>(loaded, 25, 20);
			Assert.Equal((50f, 100f, true), (loadedInductor.overdraw, loadedInductor.drawchangecompensator, loadedInductor.positiveonly));

			// Only the loaded map is ticked here; the colony's own map is not advanced again.
			for (var i = 0; i < 300; i++)
				loaded.Tick();
			Assert.Equal(before, PowerResults(loaded));
			File.Delete(first);
			File.Delete(second);
			colony.AssertNoErrors();
		}
	}
}
