/*
 * Checks that a remote door, hearing the channel-0 signal from Colony's signalling sensor, works
 * through its ActionList in order. The test covers opening and holding open, delays, closing,
 * forbidding, switching off and changing channel. It also shows that losing power pauses the list
 * and that an off switch stops it. Time is measured with TickUntil, which counts single ticks up
 * to a limit.
 */
using System;
using RimWorld;
using Verse;
using Xunit;

namespace PowerLogic.Tests
{
	public class DoorTests
	{
		/// <summary>
		/// Ticks one at a time and returns how many ticks passed when done first held. For example,
		/// done true after the third tick returns 3. Past the limit it throws, so a door that never
		/// gets there fails the test instead of looping.
		/// </summary>
		private static int TickUntil(Colony colony, Func<bool> done, int limit)
		{
			for (var ticks = 1; ticks <= limit; ticks++)
			{
				colony.Tick(1);
				if (done())
					return ticks;
			}
			throw new Xunit.Sdk.XunitException($"not done within {limit} ticks");
		}

		[Fact]
		public void RemoteDoorRunsItsActionsInOrderWhileItHearsAPoweredSignal()
		{
			var colony = new Colony();
			colony.SignallingSensor();
			var generator = colony.Build("Generator", 6, 14);
			var door = colony.Build<Building_Door>("RemoteDoor", 6, 15);
			var comp = door.TryGetComp<CompRemoteDoor>();
			var forbid = door.TryGetComp<CompForbiddable>();
			var flick = door.TryGetComp<CompFlickable>();
			comp.ActionList.AddRange(new[]
			{
				new CompRemoteDoor.DoorAction("DoorAddOpenAction", 60), new CompRemoteDoor.DoorAction("DoorDelay", 60),
				new CompRemoteDoor.DoorAction("DoorAddCloseAction", 60), new CompRemoteDoor.DoorAction("DoorForbid", 60),
				new CompRemoteDoor.DoorAction("DoorUnforbid", 60), new CompRemoteDoor.DoorAction("DoorFlickOff", 60),
				new CompRemoteDoor.DoorAction("DoorChannelSwitch", 60, 1, 3)
			});

			TickUntil(colony, () => door.Open, 100);
			Assert.True(door.HoldOpen);
			// The door closes 160 ticks after the tick on which it was seen open.
			Assert.Equal(160, TickUntil(colony, () => !door.Open, 200));
			Assert.False(door.HoldOpen);
			TickUntil(colony, () => forbid.Forbidden, 100);

			// Without power the list pauses. The door stays forbidden and reports Inactive, then
			// picks up again when power returns.
			generator.TryGetComp<CompFlickable>().SwitchIsOn = false;
			colony.Tick(300);
			Assert.True(forbid.Forbidden);
			Assert.Contains("Inactive", door.GetInspectString());
			generator.TryGetComp<CompFlickable>().SwitchIsOn = true;
			TickUntil(colony, () => !forbid.Forbidden, 200);
			TickUntil(colony, () => !flick.SwitchIsOn, 100);
			colony.Tick(300);
			// The door's own switch is now off, so the channel switch action has not run and the
			// channel stays 0.
			Assert.Equal(0, comp.GetChannel1());

			flick.SwitchIsOn = true;
			// Once the switch is back on, the channel switch runs and sets channel 1 to 3.
			TickUntil(colony, () => comp.GetChannel1() == 3, 200);

			// A new door's switch to channel 0 sets 0, not one step up from it.
			var second = colony.Build<Building_Door>("RemoteDoor", 7, 14).TryGetComp<CompRemoteDoor>();
			second.ActionList.Add(new CompRemoteDoor.DoorAction("DoorChannelSwitch", 60, 1, 0));
			colony.Tick(100);
			Assert.Equal(0, second.GetChannel1());
			Assert.Contains("signal from", second.parent.GetInspectString());
			colony.AssertNoErrors();
		}
	}
}
