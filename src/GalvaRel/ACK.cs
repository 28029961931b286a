/*
 * Holds one shared string constant, Slot.
 */
namespace GalvaRel
{
    internal static class ACK
    {
        public const string Slot = "slot";
    }
}
