/*
 * Checks the entanglement tab. It lists the candidate buildings by distance, previews the one
 * under the mouse as a line, and pairs the switch only after a confirmation dialog. It then checks
 * that the paired switch passes power as its partner sensor dictates and stops once the partner is
 * gone.
 */
using Verse;
using Xunit;

namespace PowerLogic.Tests
{
	public class EntanglementTests
	{
		/// <summary>The tab's rows are 30 high from y 20, nearest building first.</summary>
		[Fact]
		public void TabPairsTheSwitchWhichThenFollowsItsPartner()
		{
			var colony = new Colony();
			colony.Build("Generator", 9, 10);
			var entangled = colony.Build<Building_EntangledSwitch>("Building_EntangledSwitch", 10, 10);
			var lamp = colony.Build("Lamp", 11, 10);
			colony.Build("Battery", 10, 12);
			colony.Build("PowerConduit", 7, 14);
			colony.Build("Building_BaseLogicGate", 12, 12);
			colony.Build("Generator", 13, 5);
			var sensor = colony.Build("Building_LightSensor", 14, 5);

			var tab = Colony.OpenTab<ITab_Entanglement>(entangled);
			var screen = Colony.Screen(tab);
			// Distances from the switch at 10,10: the gate at 12,12 is √8 ≈ 2.828427 and the
			// sensor at 14,5 is √41 ≈ 6.4031243. No other built thing gets a row.
			Assert.Contains("label (5, 20, 380x30) \"Logic gate 2.828427\"", screen);
			Assert.Contains("label (5, 50, 380x30) \"Light sensor 6.4031243\"", screen);
			Assert.DoesNotContain("label (5, 80,", screen);

			// y 60 falls in the second row (50 to 80), so hovering there previews the sensor. y
			// 300 is below every row and clears the preview.
			Host.Hover = new UnityEngine.Vector2(50f, 60f);
			Colony.Screen(tab);
			Assert.Same(sensor, entangled.previewTarget);
			Assert.Contains("line from (10.5, 0, 10.5) to (14.5, 0, 5.5)", colony.Drawn(entangled));
			Host.Hover = new UnityEngine.Vector2(50f, 300f);
			Colony.Screen(tab);
			Assert.False(entangled.trydraw);
			Assert.DoesNotContain("line", colony.Drawn(entangled));

			// The click only opens the dialog. The pairing happens when choice 0 is picked.
			Colony.Click(tab, 50f, 60f);
			Assert.Null(entangled.Entanglement);
			Assert.Equal("Entangle this switch with Light sensor?", ((Dialog_MessageBox)Find.WindowStack.Top).text);
			Find.WindowStack.Pick(0);
			Assert.Same(sensor, entangled.Entanglement);
			Assert.Contains("\"Entangled with Light sensor\"", Colony.Screen(tab));

			// The lamp is lit in dim light (0.2) and dark in bright light (0.8), so the switch
			// follows the light sensor.
			colony.Map.glowGrid.glowLevel = 0.2f;
			colony.Tick(3);
			Assert.True(Colony.Lit(lamp));
			colony.Map.glowGrid.glowLevel = 0.8f;
			colony.Tick(3);
			Assert.False(Colony.Lit(lamp));
			colony.Map.glowGrid.glowLevel = 0.2f;
			colony.Tick(3);
			sensor.Destroy();
			colony.Tick(1);
			Assert.False(entangled.TransmitsPowerNow);
			colony.AssertNoErrors();
		}
	}
}
