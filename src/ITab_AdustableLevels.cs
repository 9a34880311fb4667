/*
 * Draws the settings tab for a Building_CutoffSwitch and writes every edit straight into the
 * selected switch's fields on each GUI pass. Two radio buttons pick low or high cutoff, and a
 * range slider sets the cutoff band within 0 to 1. A checkbox sets ShortGrab, and while it is set
 * a slider for maxnest is shown.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.Sound;

namespace PowerLogic
{
    [StaticConstructorOnStartup]
    public class ITab_AdustableLevels : ITab
    {
        static readonly Vector2 WinSize = new Vector2(370f, 220f);

        private Building_CutoffSwitch CutoffSwitch
        {
            get
            {
                return (Building_CutoffSwitch)SelThing;
            }
        }
        public ITab_AdustableLevels()
        {
            size = ITab_AdustableLevels.WinSize;
            labelKey = "PowerLogic.CutoffSettings";
        }
        protected override void FillTab()
        {
            Text.Font = GameFont.Small;
            Rect rect = new Rect(0f, 20f, size.x, size.y - 20f).ContractedBy(10f);
            GUI.BeginGroup(rect);

            // Controls are drawn only when the selection is a cutoff switch. The group is begun
            // and ended either way, so the GUI begin and end calls stay paired.
            if (this.SelThing is Building_CutoffSwitch)
            {
                Rect lowCutoffRadio = new Rect(0f, 0f, rect.width, 24f);
                GUI.color = Color.white;
                if (Widgets.RadioButtonLabeled(lowCutoffRadio, "PowerLogic.LowBatCutOff".Translate(), CutoffSwitch.LowCutOff))
                {
                    CutoffSwitch.LowCutOff = true;
                }
                if (Widgets.RadioButtonLabeled(new Rect(0f, lowCutoffRadio.yMax, rect.width, 24f), "PowerLogic.HighBatCutOff".Translate(), CutoffSwitch.HighCutOff))
                {
                    CutoffSwitch.HighCutOff = true;
                }
                Rect rangeRect = new Rect(0f, 80f, rect.width, 31f);
                // The range is edited in place through ref and kept within 0 to 1. The 1 is the
                // widget's control id.
                Widgets.FloatRange(rangeRect, 1, ref CutoffSwitch.range, 0f, 1f, "PowerLogic.CutoffRange");
                Rect shortRangeBox = new Rect(0f, rangeRect.yMax + 5f, rect.width, 24f);
                Widgets.CheckboxLabeled(shortRangeBox, "PowerLogic.BatShortRange".Translate(), ref CutoffSwitch.ShortGrab);
                if (CutoffSwitch.ShortGrab)
                {
                    Rect nestSlider = new Rect(0f, shortRangeBox.yMax, rect.width, 31f);
                    // The slider returns a float between 1 and 10, and the int cast truncates it,
                    // so 3.8 is stored as 3.
                    CutoffSwitch.maxnest = (int)Widgets.HorizontalSlider(nestSlider, CutoffSwitch.maxnest, 1, 10);
                }
            }

            GUI.EndGroup();
        }
    }
}
