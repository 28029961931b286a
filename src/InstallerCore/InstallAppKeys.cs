/*
 * Holds the event name constants for shown and accept.
 */
namespace InstallerCore
{
    internal static class InstallAppKeys
    {
        public const string ShownEvent = "of-shown";
        public const string AcceptEvent = "of-accept";
    }
}
