// A stand-in for the game's host program (namespace Verse): it loads a mod's data and assembly, makes
// maps, saves and loads them, and keeps the draw, screen and log lines that the console prints.
// Not the game's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using RimWorld;
using UnityEngine;

namespace Verse
{
	[AttributeUsage(AttributeTargets.Class)]
	public class StaticConstructorOnStartup : Attribute
	{
	}

	public static class Host
	{
		/// <summary>Lines added by GenDraw, Graphics.DrawMesh and Graphic.Draw.</summary>
		public static readonly List<string> DrawLog = new List<string>();
		/// <summary>Lines added by the UI controls of the screen being drawn.</summary>
		public static readonly List<string> ScreenLog = new List<string>();
		/// <summary>Log lines, messages and motes, each starting with its kind ("error: ...").</summary>
		public static readonly List<string> LogLines = new List<string>();
		public static readonly Dictionary<string, string> Keyed = new Dictionary<string, string>();

		/// <summary>The mouse point, in screen coordinates.</summary>
		public static Vector2 Hover = new Vector2(-1f, -1f);
		private static bool pendingClick;
		private static string pendingText;
		private static readonly Stack<Vector2> offsets = new Stack<Vector2>();

		private static string loadedRoot;
		private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
		internal static readonly Dictionary<string, Thing> loadedThings = new Dictionary<string, Thing>();
		internal static bool loading;

		public static void LoadMod(string modRoot)
		{
			modRoot = Path.GetFullPath(modRoot);
			if (loadedRoot == modRoot)
				return;
			loadedRoot = modRoot;
			// The mod's assembly is the one its src/ project builds.
			foreach (var project in Directory.GetFiles(Path.Combine(modRoot, "src"), "*.csproj"))
				Assembly.Load(new AssemblyName(Path.GetFileNameWithoutExtension(project)));
			typeCache.Clear();
			foreach (var folder in new[] { Path.Combine(modRoot, "stubs", "Data"), modRoot })
			{
				LoadDefFolder(Path.Combine(folder, "Defs"));
				var keyed = Path.Combine(folder, "Languages", "English", "Keyed");
				if (Directory.Exists(keyed))
					foreach (var file in Directory.GetFiles(keyed, "*.xml"))
					{
						var doc = new XmlDocument();
						doc.Load(file);
						foreach (XmlElement entry in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
							Keyed[entry.Name] = entry.InnerText;
					}
			}
			foreach (var type in AllTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
				RuntimeHelpers.RunClassConstructor(type.TypeHandle);
		}

		private static void LoadDefFolder(string folder)
		{
			if (!Directory.Exists(folder))
				return;
			foreach (var file in Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories))
			{
				var doc = new XmlDocument();
				doc.Load(file);
				foreach (XmlElement node in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
				{
					var def = (Def)ReadObject(node, ResolveType(node.Name));
					typeof(DefDatabase<>).MakeGenericType(def.GetType()).GetMethod("Add").Invoke(null, new object[] { def });
				}
			}
		}

		private static IEnumerable<Type> AllTypes()
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types.Where(t => t != null).ToArray();
				}
				foreach (var type in types)
					yield return type;
			}
		}

		/// <summary>A type by its full name or its plain name, searched in the loaded assemblies.</summary>
		private static Type ResolveType(string name)
		{
			if (!typeCache.TryGetValue(name, out var type))
			{
				type = AllTypes().FirstOrDefault(t => t.FullName == name) ?? AllTypes().FirstOrDefault(t => t.Name == name);
				if (type == null)
					throw new InvalidOperationException("No type named " + name);
				typeCache[name] = type;
			}
			return type;
		}

		/// <summary>Fills an object from XML: element name = field name, Class="..." picks a subclass, li = list item.</summary>
		private static object ReadObject(XmlElement node, Type type)
		{
			var classAttr = node.GetAttribute("Class");
			if (classAttr.Length != 0)
				type = ResolveType(classAttr);
			if (type == typeof(string))
				return node.InnerText;
			if (type == typeof(Type))
				return ResolveType(node.InnerText.Trim());
			if (type.IsEnum)
				return Enum.Parse(type, node.InnerText.Trim());
			if (type.IsPrimitive)
				return Convert.ChangeType(node.InnerText.Trim(), type, CultureInfo.InvariantCulture);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (XmlElement li in node.ChildNodes.OfType<XmlElement>())
					list.Add(ReadObject(li, type.GetGenericArguments()[0]));
				return list;
			}
			var obj = Activator.CreateInstance(type);
			foreach (XmlElement child in node.ChildNodes.OfType<XmlElement>())
			{
				var field = type.GetField(child.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
					?? throw new InvalidOperationException($"{type.Name} has no field {child.Name}");
				field.SetValue(obj, ReadObject(child, field.FieldType));
			}
			return obj;
		}

		public static Map NewMap(int size)
		{
			var map = new Map(size);
			Find.VisibleMap = map;
			foreach (var type in AllTypes().Where(t => t.IsSubclassOf(typeof(MapComponent)) && !t.IsAbstract))
				map.components.Add((MapComponent)Activator.CreateInstance(type, map));
			return map;
		}

