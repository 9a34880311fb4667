// A stand-in for the game's things and comps (namespace Verse): making, spawning, ticking, signals,
// gizmos, inspect strings and drawing, as the mod calls them. Not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
	public enum DestroyMode
	{
		Vanish
	}

	public class Thing : IExposable, ILoadReferenceable
	{
		public ThingDef def;
		public Rot4 Rotation = Rot4.North;
		private IntVec3 position;
		private Faction factionInt;

		public string ThingID { get; set; }

		public Map Map { get; private set; }

		public bool Spawned => Map != null;

		public bool Destroyed { get; private set; }

		public IntVec3 Position
		{
			get { return position; }
			set
			{
				if (Spawned)
					Map.MoveThing(this, position, value);
				position = value;
			}
		}

		public Faction Faction => factionInt;

		public void SetFaction(Faction faction) => factionInt = faction;

		public string Label => def.label ?? def.defName;

		public string LabelCap => GenText.CapitalizeFirst(Label);

		/// <summary>
		/// Always gives def.size here, whatever Rotation is, unlike RimWorld, which swaps the x and
		/// z sides for an east or west rotation.
		/// </summary>
		public IntVec2 RotatedSize => def.size;

		public virtual Vector3 DrawPos => this.TrueCenter();

		public virtual Graphic Graphic => GraphicDatabase.Get<Graphic_Single>("Things/" + def.defName);

		/// <summary>
		/// Gives the bare ThingID in this stub, while RimWorld's Thing puts "Thing_" in front of
		/// it.
		/// </summary>
		public string GetUniqueLoadID() => ThingID;

		public virtual void PostMake()
		{
		}

		public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			Map = map;
			map.Register(this);
		}

		public virtual void DeSpawn()
		{
			var map = Map;
			map.Deregister(this);
			Map = null;
			if (this is Building building && building.PowerComp != null)
				map.powerNetManager.RebuildNets();
		}

		/// <summary>
		/// Destroying a thing that is already destroyed only sets the flag again here, while
		/// RimWorld's Thing logs an error and returns.
		/// </summary>
		public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
		{
			if (Spawned)
				DeSpawn();
			Destroyed = true;
		}

		public virtual void Tick()
		{
		}

		public virtual void TickRare()
		{
		}

		public virtual void ExposeData()
		{
		}

		public virtual string GetInspectString() => string.Empty;

		public virtual IEnumerable<Gizmo> GetGizmos()
		{
			yield break;
		}

		public virtual void Draw()
		{
			Graphic.Draw(DrawPos, Rotation, this);
		}

		public virtual void DrawExtraSelectionOverlays()
		{
		}

		public override string ToString() => ThingID;
	}

	public class ThingWithComps : Thing
	{
		private readonly List<ThingComp> comps = new List<ThingComp>();

		internal void InitializeComps()
		{
			foreach (var props in def.comps)
			{
				var comp = (ThingComp)Activator.CreateInstance(props.compClass);
				comp.parent = this;
				comp.Initialize(props);
				comps.Add(comp);
			}
		}

		/// <summary>The first comp that is a T (subclasses count).</summary>
		public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

		public override void PostMake()
		{
			base.PostMake();
			foreach (var comp in comps)
				comp.PostPostMake();
		}

		public override void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			base.SpawnSetup(map, respawningAfterLoad);
			foreach (var comp in comps)
				comp.PostSpawnSetup(respawningAfterLoad);
		}

		public override void Tick()
		{
			base.Tick();
			foreach (var comp in comps)
				comp.CompTick();
		}

		public override void TickRare()
		{
			base.TickRare();
			foreach (var comp in comps)
				comp.CompTickRare();
		}

		public override void ExposeData()
		{
			base.ExposeData();
			foreach (var comp in comps)
				comp.PostExposeData();
		}

		public void BroadcastCompSignal(string signal)
		{
			foreach (var comp in comps.ToList())
				comp.ReceiveCompSignal(signal);
			ReceiveCompSignal(signal);
		}

		protected virtual void ReceiveCompSignal(string signal)
		{
		}

		public override IEnumerable<Gizmo> GetGizmos()
		{
			foreach (var gizmo in base.GetGizmos())
				yield return gizmo;
			foreach (var comp in comps)
				foreach (var gizmo in comp.CompGetGizmosExtra())
					yield return gizmo;
		}

		public override string GetInspectString()
		{
			var parts = new List<string>();
			var own = base.GetInspectString();
			if (!string.IsNullOrEmpty(own))
				parts.Add(own);
			foreach (var comp in comps)
			{
				var text = comp.CompInspectStringExtra();
				if (!string.IsNullOrEmpty(text))
					parts.Add(text);
			}
			return string.Join("\n", parts);
		}

		public override void Draw()
		{
			base.Draw();
			foreach (var comp in comps)
				comp.PostDraw();
		}

		public override void DrawExtraSelectionOverlays()
		{
			base.DrawExtraSelectionOverlays();
			foreach (var comp in comps)
				comp.PostDrawExtraSelectionOverlays();
		}
	}

	public class ThingComp
	{
		public ThingWithComps parent;
		public CompProperties props;

		public virtual void Initialize(CompProperties props)
		{
			this.props = props;
		}

		public virtual void PostPostMake()
		{
		}

		public virtual void PostSpawnSetup(bool respawningAfterLoad)
		{
		}

		public virtual void PostExposeData()
		{
		}

		public virtual void CompTick()
		{
		}

		public virtual void CompTickRare()
		{
		}

		public virtual void ReceiveCompSignal(string signal)
		{
		}

		public virtual IEnumerable<Gizmo> CompGetGizmosExtra()
		{
			yield break;
		}

		public virtual string CompInspectStringExtra() => null;

		public virtual void PostDraw()
		{
		}

		public virtual void PostDrawExtraSelectionOverlays()
		{
		}
	}

	public class Building : ThingWithComps
	{
		public CompPower PowerComp => GetComp<CompPower>();

		/// <summary>Whether this building carries power now; by default whatever its power comp's props say.</summary>
		public virtual bool TransmitsPowerNow => PowerComp != null && PowerComp.Props.transmitsPower;
	}

	public static class ThingMaker
	{
		private static int nextId = 1;

		public static Thing MakeThing(ThingDef def) => MakeThing(def, true);

		internal static Thing MakeThing(ThingDef def, bool postMake)
		{
			var thing = (Thing)Activator.CreateInstance(def.thingClass);
			thing.def = def;
			thing.ThingID = def.defName + nextId++;
			(thing as ThingWithComps)?.InitializeComps();
			if (postMake)
				thing.PostMake();
			return thing;
		}

		/// <summary>New things never reuse an id that a loaded thing holds.</summary>
		internal static void SkipIdsPast(IEnumerable<Thing> things)
		{
			foreach (var thing in things)
			{
				var digits = new string(thing.ThingID.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
				if (digits.Length != 0 && int.Parse(digits) >= nextId)
					nextId = int.Parse(digits) + 1;
			}
		}
	}

	public static class GenSpawn
	{
		public static Thing Spawn(Thing thing, IntVec3 cell, Map map, bool respawningAfterLoad = false)
		{
			thing.Position = cell;
			thing.SpawnSetup(map, respawningAfterLoad);
			if (thing is Building building && building.PowerComp != null && !Host.loading)
				map.powerNetManager.RebuildNets();
			return thing;
		}
	}

	public static class ThingUtility
	{
		public static bool DestroyedOrNull(this Thing thing) => thing == null || thing.Destroyed;

		/// <summary>Null for a null thing, else its first comp that is a T.</summary>
		public static T TryGetComp<T>(this Thing thing) where T : ThingComp => (thing as ThingWithComps)?.GetComp<T>();

		public static Vector3 TrueCenter(this Thing thing) => Gen.TrueCenter(thing.Position, thing.Rotation, thing.RotatedSize, thing.def.Altitude);
	}

	public static class GenText
	{
		public static string CapitalizeFirst(string text) => string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);
	}
}
