// Stand-in for Unity Standard Assets' CrossPlatformInputManager: named virtual axes and buttons.
using System.Collections.Generic;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        static readonly Dictionary<string, VirtualAxis> axes = new Dictionary<string, VirtualAxis>();
        static readonly Dictionary<string, (bool held, bool down)> buttons = new Dictionary<string, (bool, bool)>();

        public class VirtualAxis
        {
            public string name { get; }
            public float GetValue { get; private set; }

            public VirtualAxis(string name) { this.name = name; }

            public void Update(float value) => GetValue = value;
        }

        public static void RegisterVirtualAxis(VirtualAxis axis) => axes[axis.name] = axis;

        public static float GetAxis(string name) => axes.TryGetValue(name, out VirtualAxis a) ? a.GetValue : 0f;

        public static void SetButtonDown(string name)
        {
            buttons.TryGetValue(name, out var b);
            buttons[name] = (true, b.down || !b.held);
        }

        /// <summary>Ends the hold; a press not yet read still counts once.</summary>
        public static void SetButtonUp(string name)
        {
            buttons.TryGetValue(name, out var b);
            buttons[name] = (false, b.down);
        }

        public static bool GetButton(string name) => buttons.TryGetValue(name, out var b) && b.held;

        /// <summary>True once for each press, for the reader that handles it.</summary>
        public static bool GetButtonDown(string name)
        {
            if (!buttons.TryGetValue(name, out var b) || !b.down) return false;
            buttons[name] = (b.held, false);
            return true;
        }
    }
}
