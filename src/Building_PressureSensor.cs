/*
 * A floor plate that transmits power while an accepted pawn stands on it, or on the neighbour that
 * triggered it. Every 8 ticks Tick checks the cell. A pawn accepted by CompIFF.ValidPawn switches
 * the plate on, records the plate's own cell in triggeredpos, starts a cooldown and switches on
 * adjacent sensors of the named def, pointing them at this cell. Once its own cell is empty, a
 * plate stays on while a pawn is still at triggeredpos and switches off when that cell empties.
 * The cooldown counts skipped checks, so 23 holds the state for about 23 × 8 = 184 ticks.
 */
using System.Text;
using RimWorld;
using UnityEngine;
using Verse;

namespace PowerLogic
{
    [StaticConstructorOnStartup]
    public class Building_PressureSensor : Building
    {
        public static readonly Graphic GraphicOn = GraphicDatabase.Get<Graphic_Single>("Things/Buildings/PowerLogic/PreasureSensor_On");
        public static readonly Graphic GraphicOff = GraphicDatabase.Get<Graphic_Single>("Things/Buildings/PowerLogic/PreasureSensor_Off");
        /// <summary>
        /// Decides which pawns count as a trigger.
        /// </summary>
        private CompIFF IFF;
        private bool switchIsOn;
        /// <summary>
        /// The cell whose occupant keeps this sensor on. It is the sensor's own Position when it
        /// triggered itself, or a neighbour's position when that neighbour switched it on.
        /// </summary>
        public IntVec3 triggeredpos;
        private int cooldown;
        /// <summary>
        /// Starting at 4 makes the first check happen 4 ticks after spawning.
        /// </summary>
        private int currenttick = 4;

        public override bool TransmitsPowerNow
        {
            get
            {
                return switchIsOn;
            }
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            IFF = GetComp<CompIFF>();
        }

        public override void ExposeData()
        {
            // These values are saved before base.ExposeData, and the IFF comp is refilled during
            // post-load init if it is still null.
            Scribe_Values.Look(ref switchIsOn, "CurrentlyTriggered", false);
            Scribe_Values.Look(ref triggeredpos, "TriggeredPosition", new IntVec3());
            base.ExposeData();
            if(Scribe.mode == LoadSaveMode.PostLoadInit && IFF == null)
            {
                IFF = GetComp<CompIFF>();
            }
        }

        public override Graphic Graphic
        {
            get
            {
                if (switchIsOn)
                {
                    return GraphicOn;
                }
                return GraphicOff;
            }
        }


        public override void Tick()
        {
            base.Tick();
            currenttick++;
            if (currenttick >= 8)
            {
                if (cooldown > 0)
                {
                    cooldown--;
                    currenttick = 0;
                    return;
                }
                // A plate that is already on, or a pawn rejected by IFF, changes nothing here.
                if (Position.GetFirstPawn(Map) != null)
                {
                    if (IFF.ValidPawn(Position.GetFirstPawn(Map)) && !switchIsOn)
                    {
                        switchIsOn = true;
                        this.Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(base.PowerComp);
                        triggeredpos = Position;
                        cooldown = 23;
                        foreach (IntVec3 c in GenAdj.CellsAdjacentCardinal(this))
                        {
                            // Neighbours are switched on directly, without their own IFF check.
                            // Their own Tick then holds them on while a pawn remains at the
                            // triggeredpos they were given.
                            Building_PressureSensor thing = c.GetFirstThing(Map, ThingDef.Named("TorneliaPressureSensor")) as Building_PressureSensor;
                            if (thing != null)
                            {
                                thing.triggeredpos = Position;
                                thing.switchIsOn = true;
                                this.Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(thing.PowerComp);
                            }
                        }
                    }
                    
                }
                else
                {
                    if (switchIsOn)
                    {
                        //Keep them triggered until someone exits our area
                        if (triggeredpos.GetFirstPawn(Map) == null)
                        {
                            triggeredpos = Position;
                            switchIsOn = false;
                            this.Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(base.PowerComp);
                        }
                        else if (IFF.ValidPawn(triggeredpos.GetFirstPawn(Map)))
                        {
                            cooldown = 22;
                            foreach (IntVec3 c in GenAdj.CellsAdjacentCardinal(this))
                            {
                                Building_PressureSensor thing = c.GetFirstThing(Map, ThingDef.Named("TorneliaPressureSensor")) as Building_PressureSensor;
                                if (thing != null)
                                {
                                    thing.triggeredpos = triggeredpos;
                                    thing.switchIsOn = true;
                                    this.Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(thing.PowerComp);
                                }
                            }
                        }
                    }
                }
                // The counter resets after every check that is not skipped by the cooldown.
                currenttick = 0;
            }
        }

        public override string GetInspectString()
        {
            StringBuilder stringBuilder = new StringBuilder(base.GetInspectString());
            if (stringBuilder.Length != 0)
            {
                stringBuilder.AppendLine();
            }
            stringBuilder.Append("PowerSwitch_Power".Translate() + ": ");
            if (switchIsOn)
            {
                stringBuilder.Append("On".Translate().ToLower());
            }
            else
            {
                stringBuilder.Append("Off".Translate().ToLower());
            }
            return stringBuilder.ToString();
        }
    }
}
