// Stand-in helper shared by the service stand-ins: runs their callbacks a moment later, as the real SDKs answer asynchronously.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Services
{
    public class Later : MonoBehaviour
    {
        static Later runner;
        static readonly List<(float at, Action action)> pending = new List<(float, Action)>();

        /// <summary>Runs the action after the given real (unscaled) time.</summary>
        public static void Run(float seconds, Action action)
        {
            if (!runner) runner = new GameObject("[Services]").AddComponent<Later>();
            pending.Add((Time.unscaledTime + seconds, action));
        }

        void Update()
        {
            foreach (var item in pending.ToArray())
            {
                if (item.at > Time.unscaledTime) continue;
                pending.Remove(item);
                item.action();
            }
        }
    }
}
