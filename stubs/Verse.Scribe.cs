// A stand-in for the game's saving (namespace Verse): Scribe writes and reads one XML file for
// Host.Save and Host.Load, each thing in its own element. Not the game's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using UnityEngine;

namespace Verse
{
	public interface IExposable
	{
		void ExposeData();
	}

	public interface ILoadReferenceable
	{
		string GetUniqueLoadID();
	}

	public enum LoadSaveMode
	{
		Inactive,
		Saving,
		LoadingVars,
		ResolvingCrossRefs,
		PostLoadInit
	}

	public enum LookMode
	{
		Deep
	}

	public static class Scribe
	{
		public static LoadSaveMode mode = LoadSaveMode.Inactive;
		private static XmlElement current;

		/// <summary>Runs the action with node as the element that values are written to or read from.</summary>
		internal static void Enter(XmlElement node, Action action)
		{
			var outer = current;
			current = node;
			try
			{
				action();
			}
			finally
			{
				current = outer;
			}
		}

		internal static XmlElement Write(string label, string text)
		{
			var node = current.OwnerDocument.CreateElement(label);
			node.InnerText = text ?? "";
			current.AppendChild(node);
			return node;
		}

		internal static XmlElement Child(string label) => current.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == label);
	}

	public static class Scribe_Values
	{
		public static void Look<T>(ref T value, string label, T defaultValue = default(T), bool forceSave = false)
		{
			if (Scribe.mode == LoadSaveMode.Saving)
			{
				if (value != null)
					Scribe.Write(label, Format(value));
			}
			else if (Scribe.mode == LoadSaveMode.LoadingVars)
			{
				var node = Scribe.Child(label);
				value = node == null ? defaultValue : (T)Parse(node.InnerText, typeof(T));
			}
		}

		private static string Format(object value) =>
			value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();

		private static object Parse(string text, Type type)
		{
			if (type == typeof(string))
				return text;
			if (type.IsEnum)
				return Enum.Parse(type, text);
			if (type == typeof(IntVec3))
				return IntVec3.FromString(text);
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}
	}

	public static class Scribe_References
	{
		/// <summary>Saves the thing's id; on load the id is resolved against the loaded things in ResolvingCrossRefs.</summary>
		public static void Look<T>(ref T refee, string label) where T : ILoadReferenceable
		{
			if (Scribe.mode == LoadSaveMode.Saving)
			{
				if (refee != null)
					Scribe.Write(label, refee.GetUniqueLoadID());
			}
			else if (Scribe.mode == LoadSaveMode.ResolvingCrossRefs)
			{
				var node = Scribe.Child(label);
				refee = node != null && Host.loadedThings.TryGetValue(node.InnerText, out var thing) && thing is T found ? found : default(T);
			}
		}
	}

	public static class Scribe_Collections
	{
		/// <summary>Deep lists only: each item exposes its own data inside an li element.</summary>
		public static void Look<T>(ref List<T> list, string label, LookMode lookMode) where T : IExposable
		{
			if (Scribe.mode == LoadSaveMode.Saving)
			{
				if (list == null)
					return;
				var node = Scribe.Write(label, null);
				foreach (var item in list)
				{
					var li = node.OwnerDocument.CreateElement("li");
					node.AppendChild(li);
					Scribe.Enter(li, item.ExposeData);
				}
				return;
			}
			var listNode = Scribe.Child(label);
			if (Scribe.mode == LoadSaveMode.LoadingVars)
				list = listNode == null ? null : new List<T>();
			if (listNode == null || list == null)
				return;
			var items = listNode.ChildNodes.OfType<XmlElement>().ToList();
			for (var i = 0; i < items.Count; i++)
			{
				if (Scribe.mode == LoadSaveMode.LoadingVars)
					list.Add((T)Activator.CreateInstance(typeof(T)));
				Scribe.Enter(items[i], list[i].ExposeData);
			}
		}
	}
}
