/*
 * Sends a pawn to target A to flick its CompTransceiver channel. The target is reserved before the
 * job starts and again as the first toil. The pawn then paths until it touches the target, and an
 * instant toil calls FlickChannel(true). Both toils fail if the target despawns or becomes null.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;
using Verse.Sound;

namespace PowerLogic
{
    public class JobDriver_FlickChannel : JobDriver
    {
        public override bool TryMakePreToilReservations()
        {
            return pawn.Reserve(this.job.targetA, this.job, 1, -1, null);
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            yield return Toils_Reserve.Reserve(TargetIndex.A, 1, -1, null);
            var walk = new Toil();
            walk.initAction = delegate ()
            {
                this.pawn.pather.StartPath(TargetThingA, PathEndMode.Touch);
            };
            walk.defaultCompleteMode = ToilCompleteMode.PatherArrival;
            walk.FailOnDespawnedOrNull(TargetIndex.A);
            yield return walk;
            var flick = new Toil();
            flick.initAction = delegate ()
            {
                // If the target is not a building or has no CompTransceiver, the toil ends without
                // any effect.
                if (job.targetA.Thing is Building building)
                {
                    var comp = building.TryGetComp<CompTransceiver>();
                    if (comp != null)
                    {
                        comp.FlickChannel(true);
                    }
                }
            };
            flick.FailOnDespawnedOrNull(TargetIndex.A);
            flick.defaultCompleteMode = ToilCompleteMode.Instant;

            yield return flick;
            yield break;
        }
    }
}
