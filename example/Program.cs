// The start: a small console that does the game's part. It loads the mod from the repository root,
// makes a 30x30 map and runs one command a line from a file or standard input ('#' starts a comment).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

/// <summary>
/// Holds the one live map and the tab opened on its selected thing; the script's commands read and
/// replace these two.
/// </summary>
internal static class Program
{
	private static Map map;
	/// <summary>
	/// Set by tab and read by hover, click, type, window and closetab. It is null until a tab opens
	/// and again after closetab or load, so hover, click or type then throw and are reported as
	/// failed.
	/// </summary>
	private static ITab openTab;

	private static int Main(string[] args)
	{
		// Climbs from the executable's folder one parent at a time until a folder holding Defs
		// turns up. The trailing separator is trimmed first because GetDirectoryName of a path
		// ending in one only drops that separator. At the root it gives null, which ends the
		// search.
		var root = AppContext.BaseDirectory;
		while (root != null && !Directory.Exists(Path.Combine(root, "Defs")))
			root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
		if (root == null)
		{
			Console.Error.WriteLine("Cannot find the mod's folder (with Defs/) above " + AppContext.BaseDirectory);
			return 1;
		}
		Host.LoadMod(root);
		map = Host.NewMap(30);
		Console.WriteLine($"Loaded the mod from {root}; made a {map.Size.x}x{map.Size.z} map.");
		// With a path argument the script is read from that file; otherwise it is read from
		// standard input until that ends.
		var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		var failed = false;
		string line;
		while ((line = input.ReadLine()) != null)
		{
			// Everything from the first '#' on is dropped, so no command, not even the text of
			// type, can hold that character. A line left blank is skipped.
			var hash = line.IndexOf('#');
			var command = (hash >= 0 ? line.Substring(0, hash) : line).Trim();
			if (command.Length == 0)
				continue;
			Console.WriteLine("> " + command);
			// A failing command is reported and the run goes on, including one with too few words
			// (an index error). Any failure makes the exit code 1.
			try
			{
				Run(command.Split(' ', StringSplitOptions.RemoveEmptyEntries));
			}
			catch (Exception e)
			{
				failed = true;
				Console.WriteLine($"  failed: {e.GetType().Name}: {e.Message}");
			}
		}
		return failed ? 1 : 0;
	}

	/// <summary>
	/// Two words from position i give x and z, with y always 0: in "spawn Def 3 4", Cell(w, 2) is
	/// (3, 0, 4).
	/// </summary>
	private static IntVec3 Cell(string[] w, int i) => new IntVec3(int.Parse(w[i]), 0, int.Parse(w[i + 1]));

	/// <summary>
	/// Invariant culture, so "0.5" parses the same under any locale.
	/// </summary>
	private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

	/// <summary>The building on the cell, else whatever stands there.</summary>
	private static Thing At(string[] w, int i)
	{
		// An empty cell throws, which Main reports as a failed command.
		var things = Cell(w, i).GetThingList(map);
		return things.OfType<Building>().FirstOrDefault() ?? things.FirstOrDefault()
			?? throw new InvalidOperationException($"nothing at {w[i]} {w[i + 1]}");
	}

