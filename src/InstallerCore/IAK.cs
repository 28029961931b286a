namespace InstallerCore
{
    internal static class IAK
    {
        public const string ShownEvent = "of-shown";
        public const string AcceptEvent = "of-accept";
    } // InstallAppKeys
}
