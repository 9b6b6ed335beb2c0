// Stand-in for the Lean Touch library (Lean.Touch): the host puts fingers down with a move for
// the frame; OnFingerSet is raised every frame for each finger that is down.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Touch
{
    public class LeanFinger
    {
        public Vector2 ScaledDelta;
        public bool StartedOverGui;
    }

    public static class LeanTouch
    {
        public static event Action<LeanFinger> OnFingerSet;
        public static List<LeanFinger> fingers = new List<LeanFinger>();

        internal static void RaiseFingers()
        {
            foreach (LeanFinger f in fingers.ToArray())
            {
                OnFingerSet?.Invoke(f);
            }
        }
    }
}
