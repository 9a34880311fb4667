/*
 * Watches the cells around the parent for pawns that the sibling CompIFF accepts, and tells the
 * parent's other comps through the signals ProximityFound and ProximityLost. The watched cells are
 * a disc of radius SensorRad, limited to regions reachable without crossing a portal. They are
 * rebuilt on spawn, on a range change and periodically from CompTick. Sensing runs every 20 ticks
 * while the CompFlickable switch is on, and it pauses for a cooldown after each detection.
 * Flicking off, or losing power when RequiresPower is set, releases an active trigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using UnityEngine;

namespace PowerLogic
{
    [StaticConstructorOnStartup]
    public class CompProxSensor : ThingComp
    {
        /// <summary>
        /// Starts at 600, so tick 601, the first one that is not a multiple of 20, rebuilds the
        /// cells and resets the counter. The counter is not saved, so the same happens after every
        /// load.
        /// </summary>
        protected int currenttick = 600;

        private float SensorRad = 4.8f;

        /// <summary>
        /// Cells that are scanned for pawns and drawn as the selection overlay. An empty list
        /// disables both.
        /// </summary>
        private List<IntVec3> Sensorcells = new List<IntVec3>();

        private CompFlickable ParentFlickable;

        private CompIFF ParentIFF;

        /// <summary>
        /// Number of 20-tick checks still to skip. It is set to 9 after a detection, so the next
        /// scan comes about 200 ticks later, and no ProximityLost can be sent meanwhile.
        /// </summary>
        private int cooldown;

        /// <summary>
        /// True between a ProximityFound and its matching ProximityLost. It is not saved, so a pawn
        /// still present after loading raises ProximityFound again.
        /// </summary>
        private bool SensorTriggered;

        public static readonly Texture2D RangeUp = ContentFinder<Texture2D>.Get("PowerLogic/RangeUp", true);
        public static readonly Texture2D RangeDown = ContentFinder<Texture2D>.Get("PowerLogic/RangeDown", true);

        public float SensorRange
        {
            get
            {
                return SensorRad;
            }
            protected set
            {
                if (value >= this.Props.MinRange)
                {
                    this.SensorRad = value;
                }
                else
                {
                    this.SensorRad = this.Props.MinRange;
                }

                // With the defaults 4.8 and 20.8, a value of 3.8 becomes 4.8. A value of 21.8
                // re-enters the setter with 20.8, so the cells are rebuilt and the signal is sent
                // both in that inner call and after it returns.
                if (this.SensorRad > this.Props.MaxRange)
                {
                    this.SensorRange = this.Props.MaxRange;
                }

                this.UpdateSensorCells();
                this.parent.BroadcastCompSignal("SensorRangeChange");
            }
        }

        /// <summary>
        /// Rebuilds the cells by breadth-first region traversal from the parent's region. It enters
        /// only regions without a portal, visits at most 12 regions, and keeps each cell within
        /// SensorRad horizontally. The list is cleared first, so an out-of-bounds position or a
        /// missing region leaves it empty.
        /// </summary>
        private void UpdateSensorCells()
        {
            Sensorcells.Clear();
            if(!GenGrid.InBounds(this.parent.Position, this.parent.Map))
            {
                return;
            }
            Region root = parent.Position.GetRegion(parent.Map);
            if(root == null)
            {
                return;
            }
            RegionTraverser.BreadthFirstTraverse(root, (Region from, Region r) => r.portal == null,
                (Region r) =>
                {
                    foreach(IntVec3 cell in r.Cells)
                    {
                        if(cell.InHorDistOf(parent.Position, SensorRad))
                        {
                            Sensorcells.Add(cell);
                        }
                    }
                    // Returning false tells the traverser to keep going instead of stopping at
                    // this region.
                    return false;
                }
                    , 12);
        }

        public override void PostDrawExtraSelectionOverlays()
        {
            if (Sensorcells.Count() > 0)
            {
                GenDraw.DrawFieldEdges(Sensorcells);
            }
            base.PostDrawExtraSelectionOverlays();
        }

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            // CompTick dereferences both cached comps, so the parent must carry a CompIFF and a
            // CompFlickable.
            this.ParentIFF = this.parent.GetComp<CompIFF>();
            this.ParentFlickable = this.parent.GetComp<CompFlickable>();
            UpdateSensorCells();
            base.PostSpawnSetup(respawningAfterLoad);
        }

        public override void PostExposeData()
        {
            Scribe_Values.Look<float>(ref this.SensorRad, "WiFiRange", this.Props.DefaultRange, false);
            Scribe_Values.Look<int>(ref this.cooldown, "Cooldown", 0, false);
            // The comp references are not saved, so they are looked up again once loading has
            // resolved.
            if(Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                if(this.ParentIFF == null)
                {
                    this.ParentIFF = parent.GetComp<CompIFF>();
                }
                if(this.ParentFlickable == null)
                {
                    this.ParentFlickable = parent.GetComp<CompFlickable>();
                }
            }
            base.PostExposeData();
        }

        public CompProperties_ProxSensor Props
        {
            get
            {
                return (CompProperties_ProxSensor)this.props;
            }
        }

        public override void CompTick()
        {
            base.CompTick();
            this.currenttick++;
            // Counts that are multiples of 20 run sensing. The other counts do the periodic cell
            // rebuild once the counter reaches 600.
            if (this.currenttick % 20 == 0)
            {
                if (this.cooldown > 0)
                {
                    this.cooldown--;
                    return;
                }
                bool noPawnFound = true;
                // With the switch off nothing is scanned, so noPawnFound stays true and an active
                // trigger is released below.
                if (this.ParentFlickable.SwitchIsOn)
                {
                    foreach (IntVec3 cell in Sensorcells)
                    {
                        // Only the first pawn on each cell is tested, and the scan stops at the
                        // first accepted pawn.
                        Pawn pawn = cell.GetFirstPawn(parent.Map);
                        if (pawn != null && this.ParentIFF.ValidPawn(pawn))
                        {
                            noPawnFound = false;

                            // When the sensor is already triggered, the pawn holds the state
                            // without sending ProximityFound again or restarting the cooldown.
                            if (this.SensorTriggered == true)
                            {
                                break;
                            }
                            
                            this.SensorTriggered = true;
                            this.parent.BroadcastCompSignal("ProximityFound");
                            this.cooldown = 9;
                            break;
                        }
                    }
                }

                // Found and Lost strictly alternate, because each is sent only when
                // SensorTriggered changes.
                if (noPawnFound == true && this.SensorTriggered == true)
                {
                    this.SensorTriggered = false;
                    this.parent.BroadcastCompSignal("ProximityLost");
                    return;
                }
            }
            else if (this.currenttick >= 600)
            {
                this.UpdateSensorCells();
                this.currenttick = 0;
            }
        }

        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            foreach(Gizmo gizmo in base.CompGetGizmosExtra())
            {
                yield return gizmo;
            }
            if (this.Props.HasAdjustableRange)
            {
                Command_Action rangeUpCommand = new Command_Action();
                rangeUpCommand.icon = RangeUp;
                rangeUpCommand.hotKey = KeyBindingDefOf.Misc3;
                rangeUpCommand.defaultDesc = "PowerLogic.SensorRangeUpDesc".Translate(this.Props.MinRange.ToString(), this.Props.MaxRange.ToString());
                rangeUpCommand.defaultLabel = "PowerLogic.SensorRangeUp".Translate();
                rangeUpCommand.action = delegate
                {
                    // Steps of 1 from 4.8 give 5.8, 6.8 and so on up to 20.8. The setter clamps
                    // any overshoot back to the bounds.
                    this.SensorRange++;
                };
                Command_Action rangeDownCommand = new Command_Action();
                rangeDownCommand.icon = RangeDown;
                rangeDownCommand.hotKey = KeyBindingDefOf.Misc4;
                rangeDownCommand.defaultDesc = "PowerLogic.SensorRangeDownDesc".Translate(this.Props.MinRange.ToString(), this.Props.MaxRange.ToString());
                rangeDownCommand.defaultLabel = "PowerLogic.SensorRangeDown".Translate();
                rangeDownCommand.action = delegate
                {
                    this.SensorRange--;
                };
                yield return rangeUpCommand;
                yield return rangeDownCommand;
            }
        }

        public override void ReceiveCompSignal(string signal)
        {
            // Parsed as (RequiresPower and PowerTurnedOff) or FlickedOff, so flicking off resets
            // the sensor even when power is not required. Clearing the cooldown lets sensing
            // resume on the first check after the sensor is switched back on.
            if(this.Props.RequiresPower && signal == "PowerTurnedOff" || signal == "FlickedOff")
            {
                if(this.SensorTriggered == true)
                {
                    this.SensorTriggered = false;
                    this.cooldown = 0;
                    this.parent.BroadcastCompSignal("ProximityLost");
                }
            }
            base.ReceiveCompSignal(signal);
        }
    }

}
