/*
 * A powered building that reads the light level at its own cell every tick and passes power
 * through only while that level is on the chosen side of an adjustable threshold. Tick compares
 * the reading with the threshold and calls update, which changes ison and informs the map's power
 * network only when the output flips. TransmitsPowerNow also requires the flick switch to be on.
 * The stored reading feeds both the four light bars drawn around the building and the inspect
 * text. Gizmos raise or lower the threshold and choose whether power passes in brightness or in
 * darkness, and ExposeData saves all four state fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;
using UnityEngine;
using Verse.AI;
using Verse.Sound;
using System.Text;
using RimWorld;

namespace PowerLogic
{
    /// <summary>
    /// The attribute has the game run the static initializers below at startup, after content is
    /// loaded, so the material, graphic and texture lookups find their assets.
    /// </summary>
    [StaticConstructorOnStartup]
    public class Building_LightSensor : Building
    {
        private static readonly Vector2 BarSize = new Vector2(0.19f, 0.1f);
        private static readonly Material FilledMat = SolidColorMaterials.SimpleSolidColorMaterial(new Color(0.9f, 0.85f, 0.2f));
        private static readonly Material OffMat = SolidColorMaterials.SimpleSolidColorMaterial(new Color(0.75f, 0.15f, 0.1f));
        private static readonly Material UnfilledMat = SolidColorMaterials.SimpleSolidColorMaterial(new Color(0.6f, 0.57f, 0.5f));
        public static readonly Graphic GraphicOn = GraphicDatabase.Get<Graphic_Single>("Things/Buildings/PowerLogic/LightSwitch_On");
        public static readonly Graphic GraphicOff = GraphicDatabase.Get<Graphic_Single>("Things/Buildings/PowerLogic/LightSwitch_Off");
        public static readonly Texture2D ThresholdUp = ContentFinder<Texture2D>.Get("PowerLogic/LightThresholdUp");
        public static readonly Texture2D ThresholdDown = ContentFinder<Texture2D>.Get("PowerLogic/LightThresholdDown");
        public static readonly Texture2D DayNightTex = ContentFinder<Texture2D>.Get("PowerLogic/DayNight");
        /// <summary>
        /// Fetched in SpawnSetup and again after loading. Tick, Draw and TransmitsPowerNow
        /// dereference it, so it must be set before any of them runs.
        /// </summary>
        private CompFlickable flicker;
        /// <summary>
        /// Distance from the building's centre at which each of the four light bars is drawn.
        /// </summary>
        private const float offset = 0.35f;
        /// <summary>
        /// threshold is the light level the reading is compared with. currentlight is the last
        /// reading, refreshed every tick and used directly as the bar fill fraction.
        /// </summary>
        private float threshold = 0.5f, currentlight;
        /// <summary>
        /// hicutoff selects the mode: true passes power when brighter than the threshold, false
        /// when darker. ison is the sensor's output before the flick switch is applied.
        /// </summary>
        private bool hicutoff, ison;

        public override Graphic Graphic
        {
            get
            {
                if (ison) //turn on/off between values in tick as opposed to just getting graphic.
                    return GraphicOn;
                return GraphicOff;
            }
        }

        public bool HighCutoff
        {
            get { return hicutoff; }
            set
            {
                if (value == hicutoff) return;
                hicutoff = value;
            }
        }

        public override Boolean TransmitsPowerNow
        {
            // Power passes only when the light condition holds and the switch is flicked on;
            // either one alone is not enough.
            get { return (ison && flicker.SwitchIsOn); }
        }

        private float GetLight()
        {
            return Map.glowGrid.GameGlowAt(Position, false);
        }

        public override void Tick()
        {
            base.Tick();
            // The reading is refreshed even while switched off, so the bars and inspect text stay
            // current.
            currentlight = GetLight();
            // While switched off, ison keeps whatever value it had; ReceiveCompSignal clears it
            // when the switch is flicked off.
            if (flicker.SwitchIsOn)
            {
                // A reading exactly equal to the threshold fails in both modes: with threshold 0.5
                // and light 0.5, neither 0.5 > 0.5 nor 0.5 < 0.5 holds, so the output goes off.
                if (hicutoff)
                {    //off for dark
                    if (currentlight > threshold)
                    {
                        update(true);
                    }
                    else
                    {
                        update(false);
                    }
                }
                else
                {    //on for dark
                    if (currentlight < threshold)
                    {
                        update(true);
                    }
                    else
                    {
                        update(false);
                    }
                }
            }
        }

        private void update(Boolean value)
        {
            // The power network is told only when the output actually flips, not on every tick.
            if (ison != value)
            {
                ison = value;
                Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(this.PowerComp);
            }
        }


        protected override void ReceiveCompSignal(String signal)
        {
            base.ReceiveCompSignal(signal);
            // Forcing the output off means that after the switch is flicked back on, Tick starts
            // from off and notifies the network if the light condition holds.
            if (signal == "FlickedOff")
            {
                update(false);
            }
            
        }

        public override void SpawnSetup(Map map, Boolean respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            // An initial reading gives Draw and the inspect text a value before the first tick.
            currentlight = GetLight();
            flicker = GetComp<CompFlickable>();
        }

        public override void ExposeData()
        {
            base.ExposeData();

            Scribe_Values.Look(ref ison, "IsOn");
            // A save without a threshold loads as 0.5, the same as the field's initial value.
            Scribe_Values.Look(ref threshold, "LightThreshold", 0.5f);
            Scribe_Values.Look(ref currentlight, "CurrentLight");
            Scribe_Values.Look(ref hicutoff, "DayNightTrigger");
            // After loading, the comp is fetched here as well if it is still unset.
            if (Scribe.mode == LoadSaveMode.PostLoadInit && flicker == null)
            {   //null on first ever spawn
                flicker = GetComp<CompFlickable>();
            }            
        }

        public override void Draw()
        {
            base.Draw();
            GenDraw.FillableBarRequest r = default(GenDraw.FillableBarRequest);
            // The right-hand bar (+x) and the next one (+z) use the stock fillable-bar helper with
            // North and East rotation.
            r.center = DrawPos + Vector3.up * 0.1f + Vector3.right * offset;
            r.size = BarSize;
            r.fillPercent = currentlight;
            // The fill colour shows state: yellow when the output and switch are both on, red when
            // the switch is on but the light condition is not met, and the unfilled grey when
            // switched off, so the bar looks empty.
            if (ison && flicker.SwitchIsOn)          // lit and on
                r.filledMat = FilledMat;
            else if (flicker.SwitchIsOn)            //switch is on but no power
                r.filledMat = OffMat;
            else                                    //switch is off
                r.filledMat = UnfilledMat;
            r.unfilledMat = UnfilledMat;
            r.margin = 0.03f;
            r.rotation = Rot4.North;
            GenDraw.DrawFillableBar(r);

            r.center = DrawPos + Vector3.up * 0.1f + Vector3.forward * offset;
            r.rotation = Rot4.East;
            GenDraw.DrawFillableBar(r);

            // The back (-z) and left (-x) bars repeat the fillable-bar steps by hand, so the
            // filled part's position along the bar is set explicitly.
            r.center = DrawPos + Vector3.up * 0.1f + Vector3.back * offset;
            r.rotation = Rot4.West;
            Vector2 rotatedOffset = r.preRotationOffset.RotatedBy(r.rotation.AsAngle);
            r.center += new Vector3(rotatedOffset.x, 0f, rotatedOffset.y);
            // The background spans the bar plus the margin: 0.19+0.03 by 0.1+0.03, so 0.22 by
            // 0.13.
            Vector3 scale = new Vector3(r.size.x + r.margin, 1f, r.size.y + r.margin);
            Matrix4x4 matrix = default(Matrix4x4);
            matrix.SetTRS(r.center, r.rotation.AsQuat, scale);
            Graphics.DrawMesh(MeshPool.plane10, matrix, r.unfilledMat, 0);
            // Readings at or below 0.001 draw no fill at all.
            if (r.fillPercent > 0.001f)
            {
                scale = new Vector3(r.size.x * r.fillPercent, 1f, r.size.y);
                matrix = default(Matrix4x4);
                // The fill is lifted 0.01 above the background so it renders on top.
                Vector3 pos = r.center + Vector3.up * 0.01f;
                // These two steps keep the fill flush with the +z end. At fill 0.5 the filled
                // length is 0.095 and its centre moves 0.0475 toward +z, so it spans from the
                // centre to centre+0.095, the bar's end.
                pos.z += r.size.x * 0.5f;
                pos.z -= 0.5f * r.size.x * r.fillPercent;
                matrix.SetTRS(pos, r.rotation.AsQuat, scale);
                Graphics.DrawMesh(MeshPool.plane10, matrix, r.filledMat, 0);
            }

            r.center = DrawPos + Vector3.up * 0.1f + Vector3.left * offset;
            r.rotation = Rot4.South;

            rotatedOffset = r.preRotationOffset.RotatedBy(r.rotation.AsAngle);
            r.center += new Vector3(rotatedOffset.x, 0f, rotatedOffset.y);
            scale = new Vector3(r.size.x + r.margin, 1f, r.size.y + r.margin);
            matrix = default(Matrix4x4);
            matrix.SetTRS(r.center, r.rotation.AsQuat, scale);
            Graphics.DrawMesh(MeshPool.plane10, matrix, r.unfilledMat, 0);
            if (r.fillPercent > 0.001f)
            {
                scale = new Vector3(r.size.x * r.fillPercent, 1f, r.size.y);
                matrix = default(Matrix4x4);
                Vector3 pos = r.center + Vector3.up * 0.01f;
                // This is the same anchoring as above but along x, so the fill stays against the
                // +x end of the bar.
                pos.x += r.size.x * 0.5f;
                pos.x -= 0.5f * r.size.x * r.fillPercent;
                matrix.SetTRS(pos, r.rotation.AsQuat, scale);
                Graphics.DrawMesh(MeshPool.plane10, matrix, r.filledMat, 0);
            }

        }

        public override String GetInspectString()
        {
            StringBuilder value = new StringBuilder(base.GetInspectString());
            // A line break is added only when the base text is non-empty, so the pane gets no
            // leading blank line.
            if (value.Length != 0)
            {
                value.AppendLine();
            }
            value.Append("PowerSwitch_Power".Translate() + ": ");
            if (ison)
            {
                value.AppendLine("On".Translate().ToLower());
            }
            else
            {
                value.AppendLine("Off".Translate().ToLower());
            }
            value.AppendLine("PowerLogic.CurrnetLight".Translate(currentlight.ToStringPercent()));
            // Append rather than AppendLine leaves no trailing line break.
            value.Append("PowerLogic.TargetLight".Translate(threshold.ToStringPercent()));
            return value.ToString();
        }

        /// <summary>
        /// Only the lower bound is clamped. Steps of 0.1 continue while the value is below 1, so
        /// one press from 0.95 gives 1.05.
        /// </summary>
        private void IncreaseThreshold()
        {
            if (threshold < 1f)
            {
                threshold += 0.1f;
            }
        }

        private void DecreaseThreshold()
        {
            // The threshold never drops below 0.1 through these buttons.
            if (threshold > 0.1f)
            {
                // From 0.15 a press gives 0.1 through the Max, not 0.05.
                threshold = Mathf.Max(0.1f, threshold - 0.1f);
            }
        }

        private bool IsHighCutoff()
        {
            return this.hicutoff;
        }

        private void ToggleHighCutoff()
        {
            // Goes through the property, which ignores a set that leaves the value unchanged.
            HighCutoff = !this.hicutoff;
        }


        public override IEnumerable<Gizmo> GetGizmos()
        {
            // The base gizmos come first, followed by the raise, lower and mode buttons.
            foreach (Gizmo gizmo in base.GetGizmos())
            {
                yield return gizmo;
            }

            Command_Action up = new Command_Action
            {
                icon = ThresholdUp,
                defaultDesc = "PowerLogic.LightUpDesc".Translate(),
                defaultLabel = "PowerLogic.LightUpLabel".Translate(),
                hotKey = KeyBindingDefOf.Misc11,
                action = IncreaseThreshold
            };

            yield return up;

            Command_Action down = new Command_Action
            {
                icon = ThresholdDown,
                defaultDesc = "PowerLogic.LightDownDesc".Translate(),
                defaultLabel = "PowerLogic.LightDownLabel".Translate(),
                hotKey = KeyBindingDefOf.Misc12,
                action = DecreaseThreshold
            };

            yield return down;

            Command_Toggle Day_Night_MODE = new Command_Toggle();

            Day_Night_MODE.icon = DayNightTex;
            Day_Night_MODE.defaultDesc = "PowerLogic.DayNightCutoffDesc".Translate();
            Day_Night_MODE.defaultLabel = "PowerLogic.DayNightCutoffLabel".Translate();
            Day_Night_MODE.hotKey = KeyBindingDefOf.Misc10;
            // The toggle reads its state through IsHighCutoff and flips it through
            // ToggleHighCutoff. Neither touches ison, so the output follows on the next tick.
            Day_Night_MODE.isActive = this.IsHighCutoff;
            Day_Night_MODE.toggleAction = this.ToggleHighCutoff;

            yield return Day_Night_MODE;
        }
    }
}
