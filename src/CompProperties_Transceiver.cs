/*
 * Per-def transceiver settings, namely default channel, channel bounds and the sender and receiver
 * flags, bound to CompTransceiver as the component class.
 */
using RimWorld;
using Verse;
namespace PowerLogic
{
    public class CompProperties_Transceiver : CompProperties
    {
        public int defaultChannel;
        public int MinChannel;
        public int MaxChannel = 20;
        public bool SignalSender;
        public bool SignalReceiver;
        public CompProperties_Transceiver()
        {
            compClass = typeof(CompTransceiver);
        }
    }
}
