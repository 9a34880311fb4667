/*
 * Edits the ordered list of door actions held by the selected thing's CompRemoteDoor. OnOpen
 * builds a button bar whose buttons append new actions. FillTab draws each action as a row with
 * its icon, value adjusters, reorder arrows and a delete button, and it changes the list directly
 * while drawing. A static clipboard shared by every instance of this tab copies one door's list so
 * it can be pasted onto another. FillTab draws the bar, so OnOpen must have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace PowerLogic
{

    public class ITab_DoorMacro : ITab
    {
        /// <summary>
        /// Static, so a copy taken on one door survives reselection and can be pasted onto any
        /// other door. It holds clones, not the door's own entries.
        /// </summary>
        static private List<CompRemoteDoor.DoorAction> Copyaction = new List<CompRemoteDoor.DoorAction>();

        /// <summary>
        /// Created in OnOpen. FillTab draws it and uses its returned value as the top of the scroll
        /// area.
        /// </summary>
        private ButtonBar bar;
        static readonly Vector2 WinSize = new Vector2(400f, 400f);
        /// <summary>
        /// Scroll offset of the action list, kept between frames.
        /// </summary>
        private Vector2 scrollpos;

        /// <summary>
        /// Looked up again on every use, so each button and row acts on whichever thing is selected
        /// at that moment.
        /// </summary>
        private CompRemoteDoor GetDoorComp
        {
            get
            {
                return SelThing.TryGetComp<CompRemoteDoor>();
            }
        }

        public ITab_DoorMacro()
        {
            size = ITab_DoorMacro.WinSize;
            labelKey = "PowerLogic.DoorMacro";
        }
        public override void OnOpen()
        {
            // Each opening replaces the previous bar with a new one.
            this.bar = new ButtonBar(WinSize.x);
            // Each button appends one action at the end of the list with 60 as its starting info
            // value. List order is the order in which the rows are shown.
            this.bar.AddButton(ref PLButtonTexDefOf.Open, () =>
            {
                GetDoorComp.ActionList.Add(new CompRemoteDoor.DoorAction("DoorAddOpenAction", 60));

            }, "PowerLogic.DoorAddOpenAction".Translate());
            this.bar.AddButton(ref PLButtonTexDefOf.Close, () =>
            {
                GetDoorComp.ActionList.Add(new CompRemoteDoor.DoorAction("DoorAddCloseAction", 60));

            }, "PowerLogic.DoorAddCloseAction".Translate());
            // The tooltip passes a literal X in place of a seconds value, because the delay is
            // only adjusted afterwards on its own row.
            this.bar.AddButton(ref PLButtonTexDefOf.Delay, () => {
                GetDoorComp.ActionList.Add(new CompRemoteDoor.DoorAction("DoorDelay", 60));
            }, "PowerLogic.DoorDelay".Translate("X"));
            this.bar.AddButton(ref PLButtonTexDefOf.Flick, () =>
            {
                GetDoorComp.ActionList.Add(new CompRemoteDoor.DoorAction("DoorFlickOff", 60));

            }, "PowerLogic.DoorFlickOff".Translate());
            this.bar.AddButton(ref PLButtonTexDefOf.Forbid, () =>
            {
                GetDoorComp.ActionList.Add(new CompRemoteDoor.DoorAction("DoorForbid", 60));
            }, "PowerLogic.DoorForbid".Translate());

            this.bar.AddButton(ref PLButtonTexDefOf.Unforbid, () =>
            {
                GetDoorComp.ActionList.Add(new CompRemoteDoor.DoorAction("DoorUnforbid", 60));
            }, "PowerLogic.DoorUnforbid".Translate());

            // Channel switch actions carry a mode (1 or 2) in dataint1 and a channel in dataint2.
            // With hasresearch the player picks the mode from a float menu. Without it, the action
            // is added directly as mode 1 on GetChannel1.
            this.bar.AddButton(ref PLButtonTexDefOf.ChannelSwitch, () =>
            {
                if (GetDoorComp.hasresearch)
                {
                    List<FloatMenuOption> list = new List<FloatMenuOption>();

                    list.Add(new FloatMenuOption("PowerLogic.DoorChannelSwitch1".Translate(), () =>
                    {
                        GetDoorComp.ActionList.Add(new CompRemoteDoor.DoorAction("DoorChannelSwitch", 60, 1,
                            GetDoorComp.GetChannel1()));
                    }));

                    // When GetChannel2 returns -1, a mode 2 action falls back to GetChannel1 for
                    // its starting channel. For example, channels 4 and -1 give mode 2 on channel
                    // 4.
                    if (GetDoorComp.GetChannel2() == -1)
                    {
                        list.Add(new FloatMenuOption("PowerLogic.DoorChannelSwitch2".Translate(), () =>
                        {
                            GetDoorComp.ActionList.Add(new CompRemoteDoor.DoorAction("DoorChannelSwitch", 60, 2,
                                GetDoorComp.GetChannel1()));
                        }));
                    }
                    else
                    {
                        list.Add(new FloatMenuOption("PowerLogic.DoorChannelSwitch2".Translate(), () =>
                        {
                            GetDoorComp.ActionList.Add(new CompRemoteDoor.DoorAction("DoorChannelSwitch", 60, 2,
                                        GetDoorComp.GetChannel2()));
                        }));
                    }
                    FloatMenu window = new FloatMenu(list);
                    Find.WindowStack.Add(window);
                }
                else
                {
                    GetDoorComp.ActionList.Add(new CompRemoteDoor.DoorAction("DoorChannelSwitch", 60, 1,
                               GetDoorComp.GetChannel1()));

                }
            }, "PowerLogic.DoorChannelSwitch".Translate());

            base.OnOpen();
        }
        protected override void FillTab()
        {

            // The bar is drawn at y 20, and the value it returns becomes the top edge of the
            // scroll area.
            float barhigh = this.bar.DrawBar(new Vector2(0, 20));
            // The bottom 50 pixels stay outside the scroll view, which leaves room for the copy
            // and paste buttons at y 360.
            Rect outRect = new Rect(0, barhigh, WinSize.x, WinSize.y - barhigh - 50f);
            // Each row is 32 high, so five actions need a view 160 high. Longer lists scroll.
            float height = 32f * GetDoorComp.ActionList.Count();
            Rect viewRect = new Rect(0f, 0f, 395f, height);

            Widgets.BeginScrollView(outRect, ref this.scrollpos, viewRect, true);
            for (int i = 0; i < GetDoorComp.ActionList.Count(); i++)
            {
                Rect rect = new Rect(5, 32 * i, 395, 30);
                // Odd rows get a highlight, so the list is striped.
                if (i % 2 == 1)
                {
                    Widgets.DrawHighlight(rect);
                }
                Rect iconRect = new Rect(5, rect.y, 32, 32);
                Rect plusRect = new Rect(140, rect.y, 30, 30);
                Rect minusRect = new Rect(180, rect.y, 30, 30);
                // The switch below fills in icon and tip. An empty tip later falls back to the
                // action's plain translation key.
                Texture2D icon = null;
                Rect labelRect = new Rect(40, rect.y + 2, 100, 32);

                string tip = string.Empty;

                // The action Name serves both as the row type and as the suffix of its translation
                // key.
                switch (GetDoorComp.ActionList[i].Name)
                {
                    case "DoorAddOpenAction":
                        icon = PLButtonTexDefOf.OpenAct;
                        break;
                    case "DoorAddCloseAction":
                        icon = PLButtonTexDefOf.CloseAct;
                        break;
                    case "DoorDelay":
                        {
                            icon = PLButtonTexDefOf.DelayAct;

                            // Delay rows show the action's Seconds() in the label beside the icon.
                            Widgets.Label(labelRect, GetDoorComp.ActionList[i].Seconds().ToString());

                            if (Widgets.ButtonImage(plusRect, PLButtonTexDefOf.Plus))
                            {
                                // Plus builds a replacement action with the same name and info
                                // raised by 60, and stores it back at index i.
                                CompRemoteDoor.DoorAction action = new CompRemoteDoor.DoorAction(GetDoorComp.ActionList[i].Name,
                                        GetDoorComp.ActionList[i].info + 60);
                                GetDoorComp.ActionList[i] = action;
                            }
                            if (Widgets.ButtonImage(minusRect, PLButtonTexDefOf.Minus))
                            {
                                // Minus steps down only while info is above 0, so a delay of 60
                                // can go to 0 but no lower.
                                if (GetDoorComp.ActionList[i].info > 0)
                                {
                                    CompRemoteDoor.DoorAction action = new CompRemoteDoor.DoorAction(GetDoorComp.ActionList[i].Name,
                                        GetDoorComp.ActionList[i].info - 60);
                                    GetDoorComp.ActionList[i] = action;
                                }
                            }
                            // The delay tooltip translates its key with the current seconds passed
                            // as the argument.
                            tip = ("PowerLogic." + GetDoorComp.ActionList[i].Name).Translate(GetDoorComp.ActionList[i].Seconds().ToString());
                        }
                        break;
                    case "DoorFlickOff":
                        icon = PLButtonTexDefOf.FlickAct;
                        break;
                    case "DoorForbid":
                        icon = PLButtonTexDefOf.ForbidAct;
                        break;
                    case "DoorUnforbid":
                        icon = PLButtonTexDefOf.UnforbidAct;
                        break;
                    case "DoorChannelSwitch":
                        {
                            // The label shows the channel number held in dataint2.
                            Widgets.Label(labelRect, GetDoorComp.ActionList[i].dataint2.ToString());
                            Rect overlayrect = new Rect(iconRect.x + 18, iconRect.y, 16f, 16f);
                            icon = PLButtonTexDefOf.ChannelSwitchAct;

                            if (GetDoorComp.hasresearch)
                            {
                                if (GetDoorComp.ActionList[i].dataint1 == 1)
                                {
                                    GUI.DrawTexture(overlayrect, PLButtonTexDefOf.OverlayI);
                                }
                                else if (GetDoorComp.ActionList[i].dataint1 == 2)
                                {
                                    GUI.DrawTexture(overlayrect, PLButtonTexDefOf.OverlayII);
                                }
                            }
                            // Plus and minus are hidden at the limits, so a channel that starts
                            // between Props.MinChannel and Props.MaxChannel stays within them. For
                            // example, with limits 1 and 8, a row at 8 shows only minus.
                            if (GetDoorComp.ActionList[i].dataint2 < GetDoorComp.Props.MaxChannel)
                            {
                                if (Widgets.ButtonImage(plusRect, PLButtonTexDefOf.Plus))
                                {
                                    // The replacement keeps name, info and mode, and changes only
                                    // the channel by one.
                                    CompRemoteDoor.DoorAction action = new CompRemoteDoor.DoorAction(GetDoorComp.ActionList[i].Name,
                                      GetDoorComp.ActionList[i].info, GetDoorComp.ActionList[i].dataint1, GetDoorComp.ActionList[i].dataint2 + 1);
                                    GetDoorComp.ActionList[i] = action;
                                }
                            }
                            if (GetDoorComp.ActionList[i].dataint2 > GetDoorComp.Props.MinChannel)
                            {
                                if (Widgets.ButtonImage(minusRect, PLButtonTexDefOf.Minus))
                                {
                                    CompRemoteDoor.DoorAction action = new CompRemoteDoor.DoorAction(GetDoorComp.ActionList[i].Name,
                                    GetDoorComp.ActionList[i].info, GetDoorComp.ActionList[i].dataint1, GetDoorComp.ActionList[i].dataint2 - 1);
                                    GetDoorComp.ActionList[i] = action;
                                }

                            }
                            // The tooltip key ends in the mode number, for example
                            // PowerLogic.DoorChannelSwitch2.
                            tip = ("PowerLogic." + GetDoorComp.ActionList[i].Name + GetDoorComp.ActionList[i].dataint1.ToString()).Translate();
                        }
                        break;
                }


                Rect up = new Rect(220, rect.y, 30, 30);
                Rect down = new Rect(250, rect.y, 30, 30);
                // Up swaps the row with the one above it. The first row has no up button.
                if (i != 0 && GetDoorComp.ActionList.Count() != 1)
                {
                    if (Widgets.ButtonImage(up, PLButtonTexDefOf.Up))
                    {
                        CompRemoteDoor.DoorAction action = GetDoorComp.ActionList[i];
                        GetDoorComp.ActionList[i] = GetDoorComp.ActionList[i - 1];
                        GetDoorComp.ActionList[i - 1] = action;
                    }
                }
                // Down swaps the row with the one below it and is hidden on the last row, so a
                // swap never indexes past the list.
                if (i != GetDoorComp.ActionList.Count() - 1)
                {
                    if (Widgets.ButtonImage(down, PLButtonTexDefOf.Down))
                    {
                        CompRemoteDoor.DoorAction action = GetDoorComp.ActionList[i];
                        GetDoorComp.ActionList[i] = GetDoorComp.ActionList[i + 1];
                        GetDoorComp.ActionList[i + 1] = action;
                    }
                }

                // Row types not matched above leave icon null.
                GUI.DrawTexture(iconRect, icon);
                if (tip == string.Empty)
                {
                    tip = ("PowerLogic." + GetDoorComp.ActionList[i].Name).Translate();
                }
                // The tooltip is registered only while the mouse is over the row.
                if (Mouse.IsOver(rect))
                {
                    TooltipHandler.TipRegion(rect, tip);
                }
                // Removing at i shifts later actions up one index. The loop bound reads Count() on
                // each pass, so the loop stops at the end of the shortened list.
                if (Widgets.ButtonImage(new Rect(320, rect.y, 32, 32), PLButtonTexDefOf.Bin))
                {
                    GetDoorComp.ActionList.RemoveAt(i);
                }
            }
            Widgets.EndScrollView();

            Rect copybut = new Rect(320, 360, 32, 32);
            Rect pastebut = new Rect(360, 360, 32, 32);

            // Copy replaces the clipboard with clones of this door's actions, so later edits on
            // this door leave the copy unchanged.
            if (Widgets.ButtonImage(copybut, PLButtonTexDefOf.Copy))
            {
                Copyaction.Clear();
                foreach (var c in GetDoorComp.ActionList)
                {
                    Copyaction.Add(c.Clone());
                }
            }
            // Paste is shown only when the clipboard is not empty. It appends clones after the
            // existing actions rather than replacing them, so pasting twice repeats the sequence
            // twice. Cloning means the doors never share entries.
            if (Copyaction.Count() != 0)
            {
                if (Widgets.ButtonImage(pastebut, PLButtonTexDefOf.Paste))
                {
                    foreach (var c in Copyaction)
                    {
                        GetDoorComp.ActionList.Add(c.Clone());
                    }
                }
            }
        }
    }
}
