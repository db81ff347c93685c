/*
 * Supplies the update subfolder segment and controller executable name joined into paths.
 */
namespace update
{
    static class Constants
    {
        public const string updatePath = @"\update\";
        public const string updateControllerExe = @"updateController.exe";
    }
}
