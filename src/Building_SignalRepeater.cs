/*
 * A powered relay that copies a received signal into its own sending flag. Every 20 ticks, while
 * powered, it sends if it is receiving from an origin that is still sending, and stops otherwise.
 * Losing power or being flicked off clears both the sending and receiving flags at once through
 * comp signals. The inspect text reports on power and the detected origins.
 */
using System.Text;
using RimWorld;
using Verse;

namespace PowerLogic
{
    public class Building_SignalRepeater : Building
    {
        private CompTransceiver CompRemote;
        private CompFlickable flickableComp;
        private CompPowerTrader Power;
        /// <summary>
        /// Starting at 15 makes the first check happen 5 ticks after spawning.
        /// </summary>
        private int currenttick = 15;

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            CompRemote = GetComp<CompTransceiver>();
            flickableComp = GetComp<CompFlickable>();
            Power = GetComp<CompPowerTrader>();
        }

        protected override void ReceiveCompSignal(string signal)
        {
            if (signal == "FlickedOff" || signal == "PowerTurnedOff")
            {
                // Receiving is cleared as well as sending, so the relay does not pick the signal
                // back up until it is received again.
                CompRemote.SendingSig = false;
                CompRemote.ReceivingSig = false;
            }
            base.ReceiveCompSignal(signal);
        }
        public override void ExposeData()
        {
            base.ExposeData();
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                if (flickableComp == null)
                {
                    flickableComp = GetComp<CompFlickable>();
                }
                if (CompRemote == null)
                {
                    CompRemote = GetComp<CompTransceiver>();
                }
                if (Power == null)
                {
                    Power = GetComp<CompPowerTrader>();
                }
            }
        }

        public override void Tick()
        {
            base.Tick();
            currenttick++;
            if (currenttick >= 20)
            {
                // Only power is checked here. The flick state affects the relay only through the
                // FlickedOff signal.
                if (Power.PowerOn)
                {
                    if (CompRemote.ReceivingSig && CompRemote.SignalOrigin != null && CompRemote.SignalOrigin.GetComp<CompTransceiver>().SendingSig)
                    {
                        if (!CompRemote.SendingSig)
                        {
                            CompRemote.SendingSig = true;
                        }
                    }
                    else
                    {
                        if (CompRemote.SendingSig)
                        {
                            CompRemote.SendingSig = false;
                        }
                    }
                }
                else
                {
                    // Without power, sending is forced off at every check.
                    CompRemote.SendingSig = false;
                }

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
            // Status depends on power, not the flick switch, unlike the receiver switch.
            if (Power.PowerOn)
            {
                stringBuilder.Append("PowerLogic.ReceiverListening".Translate());
                if (CompRemote.ReceivingSig && CompRemote.SignalOrigin != null)
                {
                    stringBuilder.Append("PowerLogic.ReceiverDetectSignal".Translate(CompRemote.SignalOrigin.LabelCap));
                    if (CompRemote.SignalBounceOrigin != null && CompRemote.SignalBounceOrigin != CompRemote.SignalOrigin)
                    {
                        stringBuilder.Append("PowerLogic.ReceiverDetectBounce".Translate(CompRemote.SignalBounceOrigin.LabelCap));
                    }
                }
            }
            else
            {
                stringBuilder.Append("PowerLogic.ReceiverInactive".Translate());
            }
            return stringBuilder.ToString();
        }
    }
}
