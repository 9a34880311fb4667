/*
 * A radar-style sensor that transmits power while CompProxSensor reports something in range and
 * the flick switch is on. Changes in state arrive as comp signals, and each one notifies the power
 * net manager. Draw adds a rotating sweep and a grid on top of the base graphic. The sweep angle
 * advances in Tick only while the sensor is switched on and its map is the one being viewed.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace PowerLogic
{
    [StaticConstructorOnStartup]
    public class Building_ProxSensor : Building
    {
        public static readonly Graphic GraphicBase = GraphicDatabase.Get<Graphic_Single>("Things/Buildings/PowerLogic/ProxSensorRadBase");
        private static readonly Material SweeperMat = MaterialPool.MatFrom("Things/Buildings/PowerLogic/ProxSensorSweep");
        private static readonly Material GridMat = MaterialPool.MatFrom("Things/Buildings/PowerLogic/ProxSensorRadGrid");
        /// <summary>
        /// Current rotation of the sweep in degrees.
        /// </summary>
        private float sweeper;
        protected CompFlickable flickableComp;
        private CompProxSensor SensorComp;
        private bool SensorTriggered;

        public override Graphic Graphic
        {
            get
            {
                return GraphicBase;
            }
        }

        public override bool TransmitsPowerNow
        {
            get
            {
                return (SensorTriggered && flickableComp.SwitchIsOn);
            }
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            // Both comps are fetched before base.SpawnSetup runs, and refilled during post-load
            // init if they are still null.
            flickableComp = GetComp<CompFlickable>();
            SensorComp = GetComp<CompProxSensor>();
            base.SpawnSetup(map, respawningAfterLoad);
        }

        public override void ExposeData()
        {
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                if(flickableComp == null)
                {
                    flickableComp = GetComp<CompFlickable>();
                }
                if(SensorComp == null)
                {
                    SensorComp = GetComp<CompProxSensor>();

                }
            }
            // Only the trigger flag is saved. TransmitsPowerNow also reads the flick comp, so that
            // comp must be set before power is checked.
            Scribe_Values.Look(ref SensorTriggered, "CurrentlyTriggered", false);
            base.ExposeData();
        }

        protected override void ReceiveCompSignal(string signal)
        {
            // FlickedOff and ProximityLost clear the trigger, and ProximityFound sets it. Each
            // notifies so the net rebuilds, and every signal is then passed on to the base class.
            if (signal == "FlickedOff")
            {
                SensorTriggered = false;
                this.Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(base.PowerComp);
            }
            else if (signal == "ProximityFound")
            {
                SensorTriggered = true;
                this.Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(base.PowerComp);
            }
            else if(signal == "ProximityLost")
            {
                SensorTriggered = false;
                this.Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(base.PowerComp);
            }
            base.ReceiveCompSignal(signal);
        }

        public override void Draw()
        {
            base.Draw();
            Matrix4x4 top = default;
            Matrix4x4 topgrid = default;
            // The sweep sits one altitude step above the base and the grid two steps above it, so
            // the grid draws over the sweep.
            top.SetTRS(DrawPos + Altitudes.AltIncVect, sweeper.ToQuat(), Vector3.one);
            topgrid.SetTRS(DrawPos + Altitudes.AltIncVect + Altitudes.AltIncVect, default, Vector3.one);
            Graphics.DrawMesh(MeshPool.plane10, top, SweeperMat, 0);
            Graphics.DrawMesh(MeshPool.plane10, topgrid, GridMat, 1);
        }

        public override void Tick()
        {
            base.Tick();
            if (flickableComp.SwitchIsOn && Find.VisibleMap == Map)
            {
                // At 0.4 degrees per tick, wrapped at 360, one full turn takes 900 ticks.
                sweeper = (sweeper + 0.4f) % 360f;
            }
        }
    }
}
