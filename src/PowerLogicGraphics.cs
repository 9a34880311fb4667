/*
 * Loads the tab button textures once at startup and provides a clickable icon button plus a bar
 * that lays such buttons out in a wrapping grid. ButtonBar keeps ButtonPair entries in the order
 * they were added. DrawBar places them left to right, row by row, and each ButtonPair draws its
 * icon, hover highlight and tooltip and runs its action when clicked. DrawBar returns the y just
 * below the grid, so callers can place further content after it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using RimWorld;
using Verse.Sound;

namespace PowerLogic
{
    [StaticConstructorOnStartup]
    internal static class PLButtonTexDefOf
    {
        public static Texture2D Open = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/OpenDoor");
        public static Texture2D Close = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/CloseDoor");
        public static Texture2D Forbid = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/forbid");
        public static Texture2D Unforbid = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/unforbid");
        public static Texture2D Flick = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/flick");
        public static Texture2D Delay = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/Delay");
        public static Texture2D ChannelSwitch = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/ChannelSwitch");
        public static Texture2D Highlight = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/highlightMC");
        public static Texture2D OpenAct = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/OpenDoor_action");
        public static Texture2D CloseAct = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/CloseDoor_action");
        public static Texture2D ForbidAct = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/forbid_action");
        public static Texture2D UnforbidAct = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/unforbid_action");
        public static Texture2D FlickAct = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/flick_action");
        public static Texture2D DelayAct = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/Delay_action");
        public static Texture2D ChannelSwitchAct = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/ChannelSwitch_action");

        public static Texture2D OverlayI = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/I");
        public static Texture2D OverlayII = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/II");

        public static Texture2D Plus = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/Plus");
        public static Texture2D Minus = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/Minus");
        public static Texture2D Bin = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/Bin");
        public static Texture2D Up = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/up");
        public static Texture2D Down = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/down");

        public static Texture2D Copy = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/copy");
        public static Texture2D Paste = ContentFinder<Texture2D>.Get("PowerLogic/TabButtons/paste");

    }

    public class ButtonPair
    {
        /// <summary>
        /// Action run on click, before the click sound plays.
        /// </summary>
        public System.Action Trigger;
        public Texture2D Graphic;
        public string tooltip;

        public ButtonPair(ref Texture2D image, System.Action func, string tt)
        {
            this.Trigger = func;
            this.Graphic = image;
            this.tooltip = tt;
        }

        public void Draw(Rect inrect)
        {
            // The hover highlight is drawn over the icon, and the invisible button on top of both
            // catches the click.
            GUI.DrawTexture(inrect, Graphic);

            if (Mouse.IsOver(inrect))
            {   //mouse is over
                GUI.DrawTexture(inrect, PLButtonTexDefOf.Highlight);

                TooltipHandler.TipRegion(inrect, tooltip);
            }

            if (Widgets.ButtonInvisible(inrect))
            {
                Trigger();
                SoundDefOf.Click.PlayOneShotOnCamera();
            }
            return;
        }
    }

    public class ButtonBar
    {
        #region variables
        List<ButtonPair> buttons = new List<ButtonPair>();
        private const float buttonwidth = 48f;
        private float Width_;
        /// <summary>
        /// Buttons per row, fixed at construction from the width and the 48-wide button plus 2 of
        /// spacing.
        /// </summary>
        private int maxicons;
        
        public ButtonBar(float width)
        {
            this.Width_ = width;
            // Truncation rounds down: width 220 gives 220/50 = 4.4, so 4 per row. DrawBar divides
            // by this value, so the width must be at least 50.
            maxicons = (int)System.Math.Truncate(Width_ / (buttonwidth + 2));
        }

        public void AddButton(ref Texture2D image, System.Action func, string tooltip)
        {
            // Any exception while creating or adding the button is discarded, and that button is
            // left out.
            try
            {
                ButtonPair newbutton = new ButtonPair(ref image, func, tooltip);
                buttons.Add(newbutton);
            }
            catch
            {
            }
        }

        public float DrawBar(Vector2 inpoint)
        {
            // An empty bar takes no space.
            if (buttons.Count() == 0)
                return 0;
            float endpos = 0;
            int column = 0, row = 0;
            for (var i = 0; i < buttons.Count(); i++)
            {   //i is the current button id
                Rect newrect = new Rect(0f, 0f, buttonwidth, buttonwidth);
                // Integer division picks the row. With 4 per row, index 4 goes to row 1, column 0,
                // placed 50 below the first row.
                row = (int)Mathf.Floor(i / maxicons);
                newrect.y = (row*(buttonwidth+2))+inpoint.y;
                // Overwritten on each pass. Rows never decrease, so the final value is 4 below the
                // bottom of the last row.
                endpos = newrect.yMax + 4f;
                column = i % maxicons;
                newrect.x = (column*(buttonwidth+2))+inpoint.x;
                buttons[i].Draw(newrect);
            }

            return endpos;
        }

        #endregion
    }
}
