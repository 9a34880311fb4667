/*
 * Builds small power layouts through the Colony test host, placing buildings by def name at x,z
 * cells, advancing ticks and reading lamps, transmit flags and inspect strings. The gate theory
 * drives the gate's two inputs by placing or removing the last conduit of each feed row with
 * SetLink. It reads the lamp after each input pair, then again after a flick and after a rule
 * change. The other tests cover how sockets attach to and leave a gate, when a socket reads
 * powered, and how the stay-on gate holds power and locks out after a flick.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace PowerLogic.Tests
{
	public class GateTests
	{
		/// <summary>
		/// A generator feeds two rows whose last conduits (the links at 5,6 and 5,4) power the sockets
		/// beside the gate at 6,5; an optional inverter at 5,5 is fed from the middle row; a lamp at 7,5
		/// is lit only through the gate.
		/// </summary>
		[Theory]
		[InlineData("AND", false, "1000")]
		[InlineData("OR", false, "1101")]
		[InlineData("XOR", false, "0101")]
		[InlineData("AND", true, "0111")]
		[InlineData("OR", true, "0010")]
		[InlineData("XOR", true, "1010")]
		public void GateRuleDecidesTheLampOverInputs11_10_00_01(string rule, bool inverter, string expected)
		{
			var colony = new Colony();
			colony.Build("Generator", 1, 5);
			colony.Conduits(2, 4, 5);
			colony.Conduits(2, 5, 6);
			colony.Conduits(2, 5, 4);
			var gate = colony.Build<Building_BaseLogicGate>("Building_BaseLogicGate", 6, 5);
			colony.Build("Building_InputSocket", 6, 6);
			colony.Build("Building_InputSocket", 6, 4);
			if (inverter)
				colony.Build("Building_NotInverter", 5, 5);
			var lamp = colony.Build("Lamp", 7, 5);
			Colony.Click(gate, rule);

			var seen = "";
			// Inputs run 11, 10, 00, 01 and each adds one character to seen, so AND without the
			// inverter gives "1000". Every inverter row is the character-by-character complement
			// of its plain row: XOR "0101" becomes "1010".
			foreach (var (north, south) in new[] { (true, true), (true, false), (false, false), (false, true) })
			{
				SetLink(colony, 5, 6, north);
				SetLink(colony, 5, 4, south);
				// Five ticks let the gate re-read its sockets and pass or cut power before the
				// lamp is read.
				colony.Tick(5);
				seen += Colony.Lit(lamp) ? "1" : "0";
			}
			Assert.Equal(expected, seen);

			// Both inputs live again: after a flick off and on, and after a change of rule and back, the rule starts afresh.
			SetLink(colony, 5, 6, true);
			// The loop ended on (false, true), so rebuilding only the north link above makes both
			// inputs live again. That is why both checks below compare with expected[0], the 11
			// result.
			var flick = gate.TryGetComp<CompFlickable>();
			flick.SwitchIsOn = false;
			colony.Tick(5);
			flick.SwitchIsOn = true;
			colony.Tick(5);
			Assert.Equal(expected[0] == '1', Colony.Lit(lamp));
			// XOR is swapped for OR and every other rule for XOR, so the gate always passes
			// through a different rule before it returns.
			Colony.Click(gate, rule == "XOR" ? "OR" : "XOR");
			Colony.Click(gate, rule);
			colony.Tick(5);
			Assert.Equal(expected[0] == '1', Colony.Lit(lamp));
			Assert.Contains("Connected to 2 Input(s)", gate.GetInspectString());
			Assert.Equal(inverter, gate.GetInspectString().Contains("Connected to Inverter"));
			colony.AssertNoErrors();
		}

		/// <summary>
		/// Treats the first thing on the cell as the link. It builds a conduit only on an empty
		/// cell and destroys whatever is there when the link must go, so asking for the state the
		/// cell already has changes nothing.
		/// </summary>
		private static void SetLink(Colony colony, int x, int z, bool present)
		{
			var cell = new IntVec3(x, 0, z);
			var link = cell.GetThingList(colony.Map).FirstOrDefault();
			if (present && link == null)
				colony.Build("PowerConduit", x, z);
			else if (!present && link != null)
				link.Destroy();
		}

		[Fact]
		public void SocketsAreClaimedWhenBuiltAndReleasedWhenEitherSideGoes()
		{
			var colony = new Colony();
			var early = colony.Build<Building_InputSocket>("Building_InputSocket", 5, 6);
			var gate = colony.Build<Building_BaseLogicGate>("Building_BaseLogicGate", 5, 5);
			var late = colony.Build<Building_InputSocket>("Building_InputSocket", 5, 4);
			var third = colony.Build<Building_InputSocket>("Building_InputSocket", 6, 5);
			Assert.True(early.hasgate);
			Assert.True(late.hasgate);
			// Only the north and south sockets are taken; the one east of the gate stays
			// unclaimed.
			Assert.False(third.hasgate);
			Assert.Equal("Connected To Gate", early.GetInspectString());

			// Losing one socket drops the gate's count to one, and losing the gate frees the
			// socket that is left.
			late.Destroy();
			Assert.Contains("Connected to 1 Input(s)", gate.GetInspectString());
			gate.Destroy();
			Assert.False(early.hasgate);
			Assert.Equal("Unconnected", early.GetInspectString());
		}

		[Fact]
		public void SocketReadsPoweredOnlyBesideALiveNet()
		{
			var colony = new Colony();
			colony.Build("PowerConduit", 2, 5);
			// This socket sits beside a conduit with nothing supplying it, while the second one
			// sits beside a battery.
			var bare = colony.Build<Building_InputSocket>("Building_InputSocket", 3, 5);
			colony.Build("Battery", 6, 5);
			var fed = colony.Build<Building_InputSocket>("Building_InputSocket", 7, 5);
			colony.Tick(1);
			Assert.False(bare.Powered);
			Assert.True(fed.Powered);
		}

		[Fact]
		public void StayOnGateLatchesAndAFlickBlocksItFor480Ticks()
		{
			var colony = new Colony();
			colony.Build("Generator", 1, 5);
			colony.Conduits(2, 4, 5);
			colony.Conduits(1, 5, 6);
			var gate = colony.Build<Building_StayOnGate>("Building_StayOnGate", 5, 5);
			var lamp = colony.Build("Lamp", 6, 5);
			colony.Tick(21);
			Assert.True(gate.TransmitsPowerNow);
			Assert.True(Colony.Lit(lamp));

			// Cutting the west link alone leaves the gate on; it switches off only after the link
			// at 5,6 goes as well.
			colony.At(4, 5).Destroy();
			colony.Tick(40);
			Assert.True(gate.TransmitsPowerNow);
			colony.At(5, 6).Destroy();
			colony.Tick(40);
			Assert.False(gate.TransmitsPowerNow);
			Assert.EndsWith("Power: off", gate.GetInspectString());

			colony.Build("PowerConduit", 4, 5);
			colony.Build("PowerConduit", 5, 6);
			colony.Tick(40);
			Assert.True(gate.TransmitsPowerNow);
			Colony.Click(gate, "Power");
			Assert.False(gate.TransmitsPowerNow);
			// 470 ticks after the flick are still inside the 480-tick block, and 40 more pass it,
			// so the gate comes back on.
			colony.Tick(470);
			Assert.False(gate.TransmitsPowerNow);
			colony.Tick(40);
			Assert.True(gate.TransmitsPowerNow);
			colony.AssertNoErrors();
		}
	}
}
