/*
 * Opens inspector tabs on a cutoff switch and a remote door and clicks at tab coordinates through
 * Colony.Click, which returns the redrawn screen as text. Each test then checks the building's
 * fields and behaviour. The cutoff tab sets the charge band, the high mode and the short-range
 * depth slider. The door macro tab adds, edits, reorders, deletes, copies and pastes door actions.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace PowerLogic.Tests
{
	public class TabTests
	{
		[Fact]
		public void CutoffSettingsTabChangesHowTheSwitchActs()
		{
			var colony = new Colony();
			var battery = colony.Build("Battery", 1, 5);
			colony.Conduits(2, 4, 5);
			var cutoff = colony.Build<Building_CutoffSwitch>("Building_CutoffSwitch", 5, 5);
			battery.TryGetComp<CompPowerBattery>().StoredEnergy = 500f;
			colony.Tick(250);
			// With default settings, 500 stored leaves the switch off.
			Assert.False(cutoff.TransmitsPowerNow);

			var tab = Colony.OpenTab<ITab_AdustableLevels>(cutoff);
			// The two clicks on the row at y 120 set the band to 0.301~0.451, and the same 500
			// charge now passes power.
			Colony.Click(tab, 115f, 120f);
			var screen = Colony.Click(tab, 167.5f, 120f);
			Assert.Contains("\"Cut off and turn on charge\" 0.301~0.451", screen);
			Assert.Equal(0.301f, cutoff.range.min, 3);
			Assert.Equal(0.451f, cutoff.range.max, 3);
			colony.Tick(250);
			Assert.True(cutoff.TransmitsPowerNow);

			// Choosing high mode cuts power at 500 and passes it at 100.
			screen = Colony.Click(tab, 50f, 60f);
			Assert.Contains("runs high\" chosen", screen);
			Assert.True(cutoff.HighCutOff);
			colony.Tick(250);
			Assert.False(cutoff.TransmitsPowerNow);
			battery.TryGetComp<CompPowerBattery>().StoredEnergy = 100f;
			colony.Tick(250);
			Assert.True(cutoff.TransmitsPowerNow);

			// The depth slider appears only once short range is on, and it starts at 10.
			Assert.DoesNotContain("slider", Colony.Screen(tab));
			screen = Colony.Click(tab, 50f, 150f);
			Assert.True(cutoff.ShortGrab);
			Assert.Contains("slider (10, 170, 350x31) \"\" 10", screen);
			// Its left end at x 10 sets depth 1, which is too short to reach the battery; its
			// right end at x 359 sets depth 10.
			Colony.Click(tab, 10f, 180f);
			Assert.Equal(1, cutoff.maxnest);
			colony.Tick(250);
			Assert.False(cutoff.TransmitsPowerNow);
			Colony.Click(tab, 359f, 180f);
			Assert.Equal(10, cutoff.maxnest);
			colony.Tick(250);
			Assert.True(cutoff.TransmitsPowerNow);
			colony.AssertNoErrors();
		}

		private static string Names(Building door) => string.Join(",", door.TryGetComp<CompRemoteDoor>().ActionList.Select(a => a.Name.Substring(4)));

		private static CompRemoteDoor.DoorAction Row(Building door, int i) => door.TryGetComp<CompRemoteDoor>().ActionList[i];

		/// <summary>The bar's buttons sit at y 20..68, 50 apart; row i of the list starts at y 72 + 32i.</summary>
		[Fact]
		public void DoorMacroTabEditsReordersCopiesAndPastesTheActionList()
		{
			var colony = new Colony();
			var door = colony.Build("RemoteDoor", 3, 5);
			var tab = Colony.OpenTab<ITab_DoorMacro>(door);
			// Each button adds one action in the order clicked, and the ChannelSwitch action
			// starts on channel 1.
			foreach (var x in new[] { 10f, 110f, 60f, 160f, 210f, 260f, 310f })
				Colony.Click(tab, x, 30f);
			Assert.Equal("AddOpenAction,Delay,AddCloseAction,FlickOff,Forbid,Unforbid,ChannelSwitch", Names(door));
			Assert.Equal(1, Row(door, 6).dataint1);

			// Row 1, the Delay, spans y 104 to 136, and its button at x 150 raises the wait to
			// 120, shown as "Wait 2 seconds".
			Colony.Click(tab, 150f, 109f);
			Assert.Equal(120, Row(door, 1).info);
			Host.Hover = new UnityEngine.Vector2(100f, 110f);
			Assert.Contains("tooltip (5, 104, 395x30) \"Wait 2 seconds\"", Colony.Screen(tab));
			// Three clicks at x 190 bring the wait down to 0.
			Colony.Click(tab, 190f, 109f);
			Colony.Click(tab, 190f, 109f);
			Colony.Click(tab, 190f, 109f);
			Assert.Equal(0, Row(door, 1).info);

			// Row 6 starts at y 264. The button at x 150 raises dataint2 to 1 and the one at x 190
			// lowers it to 0, after which the button at x 180 is no longer drawn.
			Colony.Click(tab, 150f, 269f);
			Assert.Equal(1, Row(door, 6).dataint2);
			Colony.Click(tab, 190f, 269f);
			Assert.DoesNotContain("button (180, 264, 30x30)", Colony.Click(tab, 190f, 269f));
			Assert.Equal(0, Row(door, 6).dataint2);

			// x 230 moves row 2 up, giving AddOpen, AddClose, Delay; x 260 then moves row 0 down,
			// giving AddClose, AddOpen, Delay.
			Colony.Click(tab, 230f, 141f);
			Colony.Click(tab, 260f, 77f);
			Assert.Equal("AddCloseAction,AddOpenAction,Delay,FlickOff,Forbid,Unforbid,ChannelSwitch", Names(door));
			// x 330 on row 3 deletes FlickOff.
			Colony.Click(tab, 330f, 173f);
			Assert.Equal("AddCloseAction,AddOpenAction,Delay,Forbid,Unforbid,ChannelSwitch", Names(door));

			// Copying from this door at x 330 and pasting into the other at x 370 gives the same
			// names but separate action objects.
			Colony.Click(tab, 330f, 370f);
			var other = colony.Build("RemoteDoor", 6, 5);
			var otherTab = Colony.OpenTab<ITab_DoorMacro>(other);
			Colony.Click(otherTab, 370f, 370f);
			Assert.Equal(Names(door), Names(other));
			Assert.NotSame(Row(door, 0), Row(other, 0));

			DefDatabase<ResearchProjectDef>.GetNamed("PowerLogicRemotesMultiChannel").IsFinished = true;
			// With the research done, the ChannelSwitch button opens a menu of both channels.
			// Picking the second sets dataint1 to 2 and draws the "II" icon on row 6.
			Colony.Click(otherTab, 310f, 30f);
			Assert.Equal(new[] { "Switch the first channel", "Switch the second channel" }, Find.WindowStack.Top.ChoiceLabels);
			Find.WindowStack.Pick(1);
			Assert.Equal(2, Row(other, 6).dataint1);
			Assert.Contains("texture (23, 264, 16x16) \"PowerLogic/TabButtons/II\"", Colony.Screen(otherTab));
			colony.AssertNoErrors();
		}
	}
}
