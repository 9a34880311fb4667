// A stand-in for the game's UI (namespace Verse): gizmos, inspector tabs, widgets, windows and motes.
// Each control adds one line to Host.ScreenLog (kind, absolute rect, label, state) and takes the
// host's one pending click or typed text when its rect holds the mouse point. Not the game's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Verse
{
	public abstract class Gizmo
	{
	}

	public class Command : Gizmo
	{
		public Texture icon;
		public string defaultLabel;
		public string defaultDesc;
		public KeyBindingDef hotKey;
		public Color defaultIconColor = Color.white;

		public virtual void ProcessInput()
		{
		}
	}

	public class Command_Action : Command
	{
		public Action action;

		public override void ProcessInput() => action();
	}

	public class Command_Toggle : Command
	{
		public Func<bool> isActive;
		public Action toggleAction;

		public override void ProcessInput() => toggleAction();
	}

	public enum GameFont
	{
		Tiny,
		Small,
		Medium
	}

	public static class Text
	{
		public static GameFont Font { get; set; } = GameFont.Small;
	}

	public static class Mouse
	{
		public static bool IsOver(Rect rect) => Host.MouseOver(rect);
	}

	public static class TooltipHandler
	{
		public static void TipRegion(Rect rect, string tip) => Host.Control("tooltip", rect, tip);
	}

	public static class Widgets
	{
		public static void Label(Rect rect, string label) => Host.Control("label", rect, label);

		public static bool ButtonImage(Rect butRect, Texture2D tex) => Host.TakeClick(Host.Control("button", butRect, tex?.name));

		public static bool ButtonInvisible(Rect butRect, bool doMouseoverSound = true) => Host.TakeClick(Host.Control("invisible-button", butRect, ""));

		public static bool RadioButtonLabeled(Rect rect, string labelText, bool chosen) =>
			Host.TakeClick(Host.Control("radio", rect, labelText, chosen ? "chosen" : "not chosen"));

		public static void CheckboxLabeled(Rect rect, string label, ref bool checkOn)
		{
			if (Host.TakeClick(Host.Absolute(rect)))
				checkOn = !checkOn;
			Host.Control("checkbox", rect, label, checkOn ? "checked" : "unchecked");
		}

		/// <summary>A click moves the value to the clicked fraction of the width, rounded to roundTo when that is positive.</summary>
		public static float HorizontalSlider(Rect rect, float value, float leftValue, float rightValue, bool middleAlignment = false,
			string label = null, string leftAlignedLabel = null, string rightAlignedLabel = null, float roundTo = -1f)
		{
			var abs = Host.Absolute(rect);
			if (Host.TakeClick(abs))
			{
				value = leftValue + ClickFraction(abs) * (rightValue - leftValue);
				if (roundTo > 0f)
					value = (float)Math.Round(value / roundTo) * roundTo;
			}
			Host.Control("slider", rect, label, value.ToString("0.###", CultureInfo.InvariantCulture));
			return value;
		}

		/// <summary>A click moves the nearer handle to the clicked fraction of the width.</summary>
		public static void FloatRange(Rect rect, int id, ref FloatRange range, float min = 0f, float max = 1f, string labelKey = null)
		{
			var abs = Host.Absolute(rect);
			if (Host.TakeClick(abs))
			{
				var value = min + ClickFraction(abs) * (max - min);
				if (Math.Abs(value - range.min) <= Math.Abs(value - range.max))
					range.min = value;
				else
					range.max = value;
			}
			Host.Control("range", rect, labelKey?.Translate(), range.ToString());
		}

		public static void TextFieldNumeric(Rect rect, ref float val, ref string buffer, float min = 0f, float max = 1e9f)
		{
			var typed = Host.TakeText(Host.Absolute(rect));
			if (typed != null)
			{
				buffer = typed;
				if (float.TryParse(typed, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
				{
					val = Mathf.Clamp(parsed, min, max);
					if (val != parsed)
						buffer = val.ToString(CultureInfo.InvariantCulture);
				}
			}
			Host.Control("textfield", rect, buffer);
		}

		private static float ClickFraction(Rect abs) => Mathf.Clamp01((Host.Hover.x - abs.x) / (abs.width - 1));

		public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect, bool showScrollbars = true)
		{
			Host.Control("scrollview", outRect, "", $"view {viewRect}");
			Host.PushOffset(outRect.x - scrollPosition.x, outRect.y - scrollPosition.y);
		}

		public static void EndScrollView() => Host.PopOffset();

		public static void DrawHighlight(Rect rect) => Host.Control("highlight", rect, "");

		public static void DrawHighlightSelected(Rect rect) => Host.Control("highlight-selected", rect, "");

		public static void DrawHighlightIfMouseover(Rect rect)
		{
			if (Mouse.IsOver(rect))
				DrawHighlight(rect);
		}

		public static void DrawBoxSolid(Rect rect, Color color) => Host.Control("box", rect, "", color.ToString());
	}

	/// <summary>An inspector tab: the host opens it, draws it with Fill and closes it with Close.</summary>
	public abstract class ITab
	{
		public Vector2 size;
		public string labelKey;

		protected Thing SelThing => Find.Selector.SingleSelectedThing;

		public virtual void OnOpen()
		{
		}

		protected abstract void FillTab();

		protected virtual void CloseTab()
		{
		}

		/// <summary>Draws the tab once into a fresh screen log with the pending input, which is then dropped.</summary>
		public void Fill()
		{
			Host.ScreenLog.Clear();
			Host.ScreenLog.Add($"tab \"{labelKey.Translate()}\" size {size}");
			try
			{
				FillTab();
			}
			finally
			{
				Host.EndFrame();
			}
		}

		public void Close() => CloseTab();
	}

	/// <summary>A window that waits for the host to pick one of its numbered choices.</summary>
	public abstract class Window
	{
		internal readonly List<KeyValuePair<string, Action>> choices = new List<KeyValuePair<string, Action>>();

		public IEnumerable<string> ChoiceLabels => choices.Select(c => c.Key);
	}

	public class WindowStack
	{
		private readonly List<Window> windows = new List<Window>();

		public int Count => windows.Count;

		public Window Top => windows.LastOrDefault();

		public void Add(Window window) => windows.Add(window);

		/// <summary>Closes the top window and runs its choice number index.</summary>
		public void Pick(int index)
		{
			var window = Top;
			windows.Remove(window);
			window.choices[index].Value?.Invoke();
		}
	}

	public class FloatMenuOption
	{
		public string Label;
		public Action action;

		public FloatMenuOption(string label, Action action)
		{
			Label = label;
			this.action = action;
		}
	}

	public class FloatMenu : Window
	{
		public FloatMenu(List<FloatMenuOption> options)
		{
			foreach (var option in options)
				choices.Add(new KeyValuePair<string, Action>(option.Label, option.action));
		}
	}

	public class Dialog_MessageBox : Window
	{
		public string text;

		/// <summary>Choice 0 confirms and runs the action; choice 1 cancels.</summary>
		public static Dialog_MessageBox CreateConfirmation(string text, Action confirmedAct, bool destructive = false)
		{
			var box = new Dialog_MessageBox { text = text };
			box.choices.Add(new KeyValuePair<string, Action>("Confirm", confirmedAct));
			box.choices.Add(new KeyValuePair<string, Action>("Cancel", null));
			return box;
		}
	}

	public static class MoteMaker
	{
		public static void ThrowText(Vector3 loc, Map map, string text, Color color, float timeBeforeStartFadeout = -1f)
		{
			Log.Write("mote", text);
		}
	}
}
