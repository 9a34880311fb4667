// A stand-in for the game's pawns, jobs and sounds (namespaces Verse, Verse.AI, Verse.Sound): a player
// pawn with no job asks the work givers for one, runs its driver's toils in order, walks by arriving
// at its target on the next tick, and holds one reservation a target. Sounds do nothing. Not the
// game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
	public class Pawn : ThingWithComps
	{
		public readonly Pawn_PathFollower pather;
		public readonly Pawn_JobTracker jobs;

		public Pawn()
		{
			pather = new Pawn_PathFollower(this);
			jobs = new Pawn_JobTracker(this);
		}

		public override void Tick()
		{
			base.Tick();
			pather.PatherTick();
			jobs.JobTrackerTick();
		}

		public override void DeSpawn()
		{
			jobs.EndCurrentJob();
			base.DeSpawn();
		}

		public override void ExposeData()
		{
			base.ExposeData();
			var faction = Faction?.name;
			Scribe_Values.Look(ref faction, "faction");
			// Only the faction name is saved and read back in this stub, so a faction other than
			// the two built in loads as none; the game saves a reference to the faction itself.
			if (Scribe.mode == LoadSaveMode.LoadingVars)
				SetFaction(Faction.Named(faction));
		}
	}
}

namespace Verse.AI
{
	public enum TargetIndex
	{
		None,
		A
	}

	public enum PathEndMode
	{
		OnCell,
		Touch
	}

	public enum ToilCompleteMode
	{
		Instant,
		PatherArrival
	}

	public struct LocalTargetInfo
	{
		public Thing Thing;

		public LocalTargetInfo(Thing thing)
		{
			Thing = thing;
		}

		public static implicit operator LocalTargetInfo(Thing thing) => new LocalTargetInfo(thing);
	}

	public class Job
	{
		public JobDef def;
		public LocalTargetInfo targetA;

		public Job(JobDef def, LocalTargetInfo targetA)
		{
			this.def = def;
			this.targetA = targetA;
		}

		public LocalTargetInfo GetTarget(TargetIndex ind) => ind == TargetIndex.A ? targetA : default(LocalTargetInfo);
	}

	public class Toil
	{
		public Pawn actor;
		public Action initAction;
		public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
		internal readonly List<TargetIndex> failOnDespawned = new List<TargetIndex>();
	}

	public static class ToilFailConditions
	{
		/// <summary>The job ends when the target is gone.</summary>
		public static Toil FailOnDespawnedOrNull(this Toil toil, TargetIndex ind)
		{
			toil.failOnDespawned.Add(ind);
			return toil;
		}
	}

	public static class Toils_Reserve
	{
		public static Toil Reserve(TargetIndex ind, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null)
		{
			var toil = new Toil();
			toil.initAction = () =>
			{
				var job = toil.actor.jobs.curJob;
				if (!toil.actor.Reserve(job.GetTarget(ind), job, maxPawns, stackCount, layer))
					toil.actor.jobs.EndCurrentJob();
			};
			return toil;
		}
	}

	public abstract class JobDriver
	{
		public Pawn pawn;
		public Job job;

		public Thing TargetThingA => job.targetA.Thing;

		public virtual bool TryMakePreToilReservations() => true;

		protected abstract IEnumerable<Toil> MakeNewToils();

		internal List<Toil> Toils() => MakeNewToils().ToList();
	}

	public class Pawn_JobTracker
	{
		private readonly Pawn pawn;
		public Job curJob;
		public JobDriver curDriver;
		private List<Toil> toils;
		private int toilIndex;
		private bool toilStarted;

		public Pawn_JobTracker(Pawn pawn)
		{
			this.pawn = pawn;
		}

		public void StartJob(Job job)
		{
			var driver = (JobDriver)Activator.CreateInstance(job.def.driverClass);
			driver.pawn = pawn;
			driver.job = job;
			curJob = job;
			curDriver = driver;
			if (!driver.TryMakePreToilReservations())
			{
				EndCurrentJob();
				return;
			}
			toils = driver.Toils();
			toilIndex = 0;
			toilStarted = false;
			RunToils();
		}

		public void EndCurrentJob()
		{
			if (curJob == null)
				return;
			pawn.Map?.reservationManager.ReleaseAllClaimedBy(pawn);
			pawn.pather.StopDead();
			curJob = null;
			curDriver = null;
			toils = null;
		}

		internal void JobTrackerTick()
		{
			if (curJob == null && pawn.Faction == Faction.OfPlayer && pawn.Spawned)
				TryFindWork();
			else if (curJob != null)
				RunToils();
		}