	private static void Run(string[] w)
	{
		// w[0] is the command word and the others are read by position, so extra words are ignored
		// and missing ones throw.
		switch (w[0])
		{
			case "spawn":
				var built = Host.Build(w[1], Cell(w, 2), map);
				Console.WriteLine($"  {built.ThingID} at {w[2]} {w[3]}");
				break;
			case "destroy":
				var doomed = At(w, 1);
				doomed.Destroy();
				Console.WriteLine($"  {doomed.ThingID} destroyed");
				break;
			case "pawn":
				// The third word must be present; only "hostile" passes true, and any other word
				// passes false.
				var pawn = Host.SpawnPawn(Cell(w, 1), map, w[3] == "hostile");
				Console.WriteLine($"  {pawn.ThingID} ({pawn.Faction.name}) at {w[1]} {w[2]}");
				break;
			case "move":
				// Finds the thing by the ThingID that spawn and pawn print; an unknown id throws.
				map.AllThings.First(t => t.ThingID == w[1]).Position = Cell(w, 2);
				Console.WriteLine($"  {w[1]} moved to {w[2]} {w[3]}");
				break;
			case "tick":
				// Ticks the map that many times; zero or a negative count runs none and just
				// prints the tick.
				for (var i = int.Parse(w[1]); i > 0; i--)
					map.Tick();
				Console.WriteLine($"  tick {map.ticksGame}");
				break;
			case "flick":
				// Any word other than "on" switches off. A thing without CompFlickable gives null
				// here, and the command fails.
				At(w, 1).TryGetComp<CompFlickable>().SwitchIsOn = w[3] == "on";
				Console.WriteLine($"  switched {w[3]}");
				break;
			case "energy":
				At(w, 1).TryGetComp<CompPowerBattery>().StoredEnergy = Number(w[3]);
				Console.WriteLine($"  stored energy {w[3]}");
				break;
			case "glow":
				map.glowGrid.glowLevel = Number(w[1]);
				Console.WriteLine($"  light level {w[1]}");
				break;
			case "research":
				DefDatabase<ResearchProjectDef>.GetNamed(w[1]).IsFinished = true;
				Console.WriteLine($"  {w[1]} finished");
				break;
			case "condition":
				map.GameConditionManager.ActiveConditions.Add(DefDatabase<GameConditionDef>.GetNamed(w[1]));
				Console.WriteLine($"  {w[1]} started");
				break;
			case "inspect":
				Inspect(At(w, 1));
				break;
			case "gizmos":
				var index = 0;
				// Numbers only the Command gizmos, in GetGizmos order. This is the same numbering
				// the gizmo command uses to pick one to click.
				foreach (var gizmo in At(w, 1).GetGizmos().OfType<Command>())
					Console.WriteLine($"  {index++}: {gizmo.defaultLabel}" + (gizmo is Command_Toggle toggle ? (toggle.isActive() ? " [on]" : " [off]") : ""));
				break;
			case "gizmo":
				var chosen = At(w, 1).GetGizmos().OfType<Command>().ElementAt(int.Parse(w[3]));
				chosen.ProcessInput();
				Console.WriteLine($"  clicked {chosen.defaultLabel}");
				break;
			case "draw":
				// Cleared first so the printout holds only this thing's draw calls.
				Host.DrawLog.Clear();
				var drawn = At(w, 1);
				drawn.Draw();
				drawn.DrawExtraSelectionOverlays();
				foreach (var drawLine in Host.DrawLog)
					Console.WriteLine("  " + drawLine);
				break;
			case "select":
				Find.Selector.SingleSelectedThing = At(w, 1);
				Console.WriteLine($"  selected {Find.Selector.SingleSelectedThing.ThingID}");
				break;
			case "tab":
				// Needs a selected thing, and the tab is matched by its type's short name. A fresh
				// instance is made each time, so a reopened tab starts over.
				var tabType = Find.Selector.SingleSelectedThing.def.inspectorTabs.First(t => t.Name == w[1]);
				openTab = (ITab)Activator.CreateInstance(tabType);
				openTab.OnOpen();
				ShowTab();
				break;
			case "hover":
				Host.Hover = new Vector2(Number(w[1]), Number(w[2]));
				ShowTab();
				break;
			case "click":
				// The tab is filled once after the click and again inside ShowTab, whose pass is
				// the one printed.
				Host.Click(Number(w[1]), Number(w[2]));
				openTab.Fill();
				ShowTab();
				break;
			case "type":
				// The text is every word from the fourth on, joined by single spaces, so "type 5 5
				// a   b" types "a b".
				Host.Type(Number(w[1]), Number(w[2]), string.Join(" ", w.Skip(3)));
				openTab.Fill();
				ShowTab();
				break;
			case "closetab":
				// Throws if no tab is open.
				openTab.Close();
				openTab = null;
				Console.WriteLine("  tab closed");
				break;
			case "window":
				// Picks a choice of the top window by the index ShowTab lists it under, then shows
				// the tab again if one is open.
				Find.WindowStack.Pick(int.Parse(w[1]));
				Console.WriteLine($"  picked {w[1]}");
				if (openTab != null)
					ShowTab();
				break;
			case "save":
				Host.Save(map, w[1]);
				Console.WriteLine($"  saved {map.AllThings.Count()} things to {w[1]}");
				break;
			case "load":
				// The loaded map replaces the old one, and the open tab is dropped with it.
				map = Host.Load(w[1]);
				openTab = null;
				Console.WriteLine($"  loaded {map.AllThings.Count()} things from {w[1]} into a new map");
				break;
			default:
				throw new InvalidOperationException("unknown command " + w[0]);
		}
	}

	/// <summary>Draws the open tab as it stands and prints its screen, then any window waiting on top.</summary>
	private static void ShowTab()
	{
		openTab.Fill();
		foreach (var control in Host.ScreenLog)
			Console.WriteLine("  " + control);
		// Only the top window is shown. A message box adds its text before the numbered choices
		// that the window command picks from.
		if (Find.WindowStack.Top is Window window)
		{
			Console.WriteLine("  window" + (window is Dialog_MessageBox box ? $" \"{box.text}\"" : "") + ":");
			var index = 0;
			foreach (var choice in window.ChoiceLabels)
				Console.WriteLine($"    {index++}: {choice}");
		}
	}

	/// <summary>The thing's inspect string, then what the console reads off its power comp.</summary>
	private static void Inspect(Thing thing)
	{
		Console.WriteLine($"  {thing.ThingID} ({thing.LabelCap})");
		// Splits the inspect string into lines, leaving out blank ones and trailing spaces.
		foreach (var text in thing.GetInspectString().Split('\n').Where(l => l.Trim().Length != 0))
			Console.WriteLine("  | " + text.TrimEnd());
		// Only a building's power comp is read. A transmitter comp is neither trader nor battery,
		// so it gets just the carries-power line.
		var power = (thing as Building)?.PowerComp;
		if (power is CompPowerTrader trader)
			Console.WriteLine($"  power: {(trader.PowerOn ? "on" : "off")}, output {trader.PowerOutput:0.##} W");
		else if (power is CompPowerBattery battery)
			Console.WriteLine($"  stored: {battery.StoredEnergy:0.##} of {battery.Props.storedEnergyMax:0.##}");
		if (power != null)
			Console.WriteLine($"  carries power: {(((Building)thing).TransmitsPowerNow ? "yes" : "no")}" +
				(power.transNet == null ? ", on no net" : $", on a net with {power.transNet.transmitters.Count} transmitters"));
	}
}
