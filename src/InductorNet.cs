/*
 * Balances power between pairs of linked buildings: an inductor on one power net and its beamer on
 * another, where the beamer draws a given amount on its own net and the inductor outputs that
 * amount on the inductor's net. Inductors sharing a power net are grouped into an InductorNet, and
 * every group is kept in the static Nets list. CheckInductorNet is the entry point: it regroups or
 * merges nets when wiring changes, then, only when called for the net's first inductor, runs
 * SetDesiredPower, SetBeamerNets and EqualizeInductors in that order, because the later steps read
 * the flags and per-inductor fields the earlier ones write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace PowerLogic
{
    /// <summary>
    /// A group of inductors whose power comps share one transNet; that shared net is the "local"
    /// net the inductors feed.
    /// </summary>
    public class InductorNet
    {
        /// <summary>
        /// Countdown of further calls that keep the "draw just changed" state after RequiredDraw
        /// moves; set to 2 on a change.
        /// </summary>
        private int differenceCD;

        /// <summary>
        /// Inductors of this group; each inductor also points back here through its Net field, set
        /// in AddReciever.
        /// </summary>
        private List<Building_PowerBridgeInductor> inductors =
            new List<Building_PowerBridgeInductor>();

        /// <summary>
        /// Flags recomputed in SetDesiredPower and then read by SyncOverdraw and SetBeamerNets to
        /// decide whether compensation and overdraw amounts are added to the demand.
        /// </summary>
        private bool Compensate;
        private bool CanOverdraw;
        private bool CanForce;

        /// <summary>
        /// Shared across all instances and maps; nets add and remove themselves here as they are
        /// built, merged, split or emptied.
        /// </summary>
        public static List<InductorNet> Nets;
        /// <summary>
        /// Summed output of every non-inductor comp on the local net; a negative value means
        /// consumers outweigh producers. PreviousDraw keeps the prior call's value so a change can
        /// be detected.
        /// </summary>
        private float RequiredDraw;
        private float PreviousDraw;

        /// <summary>
        /// Number of switched-on, unlimited inductors whose beamer is powered and on another net;
        /// forced to at least 1 so it can be used as a divisor.
        /// </summary>
        private int otherinductors;


        /// <summary>
        /// The group's net is taken from the first inductor, so it follows that inductor's wiring;
        /// null once the group is empty.
        /// </summary>
        private PowerNet Powernet
        {
            get
            {
                if (inductors.Count() != 0) return inductors[0].PowerComp.transNet;

                return null;
            }
        }

        /// <summary>
        /// A single-inductor net registers itself in Nets; Distinct guards against the same net or
        /// inductor being listed twice.
        /// </summary>
        public InductorNet(Building_PowerBridgeInductor initalinductor)
        {
            AddReciever(initalinductor);
            Nets ??= new List<InductorNet>();
            Nets.Add(this);
            Nets = Nets.Distinct().ToList();
            inductors = inductors.Distinct().ToList();
        }

        /// <summary>
        /// Unlike the single-inductor constructor, this one does not add itself to Nets; SplitNet
        /// adds it after construction.
        /// </summary>
        public InductorNet(List<Building_PowerBridgeInductor> initalinductors)
        {
            foreach (var initalinductor in initalinductors) AddReciever(initalinductor);
        }

        /// <summary>
        /// The inductor's own transNet no longer matching the group's means the wiring changed, so
        /// every net on that map is dropped and rebuilt from all colonist inductors on the map;
        /// this net then ends up empty and skips the power work below.
        /// </summary>
        public void CheckInductorNet(Building_PowerBridgeInductor inductor)
        {
            if (inductor.PowerComp.transNet != Powernet)
            {
                Nets.RemoveAll(x => x.inductors.Count() == 0 || x.inductors[0].Map == inductor.Map);
                var allinductors = inductor.Map.listerBuildings
                    .AllBuildingsColonistOfClass<Building_PowerBridgeInductor>().ToList();

                inductors.Clear();
                SplitNet(allinductors, inductor);
                Nets.Remove(this);
            }

            // Walks backwards because CombineNet removes absorbed nets from Nets during the loop.
            for (var index = Nets.Count() - 1; index >= 0; index--)
            {
                var net = Nets[index];
                if (net != this && net.Powernet == Powernet)
                    CombineNet(net);
            }


            // Only the first inductor triggers the update, so the balancing runs once per group
            // per round of calls instead of once per inductor.
            if (inductors.Count() > 0 && inductor == inductors[0])
            {
                SetDesiredPower(out var inductorlist);
                SetBeamerNets(inductorlist);
                EqualizeInductors(inductorlist);
            }
            //update my Power Nets
        }

        /// <summary>
        /// Moves every inductor of AbsorbNet into this net when both share the same power net, then
        /// re-spreads the positive-only setting from this net's first inductor.
        /// </summary>
        public void CombineNet(InductorNet AbsorbNet)
        {
            if (Powernet == AbsorbNet.Powernet)
            {
                foreach (var inductor in AbsorbNet.inductors.ToList()) this.AddReciever(inductor);

                Nets.Remove(AbsorbNet);
                inductors = inductors.Distinct().ToList();
                if (inductors.Count() != 0) this.UpdateAllPositive(inductors[0]);
            }
        }


        /// <summary>
        /// Copies the given inductor's positiveonly flag to every inductor in this net whose beamer
        /// sits on the same net as its beamer.
        /// </summary>
        public void UpdateAllPositive(Building_PowerBridgeInductor inductor)
        {
            if (inductor.Beamer != null)
            {
                var samebeamernet = inductors.Where(el =>
                    el.Beamer != null && inductor.Beamer.PowerComp.transNet == el.Beamer.PowerComp.transNet);
                foreach (var il in samebeamernet) il.positiveonly = inductor.positiveonly;
            }
            else
            {
                Messages.Message("PowerLogic.NoBeamer".Translate(), MessageTypeDefOf.RejectInput);
            }
        }

        /// <summary>
        /// Partitions the list by transNet: inductors sharing Inductor's net become a new net, and
        /// the rest are split again by recursion, taking the first remaining inductor as the next
        /// key. Each new non-empty net is balanced at once.
        /// </summary>
        public void SplitNet(
            List<Building_PowerBridgeInductor> list,
            Building_PowerBridgeInductor Inductor)
        {
            var samenet = new List<Building_PowerBridgeInductor>();
            var others = new List<Building_PowerBridgeInductor>();
            foreach (var inductor in list)
                if (inductor.PowerComp.transNet == Inductor.PowerComp.transNet)
                    samenet.Add(inductor);
                else
                    others.Add(inductor);

            var newnet = new InductorNet(samenet);
            Nets.Add(newnet);
            if (others.Count() != 0) SplitNet(others, others[0]);
            if (newnet.inductors.Count() > 0)
            {
                newnet.UpdateAllPositive(newnet.inductors[0]);

                newnet.SetDesiredPower(out var inductorlist);

                newnet.SetBeamerNets(inductorlist);

                newnet.EqualizeInductors(inductorlist);
            }
        }

        /// <summary>
        /// Adds without a duplicate check; callers run Distinct afterwards where needed.
        /// </summary>
        public void AddReciever(Building_PowerBridgeInductor inductor)
        {
            inductor.Net = this;
            inductors.Add(inductor);
        }

        public void RemoveReciever(Building_PowerBridgeInductor inductor)
        {
            inductors.Remove(inductor);
            inductor.Net = null;
            if (inductors.Count() == 0) Nets.Remove(this);
        }

        /// <summary>
        /// Computes each remote-paired inductor's drawsync and currentdesireddraw from the local
        /// net's balance and returns those inductors, which SetBeamerNets then powers.
        /// </summary>
        public void SetDesiredPower(
            out List<Building_PowerBridgeInductor> tempinductors)
        {
            var OtherReciveDraw = 0f;
            otherinductors = 0;

            var totaldrawlimiterdraw = 0f;
            tempinductors = new List<Building_PowerBridgeInductor>();
            foreach (var powerComp in Powernet.powerComps)
            {
                if (powerComp.parent is Building_PowerBridgeInductor inductor)
                {
                    if (inductor.Beamer != null)
                    {
                        // A beamer on the same net as its inductor would only move power in a
                        // loop, so the pair is held at a token 1.
                        if (inductor.PowerComp.transNet == inductor.Beamer.PowerComp.transNet)
                        {
                            SetInductorPair(inductor, 1);
                        }
                        else
                        {
                            tempinductors.Add(inductor);

                            // Draw-limited inductors contribute their fixed drawlimitersdraw and
                            // are not counted among the units that share the deficit.
                            if (inductor.drawlimiter) totaldrawlimiterdraw += inductor.drawlimitersdraw;


                            if (!inductor.drawlimiter &&
                                inductor.Flicker.SwitchIsOn &&
                                inductor.Beamer != null &&
                                inductor.Beamer.GetComp<CompPowerTrader>().PowerOn)
                                otherinductors++;
                        }
                    }
                    else
                    {
                        // An inductor without a beamer is zeroed through SetInductorPair, but only
                        // while it still outputs something.
                        if (powerComp.PowerOutput != 0f) SetInductorPair(inductor, 0);
                    }
                }
                else
                {
                    // Comps with a switch count only while switched on; comps without a
                    // CompFlickable always count.
                    var flick = powerComp.parent.GetComp<CompFlickable>();
                    if (flick != null && flick.SwitchIsOn || flick == null)
                        OtherReciveDraw +=
                            powerComp.PowerOutput;
                }
            }

            if (otherinductors == 0) otherinductors = 1;
            PreviousDraw = RequiredDraw;
            RequiredDraw = OtherReciveDraw;

            // Per-inductor share of the deficit, zero when the limiters' draw already covers it.
            // Example: OtherReciveDraw -600, limiters 0, 3 counted inductors: tempdraw is -200 and
            // each unlimited drawsync becomes 200.
            var tempdraw = OtherReciveDraw + totaldrawlimiterdraw >= 0
                ? 0
                : OtherReciveDraw == 0
                    ? 0
                    : OtherReciveDraw / otherinductors;
            bool delaymet = false;
            // A change holds the state for this call and the next two: CD becomes 2 and then
            // counts 2→1→0 while each call still sets delaymet.
            if (PreviousDraw != RequiredDraw)
            {
                differenceCD = 2;

                delaymet = true;
            }
            else if (differenceCD > 0)
            {
                differenceCD -= 1;
                delaymet = true;
            }

            Compensate = false;
            CanOverdraw = false;
            // Right after a change, a deficit with no batteries, or batteries holding less than
            // the sum of storedEnergyMax times efficiency, turns on compensation. Once the draw
            // has settled, the same battery test enables CanForce and a deficit then allows
            // overdraw.
            if (delaymet)
            {
                if (RequiredDraw < 0)
                    if (Powernet.batteryComps.Count() == 0 || Powernet.CurrentStoredEnergy() <
                        Powernet.batteryComps.Sum(x => x.Props.storedEnergyMax * x.Props.efficiency))
                         Compensate = true;

                if (Compensate) CanForce = true;
            }
            else
            {
                if (Powernet.batteryComps.Count() == 0 || Powernet.CurrentStoredEnergy() <
                    Powernet.batteryComps.Sum(x => x.Props.storedEnergyMax * x.Props.efficiency))
                     CanForce = true;

                if (RequiredDraw < 0
                    &&
                    CanForce) CanOverdraw = true;
            }


            // Overdraw shares must be settled before the loop below adds overdrawsync to each
            // desired draw.
            SyncOverdraw(tempinductors);
            foreach (var l in tempinductors)
            {
                l.drawsync = 0;
                l.currentdesireddraw = 0;
                // Limited inductors always ask for exactly their fixed draw; unlimited ones ask
                // for their share of the deficit, plus compensation and overdraw when those are
                // enabled.
                if (l.drawlimiter)
                {
                    l.currentdesireddraw = l.drawlimitersdraw;
                    l.drawsync = l.drawlimitersdraw;
                }
                else
                {
                    l.drawsync -= tempdraw;
                    l.currentdesireddraw -= tempdraw;
                    if (Compensate) l.currentdesireddraw += l.drawchangecompensator;

                    if (CanOverdraw || (CanForce && l.ForcedOverDraw)) l.currentdesireddraw += l.overdrawsync;
                }
            }
        }


        /// <summary>
        /// Serves inductors whose beamers share the first paired beamer's net, then recurses on the
        /// rest. PassUpRemainder is demand left unmet by the previous group, added to this group's
        /// request; the return value is demand that no later group could meet, which this group's
        /// spare gain then takes back.
        /// </summary>
        private float SetBeamerNets(List<Building_PowerBridgeInductor> inductorlist, float PassUpRemainder = 0f)
        {
            var passup = 0f;
            if (inductorlist.Count() == 0) return 0;

            var tempinductors = new List<Building_PowerBridgeInductor>();
            var others = new List<Building_PowerBridgeInductor>();


            // The first inductor with a beamer sets which beamer net this call serves; every
            // inductor with another beamer net is left for the recursive call.
            var firstpaired = inductorlist
                .FirstOrDefault(x => x != null && x.Beamer != null);
            PowerNet beamernet = null;
            if (firstpaired != null)
                beamernet = firstpaired.Beamer.PowerComp.transNet;

            foreach (var beamerinductor in inductorlist)
                if (beamerinductor.Beamer != null)
                {
                    if (beamernet == beamerinductor.Beamer.PowerComp.transNet)
                        tempinductors.Add(beamerinductor);
                    else
                        others.Add(beamerinductor);
                }


            firstpaired.Beamer.previousGain = firstpaired.Beamer.BeamerGain;
            var ng = 0f;
            // Gain on the beamer net is the output of every comp that wants to be on, skipping
            // this group's own beamers so their current draw does not count against the supply.
            for (var i = 0; i < beamernet.powerComps.Count; i++)
                if (beamernet.powerComps[i].parent.WantsToBeOn() && !tempinductors.Any(x =>
                        x.Beamer == beamernet.powerComps[i].parent
                    ))
                    ng += beamernet.powerComps[i].PowerOutput;

            var netgain = ng;


            firstpaired.Beamer.BeamerGain = ng;
            // A drop of more than 1 is subtracted again, reacting harder to falling supply.
            // Example: previous gain 500, now 300: netgain becomes 300 - 200 = 100.
            if (firstpaired.Beamer.BeamerGain < firstpaired.Beamer.previousGain &&
                Mathf.Max(firstpaired.Beamer.BeamerGain, firstpaired.Beamer.previousGain)
                - Mathf.Min(firstpaired.Beamer.BeamerGain, firstpaired.Beamer.previousGain) > 1)
                netgain -= firstpaired.Beamer.previousGain - firstpaired.Beamer.BeamerGain;

            var netRequiredDrawLimiterDraw = tempinductors.Sum(x => x.drawlimiter ? x.drawlimitersdraw : 0);

            var requesteddraw = 0f;
            var ndraw = 0f;
            var unlimited = tempinductors.Where(el => !el.drawlimiter).ToList();
            var unlimitedcount = unlimited.Count();

            // With no unlimited inductors the incoming remainder cannot be taken here, so it is
            // passed straight on.
            if (unlimitedcount == 0)
            {
                ndraw = PassUpRemainder;
                passup = ndraw;
            }
            else
            {
                requesteddraw = tempinductors
                                     .Sum(x => !x.drawlimiter
                                         ? x.drawsync
                                         : 0)
                                 + PassUpRemainder;


                if (requesteddraw != 0) ndraw = requesteddraw / unlimitedcount;
            }

            // Overdraw and compensation count toward demand only for unlimited inductors and only
            // under the flags SetDesiredPower set.
            var totaloverdraw = tempinductors
                .Sum(x => !x.drawlimiter && (CanOverdraw || (CanForce && x.ForcedOverDraw))
                    ? x.overdrawsync
                    : 0);


            var totalcompensation = tempinductors.Sum(x => !x.drawlimiter && Compensate
                ? x.drawchangecompensator
                : 0);


            var anypositiveonly = tempinductors.Any(x => x.positiveonly);

            var totaldemand = requesteddraw + netRequiredDrawLimiterDraw + totaloverdraw + totalcompensation;
            var drawnoverpossible = 0f;
            var sparegain = 0f;
            // With batteries on the beamer net and no positive-only inductor, requests are granted
            // in full; only power that unpowered beamers could not deliver is passed on.
            if (!anypositiveonly && firstpaired.Beamer.PowerComp.transNet.batteryComps.Count() != 0)
            {
                passup = 0f;
                foreach (var l in tempinductors)
                    if (l.drawlimiter)
                        SetInductorPair(l, l.currentdesireddraw);
                    else
                        passup += SetInductorPair(l, ndraw);
            }
            else
            {
                // A beamer net with negative gain supplies nothing: every pair is set to 0 and the
                // whole demand is passed on.
                if (netgain < 0)
                {
                    drawnoverpossible = 0f;
                    passup = totaldemand;
                    foreach (var l in tempinductors) SetInductorPair(l, drawnoverpossible);
                }
                else
                {
                    // Enough supply: limiters get their full draw, unlimited inductors split the
                    // rest of the demand evenly, and the surplus is kept as sparegain.
                    if (netgain - totaldemand > 0)
                    {
                        passup = 0f;
                        drawnoverpossible = totaldemand - netRequiredDrawLimiterDraw;

                        sparegain = netgain - totaldemand;
                        foreach (var l in tempinductors)
                            if (l.drawlimiter)
                                SetInductorPair(l, l.drawlimitersdraw);
                            else
                                SetInductorPair(l, drawnoverpossible / unlimitedcount);
                    }
                    else
                    {
                        drawnoverpossible = netgain;
 
                        var limiters = tempinductors.Where(el => el.drawlimiter).OrderBy(el => el.drawlimitersdraw).ToList();
                        // Fraction of the limiters' total that the gain can cover. Example:
                        // netgain 300 and limiters totalling 600 give 0.5, so each limiter gets
                        // half its drawlimitersdraw; netgain 1000 gives a cutter of 1, and the 600
                        // left goes to the unlimited inductors.
                        var cutter = limiters.Count == 0? 0: netgain / netRequiredDrawLimiterDraw; //percentage of limited drawlimiterdraws
                        if (cutter >= 1)
                        {
                            cutter = 1;
                            drawnoverpossible = netgain - netRequiredDrawLimiterDraw;
                        }
                        foreach (var l in limiters)
                        {
                            SetInductorPair(l, cutter * l.drawlimitersdraw);
                        }

                        // What unlimited inductors asked for beyond their reduced share is added
                        // to passup for the next beamer net.
                        var reddraw = drawnoverpossible / unlimitedcount;
                        passup += (ndraw - reddraw) * unlimitedcount;
                        foreach (var l in unlimited) SetInductorPair(l, reddraw);
                    }
                }
            }

            // The last group's unmet demand becomes the return value directly.
            var lowerpassup = 0f;
            if (others.Count() > 0)
                lowerpassup = SetBeamerNets(others
                    , passup);
            else
                lowerpassup = passup;


            if (lowerpassup > 0)
            {
                // Spare gain on this net takes back returned shortfall, up to all of it, split
                // evenly among the unlimited inductors that are not positive-only.
                if (unlimitedcount != 0 && sparegain > 0)
                {
                    var share = 0f;
                    if (sparegain < lowerpassup)
                        share = sparegain / unlimited.Count();
                    else
                        share = lowerpassup / unlimited.Count();
                    foreach (var l in unlimited)
                        if (!l.positiveonly)
                        {
                            l.alloweddraw += share;
                            // A return of 0 means the beamer is powered and the extra share was
                            // delivered, so it no longer counts as unmet.
                            if (SetInductorPair(l, l.alloweddraw) == 0)
                                lowerpassup -= share;
                        }
                }
            }

            return lowerpassup;
        }

        //lower from highest down to match least one to balance node. 
        private void EqualizeInductors(List<Building_PowerBridgeInductor> Inductorlist)
        {
            // Collects the beamer nets this net feeds through adaptive-draw inductors outputting
            // more than 200.
            var nets = new List<PowerNet>();
            foreach (var Inductor in Inductorlist)
                if (Inductor.Beamer != null && Inductor.DrawMode == InductorMode.AdaptiveDraw &&
                    Inductor.PT.PowerOutput > 200)
                    nets.Add(Inductor.Beamer.PowerComp.transNet);

            nets = nets.Distinct().ToList();

            // Beamers sitting on this net send power the other way; their inductors are matched
            // against this net's inductors that draw from the same remote net.
            var beamerlist = Powernet.powerComps.Where(el => el.parent is Building_PowerBridgeBeamer).Select(el => el.parent as Building_PowerBridgeBeamer).ToList();
            foreach (var net in nets)
            {
                // Pairs below 400 output are left out of both directions.
                var indcs = beamerlist.Where(el => el.HasInductor && el.ConnectedInductor.PT.PowerOutput > 400 && el.PowerComp.transNet == net).Select(el => el.ConnectedInductor).ToList();

                var indcslist = Inductorlist
                    .Where(el => el.Beamer != null &&
                                 el.DrawMode == InductorMode.AdaptiveDraw && el.PT.PowerOutput > 400 &&
                                 el.Beamer.PowerComp.transNet == net).ToList();
                if (indcs.Count()!=0 && indcslist.Count()!=0)
                {
                    //highest minus lowest, lower, until all mach lowest. then lower all mach lowest to 200 in to.
                    var minouput = indcs.Min(x => x.PT.PowerOutput);
                    var mindraw = indcslist.Min(x => x.PT.PowerOutput);
                    // Flow in both directions is cut by the same amount, leaving the smallest pair
                    // at 200. Example: minimums 900 and 700 give an ActualMin of 500, so each pair
                    // is lowered by 500.
                    var ActualMin = Mathf.Min(minouput, mindraw) - 200;

                    // Only cuts larger than 400 are applied, so small opposing flows stay
                    // untouched.
                    if (ActualMin > 400)
                    {
                        indcs.ForEach(x => this.SetInductorPair(x, x.PT.PowerOutput - ActualMin));
                        indcslist.ForEach(x => this.SetInductorPair(x, x.PT.PowerOutput - ActualMin));
                    }
                }
            }

            
        }

        /// <summary>
        /// Returns the part of power that could not be delivered: 0 when the beamer is powered,
        /// otherwise the full amount, which callers add to the demand they pass on.
        /// </summary>
        private float SetInductorPair(Building_PowerBridgeInductor inductor, float power)
        {
            var beamercomp = inductor.Beamer.TryGetComp<CompPowerTrader>();

            if (beamercomp == null)
            {
                inductor.alloweddraw = 0;
                inductor.PT.PowerOutput = 0;
                return power;
            }

            // The beamer consumes on its net what the inductor produces on the local net, so the
            // beamer output is the negated power.
            beamercomp.PowerOutput = power * -1;
            inductor.alloweddraw = power;
            if (beamercomp.PowerOn)
                inductor.PT.PowerOutput = inductor.alloweddraw;
            else return inductor.alloweddraw;

            return 0;
        }

        /// <summary>
        /// Caps each unlimited inductor's overdrawsync at the largest unlimited overdraw in the net
        /// divided by otherinductors, then hands the unused cap to inductors that wanted more.
        /// </summary>
        public void SyncOverdraw(
            List<Building_PowerBridgeInductor> inductorlist)
        {
            var maxDesiredOverdraw =
                inductors.Max(x => x.drawlimiter ? 0 : x.overdraw) / otherinductors;
            var remainder = 0f;
            var inductortocalculate = new List<Building_PowerBridgeInductor>();
            foreach (var inductor in inductorlist)
                if (CanOverdraw || (Compensate && inductor.ForcedOverDraw)) inductor.overdrawsync = inductor.overdraw;


            // Ascending order means low requesters are handled first, and the cap they leave
            // unused is collected as remainder. Example: overdraws 50, 100 and 300 with
            // otherinductors 3 give a cap of 100, so the inductors get 50, 100 and 100 plus a
            // remainder of 50 for the last one.
            foreach (var inductor in inductorlist.OrderBy(el => el.overdraw))
            {
                if (inductor.drawlimiter)
                {
                    inductor.overdrawsync = 0;
                    continue;
                }

                if (inductor.overdraw <= maxDesiredOverdraw)
                {
                    inductor.overdrawsync = inductor.overdraw;
                    remainder += maxDesiredOverdraw - inductor.overdraw;
                }
                else
                {
                    inductor.overdrawsync = maxDesiredOverdraw;
                    inductortocalculate.Add(inductor);
                }
            }

            if (remainder > 0)
                SyncOverdrawRemainder(inductortocalculate, remainder);
        }

        /// <summary>
        /// Spreads Remainder evenly over inductors still below their overdraw; any inductor that
        /// would pass its overdraw is capped at it, and the excess is spread again among those
        /// still short.
        /// </summary>
        private void SyncOverdrawRemainder(List<Building_PowerBridgeInductor> inductorsRem,
            float Remainder)
        {
            var maxDesiredOverdraw = Remainder / inductorsRem.Count();

            var remainder = 0f;
            var finalist = new List<Building_PowerBridgeInductor>();
            foreach (var inductor in inductorsRem)
            {
                if (inductor.overdraw < inductor.overdrawsync + maxDesiredOverdraw)
                {
                    remainder += maxDesiredOverdraw - (inductor.overdraw - inductor.overdrawsync);
                    inductor.overdrawsync = inductor.overdraw;
                    continue;
                }

                inductor.overdrawsync += maxDesiredOverdraw;
                if (inductor.overdraw > inductor.overdrawsync) finalist.Add(inductor);
            }

            // Recursion stops once no inductor is short or nothing remains to spread.
            if (finalist.Count() != 0)
                if (remainder != 0)
                    SyncOverdrawRemainder(finalist, remainder);
        }
    }
}
