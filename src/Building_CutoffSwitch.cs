/*
 * Acts as a power conduit that connects or disconnects itself by the charge fraction of nearby
 * batteries. Each TickRare, checkgrid measures that fraction in one of three ways: from batteries
 * found by a bounded conduit walk in Shortrange when ShortGrab is set, from the switch's own net
 * while it transmits, or from the nets on its four sides while it is cut off. The result is
 * compared with the two thresholds in range, with a dead band between them. IsOn and the flick
 * switch together decide TransmitsPowerNow, the bar colour in Draw and the inspect text. Every
 * change of IsOn is followed by a power net manager notification so the nets are rebuilt.
 */
using RimWorld;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Verse;

namespace PowerLogic
{
    [StaticConstructorOnStartup]
    public class Building_CutoffSwitch : Building
    {
        /// <summary>
        /// BarSize is the fill bar's size in world units. FilledMat (yellow) is drawn while the
        /// switch transmits, CutoffFilledMat (red) while it does not, and UnfilledMat (grey) fills
        /// the empty part of the bar.
        /// </summary>
        private static readonly Vector2 BarSize = new Vector2(0.33f, 0.11f);
        private static readonly Material FilledMat = SolidColorMaterials.SimpleSolidColorMaterial(new Color(0.9f, 0.85f, 0.2f));
        private static readonly Material CutoffFilledMat = SolidColorMaterials.SimpleSolidColorMaterial(new Color(0.75f, 0.15f, 0.1f));
        private static readonly Material UnfilledMat = SolidColorMaterials.SimpleSolidColorMaterial(new Color(0.3f, 0.3f, 0.3f));
        /// <summary>
        /// Automatic state set by TickRare. Power passes only while both this and the flick switch
        /// are on.
        /// </summary>
        private bool IsOn;
        private CompFlickable flickcomp;
        /// <summary>
        /// highcutoff and lowcutoff are kept as opposites by the two properties and by ExposeData,
        /// so exactly one mode is active at a time.
        /// </summary>
        private bool highcutoff;
        private bool lowcutoff = true;
        /// <summary>
        /// Last measured charge fraction. It starts at 1 so the bar shows full before the first
        /// TickRare measures anything.
        /// </summary>
        private float currentpercent = 1f;
        /// <summary>
        /// min is the CutOff threshold and max the TurnOn threshold. Values between them leave the
        /// state unchanged, which stops the switch from toggling on every sample when the charge
        /// hovers near a single value.
        /// </summary>
        public FloatRange range = new FloatRange(0.2f, 0.5f);
        /// <summary>
        /// Depth limit for Shortrange. The first neighbour is visited at Nest 0 and a call returns
        /// once Nest exceeds maxnest, so with 10 the walk reaches at most 11 cells out from the
        /// switch.
        /// </summary>
        public int maxnest = 10;
        /// <summary>
        /// When true, charge is measured only from the batteries found by Shortrange, and the
        /// selection overlay shows the cells and batteries that were found.
        /// </summary>
        public bool ShortGrab;

        public bool LowCutOff
        {
            get
            {
                return lowcutoff;
            }
            set
            {
                // Assigning the current value does nothing. Any real change also flips highcutoff,
                // so the two modes never hold the same value.
                if (value != lowcutoff)
                {
                    lowcutoff = value;
                    highcutoff = !value;
                }
            }
        }

        public bool HighCutOff
        {
            get
            {
                return highcutoff;
            }
            set
            {
                if (value != highcutoff)
                {
                    highcutoff = value;
                    lowcutoff = !value;
                }
            }
        }

        /// <summary>
        /// CutOff and TurnOn are read-only names for range.min and range.max as they are used by
        /// TickRare.
        /// </summary>
        private float CutOff
        {
            get
            {
                return range.min;
            }
        }

        private float TurnOn
        {
            get
            {
                return range.max;
            }
        }

