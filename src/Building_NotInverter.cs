/*
 * A gate input that passes power exactly when WantsFlow is true. On first placement it attaches
 * itself as a NOT input to the first cardinally adjacent gate whose AddNot accepts it.
 */
using System;
using System.Collections.Generic;
using Verse;
using UnityEngine;
using Verse.AI;
using Verse.Sound;
using RimWorld;

namespace PowerLogic
{
    public class Building_NotInverter : Building_InputSocket
    {
        public override Boolean TransmitsPowerNow
        {
            get {
                if (WantsFlow)
                    return true;
                return false; }
        }

        public Building_NotInverter()
        {
            this.skipbase = true;
        }

        public override void SpawnSetup(Map map, Boolean respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            // Only fresh placements search, so after a load no neighbouring gate is asked. Once
            // hasgate is set, the outer loop stops too.
            if (!respawningAfterLoad)
            {
                foreach (IntVec3 e in GenAdj.CellsAdjacentCardinal(this))
                {
                    if (hasgate) break;
                    List<Thing> list = e.GetThingList(base.Map);
                    foreach (Thing thing in list)
                    {
                        IBaseGate gate = thing as IBaseGate;
                        if (gate!=null)
                        {
                            if (gate.AddNot(this))
                            {
                                hasgate = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

    }
}
