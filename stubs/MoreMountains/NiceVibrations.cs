// Stand-in for the MoreMountains assets: NiceVibrations haptics (printed while vibration is on), and the namespaces the scripts import.
using System;

namespace MoreMountains.NiceVibrations
{
    public enum HapticTypes { Selection, Success, Warning, Failure, LightImpact, MediumImpact, HeavyImpact }

    public static class MMVibrationManager
    {
        public static bool IsVibrationEnabled = true;

        public static void Haptic(HapticTypes type)
        {
            if (IsVibrationEnabled) Console.WriteLine("Haptic: " + type);
        }
    }
}

namespace MoreMountains.Tools
{
    static class Namespace { }
}

namespace MoreMountains.TopDownEngine
{
    static class Namespace { }
}
