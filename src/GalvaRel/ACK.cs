using Microsoft.Win32;
using Utilities.Registry;

namespace GalvaRel
{
    internal static class ACK
    {
        public const string Slot = "slot";
    }
}
