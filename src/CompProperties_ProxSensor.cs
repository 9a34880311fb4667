/*
 * Per-def sensor settings: range bounds and starting value, whether range buttons appear, and
 * whether a power-off signal resets detection.
 */
using RimWorld;
using Verse;
namespace PowerLogic
{
    public class CompProperties_ProxSensor : CompProperties
    {
        public float MinRange = 4.8f;
        public float MaxRange = 20.8f;
        public float DefaultRange = 4.8f;
        public bool HasAdjustableRange;
        public bool RequiresPower;
        public CompProperties_ProxSensor()
        {
            compClass = typeof(CompProxSensor);
        }
    }
}
