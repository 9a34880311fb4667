using System.IO;
using System.Linq;
using PowerLogic;
using RimWorld;
using Verse;
using Xunit;

// The stand-in's state is global (DefDatabase, Find, InductorNet.Nets), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PowerLogic.Tests
{
	/// <summary>Builds layouts from the mod's real defs on a fresh stand-in map.</summary>
	public class Colony
	{
		public readonly Map Map;

		public Colony(int size = 30)
		{
			var root = Path.GetDirectoryName(typeof(Colony).Assembly.Location);
			while (!Directory.Exists(Path.Combine(root, "Defs")))
				root = Path.GetDirectoryName(root);
			Host.LoadMod(root);
			foreach (var research in DefDatabase<ResearchProjectDef>.AllDefs)
				research.IsFinished = false;
			Host.LogLines.Clear();
			InductorNet.Nets?.Clear();
			Map = Host.NewMap(size);
		}

		public T Build<T>(string defName, int x, int z) where T : Thing => (T)Host.Build(defName, new IntVec3(x, 0, z), Map);

		public Building Build(string defName, int x, int z) => Build<Building>(defName, x, z);

		/// <summary>A row of conduits from (x1, z) to (x2, z).</summary>
		public void Conduits(int x1, int x2, int z)
		{
			for (var x = x1; x <= x2; x++)
				Build("PowerConduit", x, z);
		}

		/// <summary>A powered remote proximity sensor at 1,15 with a foe in its range, so it sends on channel 0.</summary>
		public Building SignallingSensor()
		{
			Build("Generator", 1, 14);
			var sensor = Build("Building_RemoteProxSensor", 1, 15);
			Click(sensor, "Foes ignored");
			Host.SpawnPawn(new IntVec3(1, 0, 18), Map, true);
			return sensor;
		}

		public Thing At(int x, int z) => new IntVec3(x, 0, z).GetThingList(Map).First();

		public void Tick(int ticks)
		{
			for (var i = 0; i < ticks; i++)
				Map.Tick();
		}

		public static bool Lit(Thing lamp) => lamp.TryGetComp<CompPowerTrader>().PowerOn;

		/// <summary>Clicks the thing's gizmo with that label (the nth one of them).</summary>
		public static void Click(Thing thing, string label, int nth = 0) =>
			thing.GetGizmos().OfType<Command>().Where(g => g.defaultLabel == label).ElementAt(nth).ProcessInput();

		public string Drawn(Thing thing)
		{
			Host.DrawLog.Clear();
			thing.Draw();
			thing.DrawExtraSelectionOverlays();
			return string.Join("\n", Host.DrawLog);
		}

		/// <summary>Selects the thing and opens its tab as the host does.</summary>
		public static T OpenTab<T>(Thing thing) where T : ITab, new()
		{
			Find.Selector.SingleSelectedThing = thing;
			var tab = new T();
			tab.OnOpen();
			tab.Fill();
			return tab;
		}

		/// <summary>Clicks a point of the tab's screen, then draws it afresh and returns what it shows.</summary>
		public static string Click(ITab tab, float x, float y)
		{
			Host.Click(x, y);
			tab.Fill();
			return Screen(tab);
		}

		public static string Screen(ITab tab)
		{
			tab.Fill();
			return string.Join("\n", Host.ScreenLog);
		}

		public void AssertNoErrors() => Assert.DoesNotContain(Host.LogLines, l => l.StartsWith("error") || l.StartsWith("warning"));
	}
}