        /// <summary>
        /// Depth-first walk over conduit cells. A cell is recorded only if it holds a transmitter
        /// that transmits power right now and is not already in transmitters, so that list doubles
        /// as the visited set that stops cycles. The walk then recurses into the three neighbours
        /// other than Origin, with Nest one higher. A cell that does not transmit stops the walk in
        /// that direction.
        /// </summary>
        private void Shortrange(List<IntVec3> transmitters, List<Building> Batteries, IntVec3 Origin, IntVec3 Current, int Nest)
        {
            if (Nest > maxnest)
            {
                return;
            }

            Building transmitter = Current.GetTransmitter(Map);
            if (transmitter != null && transmitter.TransmitsPowerNow && !transmitters.Contains(Current))
            {
                transmitters.Add(Current);
                // Only the first building on a transmitting cell is checked for a battery comp.
                // The Contains check keeps a battery that covers several conduit cells from being
                // counted more than once.
                Building building = Current.GetFirstBuilding(Map);
                if (building != null && !Batteries.Contains(building) && building.TryGetComp<CompPowerBattery>() != null)
                {
                    Batteries.Add(building);
                }
                IntVec3 east = Current + IntVec3.East;
                IntVec3 west = Current + IntVec3.West;
                IntVec3 north = Current + IntVec3.North;
                IntVec3 south = Current + IntVec3.South;
                int nest = Nest + 1;
                // Only x and z are compared, so this skips the step straight back to the cell the
                // walk came from.
                if (Origin.x != east.x || Origin.z != east.z)
                {
                    Shortrange(transmitters, Batteries, Current, east, nest);
                }
                if (Origin.x != west.x || Origin.z != west.z)
                {
                    Shortrange(transmitters, Batteries, Current, west, nest);
                }
                if (Origin.x != north.x || Origin.z != north.z)
                {
                    Shortrange(transmitters, Batteries, Current, north, nest);
                }
                if (Origin.x != south.x || Origin.z != south.z)
                {
                    Shortrange(transmitters, Batteries, Current, south, nest);
                }
            }
        }

        public override void Draw()
        {
            base.Draw();
            // The bar is filled to the charge fraction measured at the last TickRare. It is not
            // recomputed while drawing.
            GenDraw.FillableBarRequest r = new GenDraw.FillableBarRequest
            {
                center = DrawPos,
                rotation = Rot4.East,
                size = BarSize,
                fillPercent = currentpercent
            };
            // Red covers both cases, an automatic cutoff and a manual flick-off.
            if (IsOn && flickcomp.SwitchIsOn)
            {
                r.filledMat = FilledMat;
            }
            else
            {
                r.filledMat = CutoffFilledMat;
            }
            r.unfilledMat = UnfilledMat;
            r.margin = 0.06f;
            GenDraw.DrawFillableBar(r);
        }

        /// <summary>
        /// While ShortGrab is set, repeats the same walk that checkgrid uses. It draws the power
        /// overlay on each conduit cell that was found and a cyan tint on each battery, so the
        /// player sees exactly what is being measured.
        /// </summary>
        public override void DrawExtraSelectionOverlays()
        {
            base.DrawExtraSelectionOverlays();
            List<IntVec3> transmitters = new List<IntVec3>();
            List<Building> batteries = new List<Building>();
            if (ShortGrab)
            {
                Shortrange(transmitters, batteries, Position, Position + IntVec3.East, 0);
                Shortrange(transmitters, batteries, Position, Position + IntVec3.West, 0);
                Shortrange(transmitters, batteries, Position, Position + IntVec3.North, 0);
                Shortrange(transmitters, batteries, Position, Position + IntVec3.South, 0);
                foreach (IntVec3 cell in transmitters)
                {
                    Graphic_Linked linkedGraphic = PowerOverlayMats.LinkedOverlayGraphic.WrapLinked(LinkDrawerType.Transmitter);
                    Building transmitter = cell.GetTransmitter(Map);
                    // Builds a 4-bit link mask in which direction i adds 1, 2, 4 or 8. For
                    // example, links in directions 0 and 2 give 1 + 4 = 5, which is cast to
                    // LinkDirections to pick the sub-material from the atlas.
                    int linkBits = 0;
                    int bit = 1;
                    for (int i = 0; i < 4; i++)
                    {
                        IntVec3 neighbour = cell + GenAdj.CardinalDirections[i];
                        if (linkedGraphic.ShouldLinkWith(neighbour, cell.GetTransmitter(Map)))
                        {
                            linkBits += bit;
                        }
                        bit *= 2;
                    }
                    LinkDirections linkDirections = (LinkDirections)linkBits;
                    Material material = MaterialAtlasPool.SubMaterialFromAtlas(linkedGraphic.MatSingleFor(transmitter), linkDirections);
                    Graphics.DrawMesh(MeshPool.plane10, cell.ToVector3Shifted(), transmitter.Rotation.AsQuat, material, 0);
                }
                foreach (Building battery in batteries)
                {
                    battery.Graphic.GetColoredVersion(ShaderDatabase.MetaOverlay, Color.cyan, Color.white).Draw(battery.DrawPos, battery.Rotation, battery, 0f);
                }
            }
        }