		private void TryFindWork()
		{
			// Takes the first job found, walking the work givers in def order and their things in
			// the order offered; the game's pawns weigh work priorities and distance instead.
			foreach (var giverDef in DefDatabase<WorkGiverDef>.AllDefs)
			{
				if (!(giverDef.Worker is WorkGiver_Scanner scanner))
					continue;
				foreach (var thing in scanner.PotentialWorkThingsGlobal(pawn) ?? Enumerable.Empty<Thing>())
				{
					if (!scanner.HasJobOnThing(pawn, thing))
						continue;
					var job = scanner.JobOnThing(pawn, thing);
					if (job != null)
					{
						StartJob(job);
						return;
					}
				}
			}
		}

		/// <summary>Runs toils until one has to wait; a failed condition or the last toil ends the job.</summary>
		private void RunToils()
		{
			while (curJob != null)
			{
				if (toilIndex >= toils.Count)
				{
					EndCurrentJob();
					return;
				}
				var toil = toils[toilIndex];
				if (toil.failOnDespawned.Any(ind => curJob.GetTarget(ind).Thing == null || !curJob.GetTarget(ind).Thing.Spawned))
				{
					EndCurrentJob();
					return;
				}
				if (!toilStarted)
				{
					toilStarted = true;
					toil.actor = pawn;
					toil.initAction?.Invoke();
					if (curJob == null)
						return;
				}
				if (toil.defaultCompleteMode == ToilCompleteMode.PatherArrival && pawn.pather.Moving)
					return;
				toilIndex++;
				toilStarted = false;
			}
		}
	}

	/// <summary>Walking is one step: the pawn arrives beside (Touch) or on (OnCell) its target on the next tick.</summary>
	public class Pawn_PathFollower
	{
		private readonly Pawn pawn;
		private LocalTargetInfo destination;
		private PathEndMode peMode;

		public bool Moving { get; private set; }

		public Pawn_PathFollower(Pawn pawn)
		{
			this.pawn = pawn;
		}

		public void StartPath(LocalTargetInfo dest, PathEndMode peMode)
		{
			destination = dest;
			this.peMode = peMode;
			Moving = true;
		}

		public void StopDead() => Moving = false;

		internal void PatherTick()
		{
			if (!Moving)
				return;
			Moving = false;
			var target = destination.Thing;
			if (target == null || !target.Spawned)
				return;
			if (peMode != PathEndMode.Touch)
				pawn.Position = target.Position;
			else if (!pawn.Position.AdjacentToCardinal(target.Position))
				pawn.Position = GenAdj.CellsAdjacentCardinal(target).Where(c => c.InBounds(pawn.Map)).OrderBy(c => c.DistanceTo(pawn.Position)).First();
		}
	}

	/// <summary>One pawn a target; a pawn's reservations end with its job or when the target goes.</summary>
	public class ReservationManager
	{
		private readonly Dictionary<Thing, Pawn> claims = new Dictionary<Thing, Pawn>();

		public bool CanReserve(Pawn claimant, Thing target) =>
			target != null && (!claims.TryGetValue(target, out var holder) || holder == claimant);

		public bool Reserve(Pawn claimant, Thing target)
		{
			if (!CanReserve(claimant, target))
				return false;
			claims[target] = claimant;
			return true;
		}

		internal void ReleaseAllClaimedBy(Pawn claimant)
		{
			foreach (var target in claims.Where(c => c.Value == claimant).Select(c => c.Key).ToList())
				claims.Remove(target);
		}

		internal void ReleaseAllOn(Thing target) => claims.Remove(target);
	}

	public static class ReservationUtility
	{
		/// <summary>
		/// This stub ignores maxPawns, stackCount, layer and the job, so a target takes one pawn at
		/// most; the game lets up to maxPawns share it.
		/// </summary>
		public static bool Reserve(this Pawn p, LocalTargetInfo target, Job job, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null) =>
			p.Map.reservationManager.Reserve(p, target.Thing);

		public static bool CanReserve(this Pawn p, LocalTargetInfo target) => p.Map.reservationManager.CanReserve(p, target.Thing);
	}
}

namespace Verse.Sound
{
	public static class SoundStarter
	{
		public static void PlayOneShot(this SoundDef soundDef, TargetInfo info)
		{
		}

		public static void PlayOneShotOnCamera(this SoundDef soundDef, Map onlyThisMap = null)
		{
		}
	}
}
