/*
 * OptionalService forwards Pause and Resume to BDService. BDService.Pause always returns true and
 * its Resume does nothing. IgnoreErrorFiles is an empty array.
 */
using Utilities;

namespace Installer
{
    internal static class OptionalService
    {
        public static readonly string[] IgnoreErrorFiles = new string[0];
        public static bool Pause(Configuration config)
        {
            return BDService.Pause(config);
        }
        
        public static void Resume(Configuration config)
        {
            BDService.Resume(config);
        }
    }
    
    internal static class BDService
    {
        public static bool Pause(Configuration config)
        {
            return true;
        }
        
        public static void Resume(Configuration config)
        {            
        }
    }
}