        protected override void ReceiveCompSignal(string signal)
        {
            // Flicking off clears IsOn and notifies at once rather than waiting for TickRare.
            // After flicking back on, IsOn stays false until TickRare sees the charge cross the
            // threshold that reconnects in the current mode.
            if (signal == "FlickedOff")
            {
                IsOn = false;
                this.Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(base.PowerComp);
            }
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            // Cached because Draw, TickRare, TransmitsPowerNow and GetInspectString all
            // dereference it.
            flickcomp = GetComp<CompFlickable>();

        }

        public override void ExposeData()
        {
            base.ExposeData();
            // Refills flickcomp during post-load init if it is still null.
            if(Scribe.mode == LoadSaveMode.PostLoadInit && flickcomp == null)
            {
                flickcomp = GetComp<CompFlickable>();
            }
            Scribe_Values.Look(ref currentpercent, "CurrentFillBarPct", 1f);
            Scribe_Values.Look(ref IsOn, "CutoffSwitchOn", true);
            // The struct fields of range are read and written in place. The defaults match the
            // field initializer.
            Scribe_Values.Look(ref range.min, "TurnOffPoint", 0.2f);
            Scribe_Values.Look(ref range.max, "TurnOnPoint", 0.5f);
            Scribe_Values.Look(ref maxnest, "Nest", 10);
            Scribe_Values.Look(ref ShortGrab, "ShortRange", false);
            Scribe_Values.Look(ref lowcutoff, "LowCutOff", true);
            // highcutoff is never saved. It is derived from lowcutoff on every Scribe pass, which
            // keeps the two flags opposite after a load.
            highcutoff = !lowcutoff;
        }

        public override bool TransmitsPowerNow
        {
            get
            {
                return (IsOn && flickcomp.SwitchIsOn);
            }
        }

        public override void TickRare()
        {
            // Measurement and switching happen only while the flick switch is on. While flicked
            // off, currentpercent keeps its last value.
            if (flickcomp.SwitchIsOn)
            {
                currentpercent = checkgrid();
                if (LowCutOff)
                {
                    // Low-cutoff mode with 0.2 and 0.5: a switch that is on with charge at 0.15
                    // turns off. It stays off at 0.3 and turns back on once the charge reaches
                    // 0.55.
                    if (IsOn && currentpercent < CutOff)
                    {
                        IsOn = false;
                        this.Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(base.PowerComp);
                    }
                    else if (!IsOn && currentpercent > TurnOn)
                    {
                        IsOn = true;
                        this.Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(base.PowerComp);
                    }
                }
                else
                {
                    // High-cutoff mode is the reverse. With 0.2 and 0.5, the line connects when
                    // charge falls below 20% and disconnects once it passes 50%.
                    if (!IsOn && currentpercent < CutOff)
                    {
                        IsOn = true;
                        this.Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(base.PowerComp);
                    }
                    else if (IsOn && currentpercent > TurnOn)
                    {
                        IsOn = false;
                        this.Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(base.PowerComp);
                    }
                }
            }

            base.TickRare();
        }

