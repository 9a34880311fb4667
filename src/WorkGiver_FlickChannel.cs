using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

namespace PowerLogic
{
    /// <summary>
    /// Sends a colonist to every building whose transceiver has a pending channel, where
    /// JobDriver_FlickChannel applies it.
    /// </summary>
    public class WorkGiver_FlickChannel : WorkGiver_Scanner
    {
        public override IEnumerable<Thing> PotentialWorkThingsGlobal(Pawn pawn)
        {
            return pawn.Map.listerBuildings.allBuildingsColonist
                .Where(building => building.TryGetComp<CompTransceiver>()?.WantsChannelFlick == true).Cast<Thing>();
        }

        public override bool HasJobOnThing(Pawn pawn, Thing t, bool forced = false)
        {
            return pawn.CanReserve(t);
        }

        public override Job JobOnThing(Pawn pawn, Thing t, bool forced = false)
        {
            return new Job(DefDatabase<JobDef>.GetNamed("FlickChannel"), t);
        }
    }
}
