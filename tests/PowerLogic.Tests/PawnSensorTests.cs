/*
 * Spawns colonists or hostiles on or near pressure and proximity sensors, ticks, and checks
 * whether the sensors pass power and whether a lamp past them lights. Clicking the "Friends
 * ignored" or "Foes ignored" gizmo lets that side trigger the sensor; with neither clicked, no
 * pawn does.
 */
using Verse;
using Xunit;

namespace PowerLogic.Tests
{
	public class PawnSensorTests
	{
		private static IntVec3 Cell(int x, int z) => new IntVec3(x, 0, z);

		[Fact]
		public void PressureTriggerSpreadsAlongSensorsAndHoldsUntilItsCellIsEmpty()
		{
			var colony = new Colony();
			colony.Build("Generator", 1, 5);
			colony.Build("PowerConduit", 2, 5);
			var sensors = new[] { colony.Build("TorneliaPressureSensor", 3, 5), colony.Build("TorneliaPressureSensor", 4, 5), colony.Build("TorneliaPressureSensor", 5, 5) };
			var lamp = colony.Build("Lamp", 6, 5);
			foreach (var sensor in sensors)
				Colony.Click(sensor, "Friends ignored");
			// The pawn stands on the first sensor only, yet the lamp beyond the third lights and
			// every sensor reports power on.
			var pawn = Host.SpawnPawn(Cell(3, 5), colony.Map, false);
			colony.Tick(10);
			Assert.True(Colony.Lit(lamp));
			Assert.All(sensors, s => Assert.Contains("Power: on", s.GetInspectString()));

			colony.Tick(100);
			Assert.True(Colony.Lit(lamp));
			// Moving the pawn far off frees the cell, and 200 ticks later all three sensors have
			// let go.
			pawn.Position = Cell(10, 10);
			colony.Tick(200);
			Assert.False(Colony.Lit(lamp));
			Assert.All(sensors, s => Assert.False(s.TransmitsPowerNow));
			colony.AssertNoErrors();
		}

		[Theory]
		[InlineData(false, false, false, false)]
		[InlineData(true, false, true, false)]
		[InlineData(false, true, false, true)]
		public void FriendFoeFilterPicksWhoTriggersAPressureSensor(bool friends, bool foes, bool byColonist, bool byHostile)
		{
			var colony = new Colony();
			var sensor = colony.Build("TorneliaPressureSensor", 3, 5);
			if (friends)
				Colony.Click(sensor, "Friends ignored");
			if (foes)
				Colony.Click(sensor, "Foes ignored");
			// The last argument of SpawnPawn is true for a hostile, so this pawn is a colonist and
			// the later one is a hostile.
			var colonist = Host.SpawnPawn(Cell(3, 5), colony.Map, false);
			colony.Tick(10);
			Assert.Equal(byColonist, sensor.TransmitsPowerNow);
			// The colonist is removed and 200 ticks pass so the sensor has released before the
			// hostile is tested.
			colonist.Destroy();
			colony.Tick(200);
			Host.SpawnPawn(Cell(3, 5), colony.Map, true);
			colony.Tick(10);
			Assert.Equal(byHostile, sensor.TransmitsPowerNow);
		}

		[Fact]
		public void ProximitySensorPassesPowerWhileAnAcceptedPawnIsInRange()
		{
			var colony = new Colony();
			colony.Build("Generator", 10, 5);
			var sensor = colony.Build<Building_ProxSensor>("Building_ProxSensor", 11, 5);
			var lamp = colony.Build("Lamp", 12, 5);
			Colony.Click(sensor, "Foes ignored");
			// The pawn stands 4 cells north of the sensor, inside the starting range of 4.8. At
			// 11,11 it is 6 away and out of range until two "Range up" clicks raise the range to
			// 6.8.
			var pawn = Host.SpawnPawn(Cell(11, 9), colony.Map, true);
			colony.Tick(25);
			Assert.True(Colony.Lit(lamp));

			pawn.Position = Cell(11, 11);
			colony.Tick(200);
			Assert.False(Colony.Lit(lamp));
			Colony.Click(sensor, "Range up");
			Colony.Click(sensor, "Range up");
			colony.Tick(25);
			Assert.True(Colony.Lit(lamp));

			Colony.Click(sensor, "Power");
			colony.Tick(1);
			Assert.False(sensor.TransmitsPowerNow);
			Colony.Click(sensor, "Power");
			colony.Tick(25);
			Assert.True(sensor.TransmitsPowerNow);
			colony.AssertNoErrors();
		}

		[Fact]
		public void ProximityRangeStepsWithinItsBoundsAndTheOverlayShowsTheField()
		{
			var colony = new Colony();
			var sensor = colony.Build("Building_ProxSensor", 15, 15);
			var comp = sensor.TryGetComp<CompProxSensor>();
			// The range is already at its lower bound, so "Range down" leaves it at 4.8. The
			// overlay then spans four cells each way from 15,15.
			Colony.Click(sensor, "Range down");
			Assert.Equal(4.8f, comp.SensorRange);
			Assert.Contains("cells 69 edges 36 x 11..19 z 11..19", colony.Drawn(sensor));
			Colony.Click(sensor, "Range up");
			Assert.Contains("cells 101 ", colony.Drawn(sensor));
			// Twenty steps up from 5.8 would pass the upper bound, so the range stops at 20.8.
			for (var i = 0; i < 20; i++)
				Colony.Click(sensor, "Range up");
			Assert.Equal(20.8f, comp.SensorRange);
		}
	}
}
