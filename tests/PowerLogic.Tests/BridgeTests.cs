/*
 * Checks power bridges: how beamers and inductors pair and re-pair through their Reconnect gizmos,
 * the line drawn between a pair, how an inductor feeds its own net from its beamer's net, how two
 * inductors on one net split the power, and the inductor tab's controls. Each test starts from a
 * fresh Colony, which clears InductorNet.Nets and makes a new map, so tests share no state. Gizmos
 * are pressed by label through Colony.Click and tab controls by screen point. Most tests end by
 * asserting that no error or warning was logged.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace PowerLogic.Tests
{
	public class BridgeTests
	{
		/// <summary>
		/// Reads the thing's CompPowerTrader output: an inductor giving power shows a positive
		/// value and its beamer taking it a negative one, as 809 and 810 check.
		/// </summary>
		private static float Output(Thing thing) => thing.TryGetComp<CompPowerTrader>().PowerOutput;

		[Fact]
		public void BeamersAndInductorsPairReconnectAndColourTheirLine()
		{
			// The inductor is built before its beamer, and the beamer still pairs with it as soon
			// as it is built.
			var colony = new Colony();
			colony.Build("Generator", 2, 5);
			var first = colony.Build<Building_PowerBridgeInductor>("Building_PowerBridgeInductor", 7, 5);
			var beamer = colony.Build<Building_PowerBridgeBeamer>("Building_PowerBridgeBeamer", 3, 5);
			Assert.Same(first, beamer.ConnectedInductor);
			Assert.Same(beamer, first.Beamer);
			var second = colony.Build<Building_PowerBridgeInductor>("Building_PowerBridgeInductor", 7, 8);
			// The second inductor stays unpaired, because the beamer already holds the first.
			Assert.Null(second.Beamer);

			// Each Reconnect moves the beamer to the other free inductor and clears the old
			// inductor's Beamer, so two clicks bring it back to the first.
			Colony.Click(beamer, "Reconnect");
			Assert.Same(second, beamer.ConnectedInductor);
			Assert.Same(beamer, second.Beamer);
			Assert.Null(first.Beamer);
			Colony.Click(beamer, "Reconnect");
			Assert.Same(first, beamer.ConnectedInductor);
			Assert.Null(second.Beamer);

			Colony.Click(beamer, "Red");
			// Both ends are cell centres, cell plus 0.5 on x and z. After the gizmo labelled Red
			// is pressed, the line is drawn in Green.
			Assert.Contains("line from (3.5, 0, 5.5) to (7.5, 0, 5.5) colour Green", colony.Drawn(beamer));

			colony.Build("Generator", 2, 20);
			var other = colony.Build<Building_PowerBridgeBeamer>("Building_PowerBridgeBeamer", 3, 20);
			var third = colony.Build<Building_PowerBridgeInductor>("Building_PowerBridgeInductor", 7, 20);
			// Built after the beamer at 3,20, the inductor pairs with that beamer and not with any
			// other.
			Assert.Same(other, third.Beamer);
			var spare = colony.Build<Building_PowerBridgeBeamer>("Building_PowerBridgeBeamer", 3, 23);
			// Reconnect also works from the inductor side. It swaps to the spare beamer and leaves
			// the old beamer with no inductor.
			Colony.Click(third, "Reconnect");
			Assert.Same(spare, third.Beamer);
			Assert.Null(other.ConnectedInductor);
			Colony.Click(third, "Reconnect");
			Assert.Same(other, third.Beamer);
			Assert.Same(third, other.ConnectedInductor);
			spare.Destroy();
			// The destroyed spare is no longer offered, so Reconnect keeps the current beamer.
			Colony.Click(third, "Reconnect");
			Assert.Same(other, third.Beamer);

			// A beamer built on a map that is not in view pairs with an inductor on its own map.
			var away = Host.NewMap(30);
			Host.Build("Building_PowerBridgeInductor", new IntVec3(25, 0, 5), away);
			// Both inductors stand at cell 25,5, so only the map tells them apart.
			var home = colony.Build<Building_PowerBridgeInductor>("Building_PowerBridgeInductor", 25, 5);
			Assert.Same(home, colony.Build<Building_PowerBridgeBeamer>("Building_PowerBridgeBeamer", 21, 5).ConnectedInductor);
			colony.AssertNoErrors();
		}

		[Fact]
		public void InductorFeedsItsNetFromTheBeamersNet()
		{
			var colony = new Colony();
			var generator = colony.Build("Generator", 2, 5);
			var beamer = colony.Build("Building_PowerBridgeBeamer", 3, 5);
			var inductor = colony.Build<Building_PowerBridgeInductor>("Building_PowerBridgeInductor", 7, 5);
			var lamp = colony.Build("Lamp", 8, 5);
			// After 250 ticks the lamp is lit, and the beamer takes from the generator's net
			// exactly what the inductor gives: 300 in, 300 out.
			colony.Tick(250);
			Assert.True(Colony.Lit(lamp));
			Assert.Equal(300f, Output(inductor));
			Assert.Equal(-300f, Output(beamer));
			Assert.Contains("Desired draw: 300 W", inductor.GetInspectString());
			// During a solar flare the inspect string leaves out the desired-draw line.
			colony.Map.GameConditionManager.ActiveConditions.Add(GameConditionDefOf.SolarFlare);
			Assert.DoesNotContain("Desired draw", inductor.GetInspectString());

			// With the generator switched off, the beamer's net has nothing to pass on, so the
			// lamp goes dark. Switching it back on relights the lamp.
			generator.TryGetComp<CompFlickable>().SwitchIsOn = false;
			colony.Tick(250);
			Assert.False(Colony.Lit(lamp));
			generator.TryGetComp<CompFlickable>().SwitchIsOn = true;
			colony.Tick(250);
			Assert.True(Colony.Lit(lamp));

			// With the draw limiter on, the inductor draws the set 500 rather than the 300 it
			// desired, and the beamer's draw follows.
			inductor.drawlimiter = true;
			inductor.drawlimitersdraw = 500f;
			colony.Tick(250);
			Assert.Equal(500f, Output(inductor));
			Assert.Equal(-500f, Output(beamer));
			colony.AssertNoErrors();
		}

		[Fact]
		public void TwoInductorsOnOneNetShareItsShortfall()
		{
			var colony = new Colony();
			colony.Build("Generator", 2, 5);
			colony.Build("Building_PowerBridgeBeamer", 3, 5);
			colony.Build("Building_PowerBridgeBeamer", 3, 6);
			var inductors = new[] { colony.Build("Building_PowerBridgeInductor", 7, 5), colony.Build("Building_PowerBridgeInductor", 7, 6) };
			var lamps = new[] { colony.Build("Lamp", 8, 5), colony.Build("Lamp", 8, 6), colony.Build("Lamp", 6, 5) };
			colony.Tick(250 * 6);
			Assert.All(lamps, lamp => Assert.True(Colony.Lit(lamp)));
			// The two inductors share one InductorNet and split its draw evenly, 150 each.
			Assert.All(inductors, inductor => Assert.Equal(150f, Output(inductor)));
			Assert.Single(InductorNet.Nets);

			// Limiter draws beyond the beamer net's gain are cut in proportion; an unlimited inductor beside one never goes negative.
			var limited = inductors.Cast<Building_PowerBridgeInductor>().ToArray();
			foreach (var inductor in limited)
			{
				inductor.drawlimiter = true;
				inductor.drawlimitersdraw = 600f;
			}
			colony.Tick(250 * 3);
			// Equal requests of 600 each are cut to equal shares of 500, so the pair gets 1000 of
			// the 1200 asked.
			Assert.All(inductors, inductor => Assert.Equal(500f, Output(inductor)));
			limited[1].drawlimiter = false;
			colony.Tick(250 * 3);
			// The limited inductor keeps its full 600, while its unlimited partner drops to
			// exactly 0.
			Assert.Equal(600f, Output(limited[0]));
			Assert.Equal(0f, Output(limited[1]));
		}

		[Fact]
		public void InductorTabSetsDrawModesAndSharesPositiveOnly()
		{
			var colony = new Colony();
			colony.Build("Generator", 2, 5);
			var beamer = colony.Build("Building_PowerBridgeBeamer", 3, 5);
			colony.Build("Building_PowerBridgeBeamer", 3, 6);
			var inductor = colony.Build<Building_PowerBridgeInductor>("Building_PowerBridgeInductor", 7, 5);
			var partner = colony.Build<Building_PowerBridgeInductor>("Building_PowerBridgeInductor", 7, 6);
			colony.Tick(250);

			// The tab is opened with the beamer selected, yet its controls change the beamer's
			// paired inductor.
			var tab = Colony.OpenTab<ITab_Inductor>(beamer);
			var screen = Colony.Click(tab, 50f, 30f);
			Assert.True(inductor.drawlimiter);
			// The numeric field spans x 175 to 345 and y 73 to 104, so the text typed at 200,80
			// lands in it on the next Fill.
			Assert.Contains("textfield (175, 73, 170x31) \"0\"", screen);
			Host.Type(200f, 80f, "750");
			tab.Fill();
			Assert.Equal(750f, inductor.drawlimitersdraw);
			colony.Tick(250);
			Assert.Equal(750f, Output(inductor));

			Colony.Click(tab, 50f, 50f);
			Assert.Equal(InductorMode.AdaptiveDraw, inductor.DrawMode);
			Colony.Click(tab, 185f, 80f);
			// The click at x 185 on the slider gives a compensator of 501.
			Assert.Equal(501f, inductor.drawchangecompensator);
			screen = Colony.Click(tab, 95f, 115f);
			Assert.Equal(125f, inductor.overdraw);
			Assert.Contains("\"Overdraw: 125\"", screen);
			Colony.Click(tab, 50f, 150f);
			Assert.True(inductor.ForcedOverDraw);
			// Turning on positive-only also turns it on for the partner inductor on the same net.
			Colony.Click(tab, 50f, 180f);
			Assert.True(inductor.positiveonly);
			Assert.True(partner.positiveonly);

			var loner = colony.Build<Building_PowerBridgeInductor>("Building_PowerBridgeInductor", 20, 20);
			var lonerTab = Colony.OpenTab<ITab_Inductor>(loner);
			// An inductor with no beamer rejects the positive-only click with a message, not an
			// error.
			Colony.Click(lonerTab, 50f, 180f);
			Assert.Contains("message(RejectInput): This inductor has no beamer.", Host.LogLines);
			colony.AssertNoErrors();
		}
	}
}
