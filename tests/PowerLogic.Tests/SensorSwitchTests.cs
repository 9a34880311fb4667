/*
 * Drives a cutoff switch and a light sensor by setting battery charge and map glow directly, then
 * ticks and reads whether power passes, the drawn bars and the inspect strings. The cutoff tests
 * show its hysteresis in both modes and how a short search depth limits which batteries it counts.
 * The light sensor tests cover threshold steps, day and night mode, and the flick.
 */
using RimWorld;
using Verse;
using Xunit;

namespace PowerLogic.Tests
{
	public class SensorSwitchTests
	{
		private static void Charge(Building battery, float energy) => battery.TryGetComp<CompPowerBattery>().StoredEnergy = energy;

		[Fact]
		public void CutoffSwitchHysteresisInLowAndHighModeOverTheWholeNet()
		{
			var colony = new Colony();
			var battery = colony.Build("Battery", 3, 5);
			colony.Build("PowerConduit", 4, 5);
			var cutoff = colony.Build<Building_CutoffSwitch>("Building_CutoffSwitch", 5, 5);
			var lamp = colony.Build("Lamp", 6, 5);

			// In low mode the switch stays on at 600 and 300 and cuts at 100. It stays cut when
			// the charge goes back to 300, so 300 lies inside its band.
			Charge(battery, 600f);
			colony.Tick(250);
			Assert.True(cutoff.TransmitsPowerNow);
			Assert.True(Colony.Lit(lamp));
			Charge(battery, 300f);
			colony.Tick(250);
			Assert.True(cutoff.TransmitsPowerNow);
			Charge(battery, 100f);
			colony.Tick(250);
			Assert.False(cutoff.TransmitsPowerNow);
			Assert.Contains("fill 0.1 ", colony.Drawn(cutoff));
			Charge(battery, 300f);
			colony.Tick(250);
			Assert.False(cutoff.TransmitsPowerNow);

			// Setting high mode clears low mode; now 100 and 400 pass power and 600 cuts it.
			cutoff.HighCutOff = true;
			Assert.False(cutoff.LowCutOff);
			Charge(battery, 100f);
			colony.Tick(250);
			Assert.True(cutoff.TransmitsPowerNow);
			Charge(battery, 400f);
			colony.Tick(250);
			Assert.True(cutoff.TransmitsPowerNow);
			Charge(battery, 600f);
			colony.Tick(250);
			Assert.False(cutoff.TransmitsPowerNow);
			Assert.EndsWith("Power: off", cutoff.GetInspectString());
			colony.AssertNoErrors();
		}

		[Fact]
		public void CutoffSwitchShortRangeCountsOnlyBatteriesWithinItsWalk()
		{
			var colony = new Colony();
			var far = colony.Build("Battery", 1, 5);
			colony.Conduits(2, 4, 5);
			var cutoff = colony.Build<Building_CutoffSwitch>("Building_CutoffSwitch", 5, 5);
			// An empty battery, counted across the whole net, keeps the switch off.
			Charge(far, 0f);
			colony.Tick(250);
			Assert.False(cutoff.TransmitsPowerNow);

			// With a depth of 2 the walk stops short of the battery at 1,5, so no charge is
			// counted and the bar reads full. A depth of 3 reaches the battery and the bar reads
			// empty.
			cutoff.ShortGrab = true;
			cutoff.maxnest = 2;
			colony.Tick(250);
			Assert.True(cutoff.TransmitsPowerNow);
			Assert.Contains("fill 1 ", colony.Drawn(cutoff));

			cutoff.maxnest = 3;
			colony.Tick(250);
			Assert.False(cutoff.TransmitsPowerNow);
			Assert.Contains("fill 0 ", colony.Drawn(cutoff));
		}

		[Fact]
		public void LightSensorPassesPowerByThresholdAndMode()
		{
			var colony = new Colony();
			colony.Build("Generator", 2, 5);
			colony.Build("PowerConduit", 3, 5);
			var sensor = colony.Build<Building_LightSensor>("Building_LightSensor", 4, 5);
			var lamp = colony.Build("Lamp", 5, 5);

			// With the default 50% threshold in night mode, glow 0.5 and 0.8 cut the lamp and 0.2
			// lights it.
			colony.Map.glowGrid.glowLevel = 0.5f;
			colony.Tick(2);
			Assert.False(Colony.Lit(lamp));
			colony.Map.glowGrid.glowLevel = 0.2f;
			colony.Tick(2);
			Assert.True(Colony.Lit(lamp));
			colony.Map.glowGrid.glowLevel = 0.8f;
			colony.Tick(2);
			Assert.False(Colony.Lit(lamp));

			Colony.Click(sensor, "Day mode");
			colony.Tick(2);
			Assert.True(Colony.Lit(lamp));
			// Four steps of 10% take the target from 50% to 90%, which is above the 0.8 glow, so
			// day mode now cuts power.
			for (var i = 0; i < 4; i++)
				Colony.Click(sensor, "Threshold up");
			colony.Tick(2);
			Assert.False(Colony.Lit(lamp));
			Assert.Contains("Current light: 80%", sensor.GetInspectString());
			Assert.Contains("Target light: 90%", sensor.GetInspectString());

			// Nine steps down from 90% would reach 0%, but the target stops at 10%.
			for (var i = 0; i < 9; i++)
				Colony.Click(sensor, "Threshold down");
			Assert.Contains("Target light: 10%", sensor.GetInspectString());
			Colony.Click(sensor, "Day mode");
			// Back in night mode, a glow of 0.05 is below the 10% target, so the lamp lights.
			colony.Map.glowGrid.glowLevel = 0.05f;
			colony.Tick(2);
			Assert.True(Colony.Lit(lamp));
			Colony.Click(sensor, "Power");
			colony.Tick(2);
			Assert.False(sensor.TransmitsPowerNow);
			Assert.Contains("Power: off", sensor.GetInspectString());
			colony.AssertNoErrors();
		}

		[Fact]
		public void LightSensorBarsShowTheLight()
		{
			var colony = new Colony();
			var sensor = colony.Build("Building_LightSensor", 4, 5);
			colony.Map.glowGrid.glowLevel = 0.4f;
			colony.Tick(1);
			var drawn = colony.Drawn(sensor);
			// Two bars are drawn, each filled to the 0.4 glow.
			Assert.Equal(2, drawn.Split("fill 0.4 ").Length - 1);
			Assert.Contains("scale (0.08, 1, 0.1)", drawn);
		}
	}
}