        /// <summary>
        /// Returns stored energy divided by the capacity of the batteries it finds. With no
        /// capacity at all it returns 1, so in low-cutoff mode a net without batteries stays
        /// connected, and in high-cutoff mode a connected switch disconnects because 1 is above
        /// TurnOn.
        /// </summary>
        private float checkgrid()
        {
            float stored = 0;
            float capacity = 0;
            if (ShortGrab)
            {
                List<IntVec3> transmitters = new List<IntVec3>();
                List<Building> batteries = new List<Building>();
                // Seeds the walk from all four sides. Passing Position as Origin keeps the first
                // step from going back onto the switch's own cell.
                Shortrange(transmitters, batteries, Position, Position + IntVec3.East, 0);
                Shortrange(transmitters, batteries, Position, Position + IntVec3.West, 0);
                Shortrange(transmitters, batteries, Position, Position + IntVec3.North, 0);
                Shortrange(transmitters, batteries, Position, Position + IntVec3.South, 0);

                // Capacity and stored energy are both summed from the same battery list, so the
                // ratio covers only the batteries that were found.
                capacity = checknetbatteries(batteries);

                for (int i = 0; i < batteries.Count; i++)
                {
                    CompPowerBattery batteryComp = batteries[i].TryGetComp<CompPowerBattery>();
                    if (batteryComp != null)
                    {
                        stored += batteryComp.StoredEnergy;
                    }
                }
            }
            else if (TransmitsPowerNow)
            {
                // While transmitting, the switch belongs to a single net that spans both sides, so
                // that net's totals are used.
                capacity = checknetbatteries(base.PowerComp.transNet);
                stored = base.PowerComp.transNet.CurrentStoredEnergy();
            }
            else
            {
                // While cut off, sums every transmitting neighbour's net. A net that touches two
                // sides is added once per side, which doubles both stored energy and capacity and
                // leaves their ratio unchanged when only one net is present.
                foreach (IntVec3 c in GenAdj.CellsAdjacentCardinal(this))
                {
                    Building transmitter = c.GetTransmitter(this.Map);
                    if (transmitter != null && transmitter.TransmitsPowerNow)
                    {
                        stored += transmitter.PowerComp.transNet.CurrentStoredEnergy();
                        capacity += checknetbatteries(transmitter.PowerComp.transNet);
                    }
                }
            }

            // For example, 600 stored against 1200 capacity returns 0.5. A stored value of 0 or
            // less with positive capacity falls through to 0.
            if (capacity == 0)
            {
                return 1f;
            }
            else if (stored > 0 && capacity > 0)
            {
                return (stored / capacity);
            }

            return 0f;
        }

        /// <summary>
        /// Sums the maximum stored energy of all batteries on the network
        /// </summary>
        /// <param name="Net">power net</param>
        /// <returns>total amount of storedenergymax from total battery count on the network</returns>
        private float checknetbatteries(PowerNet Net)
        {
            // A missing net or a net with no batteries contributes 0 capacity.
            if (Net == null || Net.batteryComps.Count == 0)
            {
                return 0;
            }
            float total = 0;
            foreach (CompPowerBattery batteryComp in Net.batteryComps)
            { 
                // Capacity is the maximum from each battery's props, not its current charge.
                total += batteryComp.Props.storedEnergyMax;
            }
            return total;
        }

        /// <summary>
        /// Same sum for a list of buildings. Buildings without a battery comp are skipped.
        /// </summary>
        private float checknetbatteries(List<Building> Batteries)
        {
            if (Batteries == null || Batteries.Count == 0)
            {
                return 0;
            }
            float total = 0;
            foreach (Building battery in Batteries)
            {
                CompPowerBattery batteryComp = battery.TryGetComp<CompPowerBattery>();
                if (batteryComp != null)
                {
                    total += batteryComp.Props.storedEnergyMax;
                }
            }
            return total;
        }

        public override string GetInspectString()
        {
            StringBuilder stringBuilder = new StringBuilder(base.GetInspectString());
            if (stringBuilder.Length != 0)
            {
                stringBuilder.AppendLine();
            }
            stringBuilder.Append("PowerSwitch_Power".Translate() + ": ");
            // "On" is shown only when the automatic and manual states both allow power through,
            // matching TransmitsPowerNow.
            if (IsOn && flickcomp.SwitchIsOn)
            {
                stringBuilder.Append("On".Translate().ToLower());
            } else
            {
                stringBuilder.Append("Off".Translate().ToLower());
            }
            return stringBuilder.ToString();
        }
    }
}