		/// <summary>Makes a thing from its def, PostMake included, and spawns it.</summary>
		public static Thing Build(string defName, IntVec3 cell, Map map)
		{
			var thing = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(defName));
			return GenSpawn.Spawn(thing, cell, map);
		}

		public static Pawn SpawnPawn(IntVec3 cell, Map map, bool hostile)
		{
			var pawn = (Pawn)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Human"));
			pawn.SetFaction(hostile ? Faction.OfHostile : Faction.OfPlayer);
			GenSpawn.Spawn(pawn, cell, map);
			return pawn;
		}

		public static void Save(Map map, string path)
		{
			var doc = new XmlDocument();
			var root = doc.CreateElement("savegame");
			root.SetAttribute("size", map.Size.x.ToString(CultureInfo.InvariantCulture));
			doc.AppendChild(root);
			Scribe.mode = LoadSaveMode.Saving;
			try
			{
				foreach (var thing in map.things)
				{
					var node = doc.CreateElement("thing");
					node.SetAttribute("def", thing.def.defName);
					node.SetAttribute("id", thing.ThingID);
					node.SetAttribute("pos", thing.Position.ToString());
					root.AppendChild(node);
					Scribe.Enter(node, () => thing.ExposeData());
				}
			}
			finally
			{
				Scribe.mode = LoadSaveMode.Inactive;
			}
			doc.Save(path);
		}

		public static Map Load(string path)
		{
			var doc = new XmlDocument();
			doc.Load(path);
			var map = NewMap(int.Parse(doc.DocumentElement.GetAttribute("size"), CultureInfo.InvariantCulture));
			var nodes = doc.DocumentElement.ChildNodes.OfType<XmlElement>().ToList();
			var things = new List<Thing>();
			loadedThings.Clear();
			foreach (var node in nodes)
			{
				var thing = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(node.GetAttribute("def")), false);
				thing.ThingID = node.GetAttribute("id");
				thing.Position = IntVec3.FromString(node.GetAttribute("pos"));
				loadedThings[thing.ThingID] = thing;
				things.Add(thing);
			}
			ThingMaker.SkipIdsPast(things);
			loading = true;
			try
			{
				foreach (var mode in new[] { LoadSaveMode.LoadingVars, LoadSaveMode.ResolvingCrossRefs })
				{
					Scribe.mode = mode;
					for (var i = 0; i < things.Count; i++)
						Scribe.Enter(nodes[i], things[i].ExposeData);
				}
				Scribe.mode = LoadSaveMode.Inactive;
				foreach (var thing in things)
					GenSpawn.Spawn(thing, thing.Position, map, true);
				Scribe.mode = LoadSaveMode.PostLoadInit;
				for (var i = 0; i < things.Count; i++)
					Scribe.Enter(nodes[i], things[i].ExposeData);
			}
			finally
			{
				Scribe.mode = LoadSaveMode.Inactive;
				loading = false;
				loadedThings.Clear();
			}
			map.powerNetManager.RebuildNets();
			return map;
		}

		// Screen input and the screen log.

		/// <summary>Moves the mouse to the point and leaves one click there for the next control that holds it.</summary>
		public static void Click(float x, float y)
		{
			Hover = new Vector2(x, y);
			pendingClick = true;
		}

		/// <summary>Moves the mouse to the point and leaves text to be typed into the control that holds it.</summary>
		public static void Type(float x, float y, string text)
		{
			Hover = new Vector2(x, y);
			pendingText = text;
		}

		/// <summary>Drops input that no control took, once a screen has been drawn.</summary>
		internal static void EndFrame()
		{
			pendingClick = false;
			pendingText = null;
			offsets.Clear();
		}

		internal static void PushOffset(float x, float y)
		{
			var current = offsets.Count == 0 ? Vector2.zero : offsets.Peek();
			offsets.Push(new Vector2(current.x + x, current.y + y));
		}

		internal static void PopOffset()
		{
			if (offsets.Count != 0)
				offsets.Pop();
		}

		internal static Rect Absolute(Rect rect)
		{
			var offset = offsets.Count == 0 ? Vector2.zero : offsets.Peek();
			return new Rect(rect.x + offset.x, rect.y + offset.y, rect.width, rect.height);
		}

		internal static bool MouseOver(Rect rect) => Absolute(rect).Contains(Hover);

		/// <summary>Logs one control and returns its absolute rect.</summary>
		internal static Rect Control(string kind, Rect rect, string label, string state = null)
		{
			var abs = Absolute(rect);
			ScreenLog.Add($"{kind} {abs} \"{label}\"" + (state == null ? "" : " " + state));
			return abs;
		}

		/// <summary>True once, for the control whose absolute rect holds the clicked point.</summary>
		internal static bool TakeClick(Rect abs)
		{
			if (!pendingClick || !abs.Contains(Hover))
				return false;
			pendingClick = false;
			return true;
		}

		internal static string TakeText(Rect abs)
		{
			if (pendingText == null || !abs.Contains(Hover))
				return null;
			var text = pendingText;
			pendingText = null;
			return text;
		}
	}

	public static class Log
	{
		public static void Message(string text) => Write("message", text);

		public static void Warning(string text) => Write("warning", text);

		public static void Error(string text) => Write("error", text);

		internal static void Write(string kind, string text)
		{
			Host.LogLines.Add(kind + ": " + text);
			Console.WriteLine(kind + ": " + text);
		}
	}

	public static class Messages
	{
		/// <summary>
		/// Only writes the text to the log under the type's defName, where the game shows the
		/// message on screen; historical is not used here.
		/// </summary>
		public static void Message(string text, MessageTypeDef type, bool historical = true)
		{
			Log.Write("message(" + type.defName + ")", text);
		}
	}

	public static class Translator
	{
		public static string Translate(this string key, params object[] args)
		{
			if (!Host.Keyed.TryGetValue(key, out var text))
			{
				Log.Warning("Missing translation key " + key);
				return key;
			}
			return args.Length == 0 ? text : string.Format(CultureInfo.InvariantCulture, text, args);
		}
	}
}
