/*
 * Transceiver properties that set the comp class to CompRemoteDoor.
 */
using Verse;

namespace PowerLogic
{
    public class CompProperties_RemoteDoor : CompProperties_Transceiver
    {
        public CompProperties_RemoteDoor()
        {
            compClass = typeof(CompRemoteDoor);
        }
    }
}
