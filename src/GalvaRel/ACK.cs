using Microsoft.Win32;
using static Utilities.Registry;

namespace GalvaRel
{
    internal static class ACK
    {
        public const string Slot = "slot";
    }
}
