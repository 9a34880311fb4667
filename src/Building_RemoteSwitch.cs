/*
 * A receiver that transmits grid power while its transceiver is receiving from an origin that is
 * still sending, and while its flick switch is on. Every 20 ticks Tick re-evaluates switchIsOn and
 * notifies the power net manager only when the value changes. The graphic falls back to GraphicOff
 * whenever either switch is off. The inspect text names the signal origin and any different bounce
 * origin.
 */
using System.Text;
using RimWorld;
using UnityEngine;
using Verse;

namespace PowerLogic
{
    [StaticConstructorOnStartup]
    public class Building_RemoteSwitch : Building
    {
        private CompTransceiver CompRemote;
        private bool switchIsOn;
        /// <summary>
        /// Starting at 15 makes the first check happen 5 ticks after spawning.
        /// </summary>
        private int currenttick = 15;
        private CompFlickable flickableComp;

        public static readonly Graphic GraphicOff = GraphicDatabase.Get<Graphic_Single>("Things/Buildings/PowerLogic/RemoteSwitchOff");
        public override bool TransmitsPowerNow
        {
            get
            {
                return flickableComp.SwitchIsOn && switchIsOn;
            }
        }

        public override Graphic Graphic
        {
            get
            {
                if (!switchIsOn || !flickableComp.SwitchIsOn)
                {
                    return GraphicOff;
                }
                // When active, the sensor uses the graphic from its def.
                return base.Graphic;
            }
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            CompRemote = GetComp<CompTransceiver>();
            flickableComp = GetComp<CompFlickable>();
        }

        public override void ExposeData()
        {
            base.ExposeData();
            // The comps are refilled during post-load init if they are still null, because
            // TransmitsPowerNow and Tick dereference them.
            Scribe_Values.Look(ref switchIsOn, "SwitchIsOn", false);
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
            }
        }

        public override string GetInspectString()
        {
            StringBuilder stringBuilder = new StringBuilder(base.GetInspectString());
            if (stringBuilder.Length != 0)
            {
                stringBuilder.AppendLine();
            }
            if (flickableComp.SwitchIsOn)
            {
                stringBuilder.Append("PowerLogic.ReceiverListening".Translate());
                // The origin is named only while the switch is actually on. A bounce origin is
                // added only when it differs from the origin.
                if (switchIsOn && CompRemote.SignalOrigin != null)
                {
                    stringBuilder.Append("PowerLogic.ReceiverDetectSignal".Translate(CompRemote.SignalOrigin.LabelCap));
                    if (CompRemote.SignalBounceOrigin != null && CompRemote.SignalBounceOrigin != CompRemote.SignalOrigin)
                    {
                        stringBuilder.Append("PowerLogic.ReceiverDetectBounce".Translate(CompRemote.SignalBounceOrigin.LabelCap));
                    }
                }
            } else
            {
                stringBuilder.Append("PowerLogic.ReceiverInactive".Translate());
            }
            return stringBuilder.ToString();
        }

        public override void Tick()
        {
            base.Tick();
            currenttick++;
            if (currenttick >= 20)
            {
                if (flickableComp.SwitchIsOn)
                {
                    // The receiving flag alone is not enough. The origin's own transceiver must
                    // still report SendingSig, so the switch drops out once the source stops
                    // sending.
                    if (CompRemote.ReceivingSig && CompRemote.SignalOrigin != null && CompRemote.SignalOrigin.GetComp<CompTransceiver>().SendingSig)
                    {
                        if (!switchIsOn)
                        {
                            switchIsOn = true;
                            this.Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(base.PowerComp);
                        }
                    } else
                    {
                        if (switchIsOn)
                        {
                            switchIsOn = false;
                            this.Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(base.PowerComp);
                        }
                    }
                } else
                {
                    // While flicked off, any active state is cleared at the next check.
                    if (switchIsOn)
                    {
                        switchIsOn = false;
                        this.Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(base.PowerComp);
                    }
                }

                currenttick = 0;
            }
        }
    }
}
