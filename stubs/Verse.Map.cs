// A stand-in for the game's map (namespace Verse): cells, the thing grid, listers, light, conditions,
// one region per map, ticking and selection. Not the game's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace Verse
{
	public struct IntVec3 : IEquatable<IntVec3>
	{
		public int x;
		public int y;
		public int z;

		public IntVec3(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static readonly IntVec3 North = new IntVec3(0, 0, 1);
		public static readonly IntVec3 East = new IntVec3(1, 0, 0);
		public static readonly IntVec3 South = new IntVec3(0, 0, -1);
		public static readonly IntVec3 West = new IntVec3(-1, 0, 0);

		public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static bool operator ==(IntVec3 a, IntVec3 b) => a.Equals(b);
		public static bool operator !=(IntVec3 a, IntVec3 b) => !a.Equals(b);

		public bool Equals(IntVec3 other) => x == other.x && y == other.y && z == other.z;

		public override bool Equals(object obj) => obj is IntVec3 other && Equals(other);

		public override int GetHashCode() => (x * 397 ^ y) * 397 ^ z;

		public bool AdjacentToCardinal(IntVec3 other) => Math.Abs(x - other.x) + Math.Abs(z - other.z) == 1 && y == other.y;

		public bool InHorDistOf(IntVec3 other, float maxDist)
		{
			float dx = x - other.x, dz = z - other.z;
			return dx * dx + dz * dz <= maxDist * maxDist;
		}

		public float DistanceTo(IntVec3 other)
		{
			float dx = x - other.x, dz = z - other.z;
			return (float)Math.Sqrt(dx * dx + dz * dz);
		}

		public Vector3 ToVector3Shifted() => new Vector3(x + 0.5f, y, z + 0.5f);

		public override string ToString() => $"({x}, {y}, {z})";

		public static IntVec3 FromString(string text)
		{
			var parts = text.Trim('(', ')', ' ').Split(',').Select(p => int.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray();
			return new IntVec3(parts[0], parts[1], parts[2]);
		}
	}

	public struct Rot4
	{
		private readonly byte rotInt;

		public Rot4(int rot)
		{
			rotInt = (byte)(((rot % 4) + 4) % 4);
		}

		public static Rot4 North => new Rot4(0);
		public static Rot4 East => new Rot4(1);
		public static Rot4 South => new Rot4(2);
		public static Rot4 West => new Rot4(3);

		public float AsAngle => rotInt * 90f;

		public Quaternion AsQuat => Quaternion.AngleAxis(AsAngle, Vector3.up);

		public override string ToString() => new[] { "North", "East", "South", "West" }[rotInt];
	}

	public struct FloatRange
	{
		public float min;
		public float max;

		public FloatRange(float min, float max)
		{
			this.min = min;
			this.max = max;
		}

		public override string ToString() => $"{min:0.###}~{max:0.###}";
	}

	public struct TargetInfo
	{
		public IntVec3 Cell;
		public Map Map;

		public TargetInfo(IntVec3 cell, Map map, bool allowNullMap = false)
		{
			Cell = cell;
			Map = map;
		}
	}

	public static class GenAdj
	{
		/// <summary>North, east, south, west.</summary>
		public static readonly IntVec3[] CardinalDirections = { IntVec3.North, IntVec3.East, IntVec3.South, IntVec3.West };

		public static IEnumerable<IntVec3> CellsAdjacentCardinal(Thing t) => CardinalDirections.Select(d => t.Position + d);
	}

	public static class GenGrid
	{
		public static bool InBounds(this IntVec3 c, Map map) => c.x >= 0 && c.z >= 0 && c.x < map.Size.x && c.z < map.Size.z;
	}

	/// <summary>Look-ups by cell; a cell outside the map holds nothing.</summary>
	public static class GridsUtility
	{
		public static List<Thing> GetThingList(this IntVec3 c, Map map) => map.ThingsAt(c);

		public static Building GetFirstBuilding(this IntVec3 c, Map map) => c.GetThingList(map).OfType<Building>().FirstOrDefault();

		public static Pawn GetFirstPawn(this IntVec3 c, Map map) => c.GetThingList(map).OfType<Pawn>().FirstOrDefault();

		public static Thing GetFirstThing(this IntVec3 c, Map map, ThingDef def) => c.GetThingList(map).FirstOrDefault(t => t.def == def);

		/// <summary>The building on the cell whose power comp is meant to carry power.</summary>
		public static Building GetTransmitter(this IntVec3 c, Map map) =>
			c.GetThingList(map).OfType<Building>().FirstOrDefault(b => b.PowerComp != null && b.PowerComp.Props.transmitsPower);

		public static Region GetRegion(this IntVec3 c, Map map) => c.InBounds(map) ? map.region : null;
	}

	public class Map
	{
		public readonly IntVec3 Size;
		internal readonly List<Thing> things = new List<Thing>();
		private readonly List<Thing>[] grid;
		public readonly List<MapComponent> components = new List<MapComponent>();
		public readonly ListerBuildings listerBuildings = new ListerBuildings();
		public readonly PowerNetManager powerNetManager;
		public readonly MapDrawer mapDrawer = new MapDrawer();
		public readonly GlowGrid glowGrid = new GlowGrid();
		public readonly ReservationManager reservationManager = new ReservationManager();
		internal readonly Region region;
		public int ticksGame;

		public Map(int size)
		{
			Size = new IntVec3(size, 1, size);
			grid = new List<Thing>[size * size];
			for (var i = 0; i < grid.Length; i++)
				grid[i] = new List<Thing>();
			powerNetManager = new PowerNetManager(this);
			region = new Region(this);
		}

		public GameConditionManager GameConditionManager { get; } = new GameConditionManager();

		public IEnumerable<IntVec3> AllCells
		{
			get
			{
				for (var z = 0; z < Size.z; z++)
					for (var x = 0; x < Size.x; x++)
						yield return new IntVec3(x, 0, z);
			}
		}

		public IEnumerable<Thing> AllThings => things;

		public T GetComponent<T>() where T : MapComponent => components.OfType<T>().FirstOrDefault();

		internal List<Thing> ThingsAt(IntVec3 c) => c.InBounds(this) ? grid[c.z * Size.x + c.x] : new List<Thing>();

		internal void Register(Thing thing)
		{
			things.Add(thing);
			ThingsAt(thing.Position).Add(thing);
			// Every building goes into allBuildingsColonist whatever its faction, while the game
			// keeps only the player's buildings in that list.
			if (thing is Building building)
				listerBuildings.allBuildingsColonist.Add(building);
		}

		internal void Deregister(Thing thing)
		{
			things.Remove(thing);
			ThingsAt(thing.Position).Remove(thing);
			if (thing is Building building)
				listerBuildings.allBuildingsColonist.Remove(building);
			reservationManager.ReleaseAllOn(thing);
		}

		internal void MoveThing(Thing thing, IntVec3 from, IntVec3 to)
		{
			ThingsAt(from).Remove(thing);
			ThingsAt(to).Add(thing);
		}

		/// <summary>One game tick: the things' ticks (rare ones every 250), the map components, then the power nets.</summary>
		public void Tick()
		{
			ticksGame++;
			foreach (var thing in things.ToList())
			{
				if (!thing.Spawned)
					continue;
				if (thing.def.tickerType == TickerType.Normal)
					thing.Tick();
				else if (thing.def.tickerType == TickerType.Rare && ticksGame % 250 == 0)
					thing.TickRare();
			}
			foreach (var component in components)
			{
				component.MapComponentTick();
				// Both calls run once per tick here, whereas the game calls MapComponentUpdate
				// once per rendered frame rather than once per tick.
				component.MapComponentUpdate();
			}
			powerNetManager.PowerNetsTick();
		}
	}

	public class ListerBuildings
	{
		/// <summary>Every spawned building.</summary>
		public readonly List<Building> allBuildingsColonist = new List<Building>();

		public IEnumerable<T> AllBuildingsColonistOfClass<T>() where T : Building => allBuildingsColonist.OfType<T>();
	}

	[Flags]
	public enum MapMeshFlag
	{
		None = 0,
		Things = 1,
		PowerGrid = 2
	}

	/// <summary>Nothing is cached here: the console draws each thing afresh, so there is no mesh to rebuild.</summary>
	public class MapDrawer
	{
		public void MapMeshDirty(IntVec3 loc, MapMeshFlag dirtyFlags)
		{
		}

		public void MapMeshDirty(IntVec3 loc, MapMeshFlag dirtyFlags, bool regenAdjacentCells, bool regenAdjacentSections)
		{
		}
	}

	/// <summary>One light level for the whole map, set by the host.</summary>
	public class GlowGrid
	{
		public float glowLevel = 1f;

		public float GameGlowAt(IntVec3 c, bool ignoreCavePlants = false) => glowLevel;
	}

	public class GameConditionManager
	{
		public readonly List<GameConditionDef> ActiveConditions = new List<GameConditionDef>();

		public bool ConditionIsActive(GameConditionDef def) => ActiveConditions.Contains(def);
	}

	/// <summary>The map's one region: every cell, with no portal.</summary>
	public class Region
	{
		private readonly Map map;
		public Building_Door portal;

		public Region(Map map)
		{
			this.map = map;
		}

		public IEnumerable<IntVec3> Cells => map.AllCells;
	}

	public delegate bool RegionEntryPredicate(Region from, Region to);

	public delegate bool RegionProcessor(Region reg);

	public static class RegionTraverser
	{
		/// <summary>Every map is one region with no neighbours, so only the root is visited.</summary>
		public static void BreadthFirstTraverse(Region root, RegionEntryPredicate entryCondition, RegionProcessor regionProcessor, int maxRegions = 999999)
		{
			if (maxRegions > 0)
				regionProcessor(root);
		}
	}

	public abstract class MapComponent
	{
		public Map map;

		protected MapComponent(Map map)
		{
			this.map = map;
		}

		public virtual void MapComponentUpdate()
		{
		}

		public virtual void MapComponentTick()
		{
		}
	}

	public class Selector
	{
		public Thing SingleSelectedThing { get; set; }
	}

	public static class Find
	{
		public static Map VisibleMap { get; set; }

		public static Selector Selector { get; } = new Selector();

		public static WindowStack WindowStack { get; } = new WindowStack();
	}
}
