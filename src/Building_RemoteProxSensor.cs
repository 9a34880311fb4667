/*
 * A powered proximity sensor that broadcasts over CompTransceiver instead of carrying grid power.
 * Comp signals set SensorTriggered and start or stop the transceiver. A broadcast is sent only
 * while powered, and only by transceivers whose props mark them as senders. UpdateParentPower
 * scales power draw with sensor range. It runs on spawn, on load, on range change, on power or
 * flick events, and every 600 ticks. The graphic and inspect text show three states: unpowered,
 * triggered and idle.
 */
using System.Text;
using RimWorld;
using UnityEngine;
using Verse;

namespace PowerLogic
{
    [StaticConstructorOnStartup]
    public class Building_RemoteProxSensor : Building
    {
        private CompTransceiver RadioComp;
        private CompPowerTrader CompPT;
        private CompProxSensor SensorComp;
        private CompFlickable flickableComp;
        private bool SensorTriggered;
        /// <summary>
        /// Starting at 590 makes the first periodic power refresh happen 10 ticks after spawning.
        /// </summary>
        private int currenttick = 590;


        public static readonly Graphic GraphicOn = GraphicDatabase.Get<Graphic_Single>("Things/Buildings/PowerLogic/RemoteProxSensorOn");

        public static readonly Graphic GraphicOff = GraphicDatabase.Get<Graphic_Single>("Things/Buildings/PowerLogic/RemoteProxSensorOff");

        public static readonly Graphic GraphicUnpowered = GraphicDatabase.Get<Graphic_Single>("Things/Buildings/PowerLogic/RemoteProxSensorUnpowered");

        public override Graphic Graphic
        {
            get
            {
                if (CompPT != null && CompPT.PowerOn)
                {
                    if (SensorTriggered)
                    {
                        return GraphicOn;
                    }
                    else
                    {
                        return GraphicOff;
                    }
                }
                else
                {
                    return GraphicUnpowered;
                }
            }
        }
        private void UpdateParentPower()
        {
            // Draw is basePowerConsumption × (range − 3)^1.6, set as negative output. For example,
            // a base of 10 at range 11 gives 10 × 8^1.6 ≈ 279, so the output is about −279. A
            // range of 3 draws nothing.
            CompPT.PowerOutput = -CompPT.Props.basePowerConsumption * Mathf.Pow(SensorComp.SensorRange - 3f, 1.6f);
        }

        protected override void ReceiveCompSignal(string signal)
        {
            if (signal == "PowerTurnedOff" || signal == "FlickedOff")
            {
                // Losing power or being flicked off stops sending at once. The power grid mesh is
                // marked dirty and the draw is recomputed.
                SensorTriggered = false;
                RadioComp.SendingSig = false;
                Map.mapDrawer.MapMeshDirty(Position, MapMeshFlag.PowerGrid);
                UpdateParentPower();
            }
            else if(signal == "PowerTurnedOn" || signal == "FlickedOn")
            {
                //If we have already triggered when we received the power/flickable on signal then all is well
                if (CompPT.PowerOn && SensorTriggered)
                {
                    if (RadioComp.Props.SignalSender)
                    {
                        RadioComp.SendSigAsOrigin();
                    }
                    Map.mapDrawer.MapMeshDirty(Position, MapMeshFlag.PowerGrid);
                }
                UpdateParentPower();
            }
            else if(signal == "ProximityFound")
            {
                // The trigger is recorded even while unpowered, so a later power-on signal can
                // start sending.
                SensorTriggered = true;
                //We have power, so light it up!
                if (CompPT.PowerOn)
                {
                    if (RadioComp.Props.SignalSender)
                    {
                        RadioComp.SendSigAsOrigin();
                    }
                    Map.mapDrawer.MapMeshDirty(Position, MapMeshFlag.PowerGrid);
                }
            }
            else if(signal == "ProximityLost")
            {
                // Losing the target stops sending whether or not the sensor has power.
                SensorTriggered = false;
                RadioComp.SendingSig = false;
                Map.mapDrawer.MapMeshDirty(Position, MapMeshFlag.PowerGrid);
            }
            else if (signal == "SensorRangeChange")
            {
                UpdateParentPower();
            }
            base.ReceiveCompSignal(signal);
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            CompPT = GetComp<CompPowerTrader>();
            RadioComp = GetComp<CompTransceiver>();
            flickableComp = GetComp<CompFlickable>();
            SensorComp = GetComp<CompProxSensor>();
            // UpdateParentPower reads CompPT and SensorComp, so it runs only after both are
            // fetched.
            UpdateParentPower();

        }

        public override void ExposeData()
        {
            Scribe_Values.Look(ref SensorTriggered, "CurrentlyTriggered", false);
            base.ExposeData();
            // After loading, every comp is refilled if it is still null and the draw is
            // recomputed.
            if(Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                if (CompPT == null)
                {
                    CompPT = GetComp<CompPowerTrader>();
                }
                if (flickableComp == null)
                {
                    flickableComp = GetComp<CompFlickable>();
                }
                if (RadioComp == null)
                {
                    RadioComp = GetComp<CompTransceiver>();
                }
                if (SensorComp == null)
                {
                    SensorComp = GetComp<CompProxSensor>();
                }
                UpdateParentPower();
            }
        }

        public override string GetInspectString()
        {
            StringBuilder stringBuilder = new StringBuilder(base.GetInspectString());
            if (stringBuilder.Length != 0)
            {
                stringBuilder.AppendLine();
            }
            // A missing power comp is reported the same way as having no power.
            if(CompPT == null || !CompPT.PowerOn)
            {
                stringBuilder.AppendLine("Unpowered: Inactive");
            } else
            {
                if (SensorTriggered)
                {
                    stringBuilder.AppendLine("Transmitting");
                } else
                {
                    stringBuilder.AppendLine("Not Transmitting");
                }
            }
            stringBuilder.Append("CurrentRadius".Translate() + ": " + SensorComp.SensorRange.ToString());
            return stringBuilder.ToString();
        }

        public override void Tick()
        {
            currenttick++;
            // Refreshes the draw every 600 ticks, in addition to the signal-driven updates.
            if(currenttick >= 600)
            {
                UpdateParentPower();
                currenttick = 0;
            }
            base.Tick();
        }
    }
}
