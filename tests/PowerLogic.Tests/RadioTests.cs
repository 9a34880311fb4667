/*
 * Checks three radio buildings. A remote proximity sensor sends a signal through its
 * CompTransceiver, a remote switch passes power while it hears a matching signal, and a signal
 * repeater relays that signal past the sensor's reach. Sending reads the sender flag directly. The
 * tests cover power loss and the flick, a power draw that grows with range, inspect strings naming
 * origin and relay, and channel changes. A channel change stays pending until a colonist applies
 * it, and this includes the second channel that research unlocks.
 */
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace PowerLogic.Tests
{
	public class RadioTests
	{
		private static IntVec3 Cell(int x, int z) => new IntVec3(x, 0, z);

		private static bool Sending(Thing thing) => thing.TryGetComp<CompTransceiver>().SendingSig;

		[Fact]
		public void RemoteProximitySensorSendsOnlyWhilePoweredAndTriggered()
		{
			var colony = new Colony();
			var generator = colony.Build("Generator", 1, 14);
			var sensor = colony.Build("Building_RemoteProxSensor", 1, 15);
			Colony.Click(sensor, "Foes ignored");
			// Once "Foes ignored" is clicked, a hostile 3 cells north of the sensor sets it off.
			var pawn = Host.SpawnPawn(Cell(1, 18), colony.Map, true);
			colony.Tick(25);
			Assert.True(Sending(sensor));
			Assert.Contains("Transmitting", sensor.GetInspectString());

			// With the generator off, sending stops within one tick, and it resumes within 25
			// ticks after power returns.
			generator.TryGetComp<CompFlickable>().SwitchIsOn = false;
			colony.Tick(1);
			Assert.False(Sending(sensor));
			Assert.Contains("Unpowered: Inactive", sensor.GetInspectString());
			generator.TryGetComp<CompFlickable>().SwitchIsOn = true;
			colony.Tick(25);
			Assert.True(Sending(sensor));

			Colony.Click(sensor, "Power");
			Assert.False(Sending(sensor));
			Colony.Click(sensor, "Power");
			colony.Tick(25);
			Assert.True(Sending(sensor));
			pawn.Position = Cell(1, 25);
			colony.Tick(200);
			Assert.False(Sending(sensor));

			var trader = sensor.TryGetComp<CompPowerTrader>();
			// The draw is expected to follow -10 times x to the power 1.6, with x going from 1.8
			// to 2.8 on one "Range up". That is about -25.6 before the click and -51.9 after it.
			Assert.Equal(-10f * Mathf.Pow(1.8f, 1.6f), trader.PowerOutput, 3);
			Colony.Click(sensor, "Range up");
			Assert.Equal(-10f * Mathf.Pow(2.8f, 1.6f), trader.PowerOutput, 3);
			colony.AssertNoErrors();
		}

		[Fact]
		public void RepeaterCarriesASignalToASwitchBeyondTheSensorsReach()
		{
			var colony = new Colony();
			var sensor = colony.SignallingSensor();
			colony.Build("Generator", 25, 15);
			var remote = colony.Build("Building_RemoteSwitch", 26, 15);
			var lamp = colony.Build("Lamp", 27, 15);
			colony.Tick(45);
			// With no repeater the switch at 26,15 hears nothing, so its lamp stays dark.
			Assert.False(Colony.Lit(lamp));

			colony.Build("Generator", 14, 14);
			var repeater = colony.Build("Building_SignalRepeater", 14, 15);
			colony.Tick(45);
			Assert.True(Colony.Lit(lamp));
			Assert.Contains("Listening, signal from Remote proximity sensor, relayed by Signal repeater", remote.GetInspectString());
			Assert.Contains("Listening, signal from Remote proximity sensor", repeater.GetInspectString());

			// The origin stops after the repeater's receive check (every 20 ticks from its first) and before its own
			// check (from 5), so it stops sending while it still marks the signal; its inspect string holds up meanwhile.
			colony.Tick(17);
			Colony.Click(sensor, "Power");
			for (var i = 0; i < 20; i++)
			{
				colony.Tick(1);
				Assert.Contains("Listening", repeater.GetInspectString());
			}
			Colony.Click(sensor, "Power");
			colony.Tick(45);
			Assert.True(Colony.Lit(lamp));

			// Without the relay the switch loses the signal, and its inspect string ends at
			// "Listening" with no origin. Flicking the switch off then shows "Inactive".
			Colony.Click(repeater, "Power");
			colony.Tick(45);
			Assert.False(Colony.Lit(lamp));
			Assert.EndsWith("Listening", remote.GetInspectString());
			Colony.Click(remote, "Power");
			Assert.EndsWith("Inactive", remote.GetInspectString());
			colony.AssertNoErrors();
		}

		[Fact]
		public void AColonistAppliesPendingChannelsAndTheSecondChannelPairsAfterResearch()
		{
			var colony = new Colony();
			var sensor = colony.SignallingSensor();
			colony.Build("Generator", 11, 15);
			var remote = colony.Build("Building_RemoteSwitch", 10, 15);
			var lamp = colony.Build("Lamp", 9, 15);
			var colonist = Host.SpawnPawn(Cell(5, 5), colony.Map, false);
			colony.Tick(45);
			Assert.True(Colony.Lit(lamp));

			// The change is only pending, shown as 0(1) with the channel overlay and a mote. It
			// takes effect when the colonist applies it; two ticks later the colonist is beside
			// the sensor.
			Colony.Click(sensor, "Channel up");
			Assert.Contains("Channel: 0(1)", sensor.GetInspectString());
			Assert.Contains("material PowerLogic/FlickChannel", colony.Drawn(sensor));
			Assert.Contains("mote: 1", Host.LogLines);
			colony.Tick(2);
			Assert.True(colonist.Position.AdjacentToCardinal(sensor.Position));
			Assert.Contains("Channel: 1", sensor.GetInspectString());
			Assert.DoesNotContain("FlickChannel", colony.Drawn(sensor));
			colony.Tick(45);
			// The sensor now sends on 1 while the switch still listens on 0, so the lamp stays out
			// until the switch moves to 1 too.
			Assert.False(Colony.Lit(lamp));

			Colony.Click(remote, "Channel up");
			colony.Tick(45);
			Assert.Contains("Channel: 1", remote.GetInspectString());
			Assert.True(Colony.Lit(lamp));

			Assert.Equal(2, remote.GetGizmos().OfType<Command>().Count(g => g.defaultLabel.StartsWith("Channel")));
			DefDatabase<ResearchProjectDef>.GetNamed("PowerLogicRemotesMultiChannel").IsFinished = true;
			// Finishing the research doubles the channel gizmos from two to four, one pair per
			// channel.
			Assert.Equal(4, remote.GetGizmos().OfType<Command>().Count(g => g.defaultLabel.StartsWith("Channel")));
			// The third Click argument picks the second "Channel up", which raises the second
			// channel: here it gives 1, 2, and on a fresh switch it gives 0, 1.
			Colony.Click(remote, "Channel up", 1);
			colony.Tick(5);
			Assert.Contains("Channel: 1, 2", remote.GetInspectString());
			var fresh = colony.Build("Building_RemoteSwitch", 10, 16);
			Colony.Click(fresh, "Channel up", 1);
			colony.Tick(5);
			Assert.Contains("Channel: 0, 1", fresh.GetInspectString());
			// The sensor moves to 2, 2, and the lamp stays lit because the switch's second
			// channel, 2, still matches.
			Colony.Click(sensor, "Channel up");
			colony.Tick(45);
			Assert.Contains("Channel: 2, 2", sensor.GetInspectString());
			Assert.True(Colony.Lit(lamp));
			colony.AssertNoErrors();
		}
	}
}
