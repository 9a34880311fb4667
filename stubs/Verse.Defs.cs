// A stand-in for the game's defs (namespace Verse): the def types and fields that the mod and its data
// use, filled from XML by Host.LoadMod. Not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
	public class Def
	{
		public string defName;
		public string label;

		public override string ToString() => defName;
	}

	public static class DefDatabase<T> where T : Def
	{
		private static readonly List<T> defs = new List<T>();

		public static List<T> AllDefsListForReading => defs;

		public static IEnumerable<T> AllDefs => defs;

		public static void Add(T def)
		{
			defs.RemoveAll(d => d.defName == def.defName);
			defs.Add(def);
		}

		public static T GetNamedSilentFail(string defName) => defs.FirstOrDefault(d => d.defName == defName);

		public static T GetNamed(string defName, bool errorOnFail = true)
		{
			var def = GetNamedSilentFail(defName);
			if (def == null && errorOnFail)
				Log.Error($"No {typeof(T).Name} named {defName}");
			return def;
		}
	}

	public enum TickerType
	{
		Never,
		Normal,
		Rare
	}

	public enum AltitudeLayer
	{
		Building,
		Pawn,
		MetaOverlays
	}

	public struct IntVec2
	{
		public int x;
		public int z;

		public IntVec2(int x, int z)
		{
			this.x = x;
			this.z = z;
		}
	}

	public class ThingDef : Def
	{
		public Type thingClass = typeof(ThingWithComps);
		public TickerType tickerType;
		public AltitudeLayer altitudeLayer = AltitudeLayer.Building;
		public List<CompProperties> comps = new List<CompProperties>();
		public List<Type> inspectorTabs = new List<Type>();

		public IntVec2 size = new IntVec2(1, 1);

		public float Altitude => altitudeLayer.AltitudeFor();

		/// <summary>True when one of its power comps is meant to carry power.</summary>
		public bool EverTransmitsPower => comps.OfType<RimWorld.CompProperties_Power>().Any(p => p.transmitsPower);

		public static ThingDef Named(string defName) => DefDatabase<ThingDef>.GetNamed(defName);
	}

	public class CompProperties
	{
		public Type compClass = typeof(ThingComp);
	}

	public class ResearchProjectDef : Def
	{
		/// <summary>Set by the host; there is no research in the stand-in.</summary>
		public bool IsFinished { get; set; }
	}

	public class GameConditionDef : Def
	{
	}

	public class KeyBindingDef : Def
	{
	}

	public class SoundDef : Def
	{
	}

	public class MessageTypeDef : Def
	{
	}

	public class JobDef : Def
	{
		public Type driverClass;
	}

	public class WorkGiverDef : Def
	{
		public Type giverClass;
		private RimWorld.WorkGiver worker;

		public RimWorld.WorkGiver Worker
		{
			get
			{
				if (worker == null)
				{
					worker = (RimWorld.WorkGiver)Activator.CreateInstance(giverClass);
					worker.def = this;
				}
				return worker;
			}
		}
	}

	public class ReservationLayerDef : Def
	{
	}
}
