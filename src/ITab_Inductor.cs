/*
 * Edits the power draw settings of a Building_PowerBridgeInductor. The inductor is reached either
 * directly or through the ConnectedInductor of a selected Building_PowerBridgeBeamer. Radio
 * buttons toggle drawlimiter between a static limit, typed as a number, and an adaptive mode with
 * compensator and overdraw sliders and two checkboxes. Every control writes straight into the
 * inductor's fields. Whichever control the mouse is over supplies the help text shown in a box
 * below.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace PowerLogic
{
    public class ITab_Inductor : ITab
    {
        static readonly Vector2 WinSize = new Vector2(400f, 500f);

        /// <summary>
        /// Text buffer for the numeric limit field, kept between frames so partly typed input
        /// survives. OnOpen seeds it from the inductor's current limit.
        /// </summary>
        private string limittext = string.Empty;
        /// <summary>
        /// Resolves to null when the selection is neither an inductor nor a beamer.
        /// </summary>
        private Building_PowerBridgeInductor Inductor
        {
            get
            {
                if ( this.SelThing is Building_PowerBridgeInductor)
                {
                    return this.SelThing as Building_PowerBridgeInductor;
                }
                else if (this.SelThing is Building_PowerBridgeBeamer)
                {
                    return (this.SelThing as Building_PowerBridgeBeamer).ConnectedInductor;
                }
                return null;
            }
        }
        public ITab_Inductor()
        {
            size = WinSize;
            labelKey = "PowerLogic.InductorTab";
        }
        public override void OnOpen()
        {
            base.OnOpen();
            limittext = Inductor.drawlimitersdraw.ToString();
        }
        protected override void FillTab()
        {
            Text.Font = GameFont.Small;
            GUI.color = Color.white;
            Rect rect = new Rect(0f, 20f, this.size.x, this.size.y - 20f).ContractedBy(20f);

            // Each hover check below overwrites tip, so the last hovered control in drawing order
            // wins. If nothing is hovered, the box stays empty.
            string tip = string.Empty;
            Rect staticRadio = new Rect(5, 20, rect.width - 10, 24f);

            // Both radio buttons are driven by the single drawlimiter flag, so exactly one of them
            // always shows as selected.
            if (Widgets.RadioButtonLabeled(staticRadio, "PowerLogic.InductorStaticDraw".Translate(), Inductor.drawlimiter))
            {
                Inductor.drawlimiter = true;
            }
            if (Mouse.IsOver(staticRadio))
            {
                tip = "PowerLogic.InductorStaticDrawDesc".Translate();
            }
            Rect adaptiveRadio = new Rect(5, staticRadio.yMax, rect.width - 10, 24f);
            if (Widgets.RadioButtonLabeled(adaptiveRadio, "PowerLogic.InductorAdaptiveDraw".Translate(), !Inductor.drawlimiter))
            {
                Inductor.drawlimiter = false;
            }

            if (Mouse.IsOver(adaptiveRadio))
            {
                tip = "PowerLogic.InductorAdaptiveDrawDesc".Translate();
            }

            Rect descRect;
            if (Inductor.drawlimiter)
            {
                Rect limiterLabel = new Rect(5f, adaptiveRadio.yMax + 5f, rect.width / 2 - 10, 31f);
                Rect limiterdraw = new Rect(limiterLabel.xMax, adaptiveRadio.yMax + 5f, rect.width / 2 - 10, 31f);
                if (Mouse.IsOver(limiterLabel) || Mouse.IsOver(limiterdraw))
                {
                    tip = "PowerLogic.InductorLimiterDesc".Translate();
                }
                Widgets.Label(limiterLabel, "PowerLogic.InductorLimiter".Translate());

                // The numeric field parses limittext into drawlimitersdraw and accepts values from
                // 0 up to int.MaxValue.
                Widgets.TextFieldNumeric(limiterdraw, ref Inductor.drawlimitersdraw, ref limittext, 0, int.MaxValue);
                descRect = new Rect(5f, limiterLabel.yMax + 5f, rect.width-10f, rect.height - limiterLabel.yMax);
            }
            else
            {
                Rect compensatorSlider = new Rect(5f, adaptiveRadio.yMax + 5f, rect.width, 31f);
                // The slider runs from 0 to 1000 in steps of 1, and its label shows the current
                // value as an integer.
                Inductor.drawchangecompensator = Widgets.HorizontalSlider(compensatorSlider, Inductor.drawchangecompensator, 0,
                    1000, false, "PowerLogic.InductorDrawCompensator".Translate(Inductor.drawchangecompensator.ToStringByStyle(ToStringStyle.Integer)), null, null, 1f);

                if (Mouse.IsOver(compensatorSlider))
                {
                    tip = "PowerLogic.InductorDrawCompensatorDesc".Translate();
                }
                Rect overdrawSlider = new Rect(5f, compensatorSlider.yMax + 5f, rect.width, 31f);
                // The overdraw slider runs from 0 to 500 in steps of 1.
                Inductor.overdraw = Widgets.HorizontalSlider(overdrawSlider, Inductor.overdraw, 0,
                    500, false, "PowerLogic.InductorOverDraw".Translate(Inductor.overdraw.ToStringByStyle(ToStringStyle.Integer)), null, null, 1f);

                if (Mouse.IsOver(overdrawSlider))
                {
                    tip = "PowerLogic.InductorOverDrawDesc".Translate();
                }

                Rect forcedOverdrawBox = new Rect(5, overdrawSlider.yMax + 5, rect.width, 24f);
                Widgets.CheckboxLabeled(forcedOverdrawBox, "PowerLogic.InductorForcedOverDraw".Translate(), ref Inductor.ForcedOverDraw);
                if (Mouse.IsOver(forcedOverdrawBox))
                {
                    tip = "PowerLogic.InductorForcedOverDrawDesc".Translate();
                }

                Rect positiveonly = new Rect(5, forcedOverdrawBox.yMax + 5, rect.width, 24f);
                // The old value is kept so that Net.UpdateAllPositive runs only in the frame where
                // the checkbox changes, not on every redraw.
                var lastpositive = Inductor.positiveonly;
                Widgets.CheckboxLabeled(positiveonly, "PowerLogic.InductorPositiveOnly".Translate(), ref Inductor.positiveonly);
                if(lastpositive != Inductor.positiveonly)
                {
                    Inductor.Net.UpdateAllPositive(Inductor);
                }

                if (Mouse.IsOver(positiveonly))
                {
                    tip = "PowerLogic.InductorPositiveOnlyDesc".Translate();
                }
                descRect = new Rect(5f, positiveonly.yMax + 5f, rect.width -10f, rect.height - positiveonly.yMax);

            }
            // Lerping from clear to white by 0.2 gives a faint grey box at 20 percent alpha behind
            // the help text.
            Widgets.DrawBoxSolid(descRect, Color.Lerp(Color.clear, Color.white, 0.2f));
            Widgets.Label(descRect, tip);
        }
        protected override void CloseTab()
        {
            base.CloseTab();
        }
    }
}
