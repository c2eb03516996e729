/*
 * Writes Unity log messages only for layers whose bit is set in a static mask. For example, a mask
 * of 5 (binary 101) enables layers 0 and 2.
 */
using UnityEngine;

namespace game
{
    class Trace
    {
        private static int _layerMask;

        static Trace()
        {
            // The mask starts at 0, so every message is suppressed until SetLogLevel enables some
            // layer.
            SetLogLevel(0);
        }

        public static void SetLogLevel(int layerMask)
        {
            _layerMask = layerMask;
        }

        public static void Log(object message, int layer = 0)
        {
            // Tests the single bit for the layer, and Log uses layer 0 by default.
            if ((_layerMask & (1 << layer)) == (1 << layer))
            {
                Debug.Log(message);
            }
        }

        public static void LogError(object message, int layer)
        {
            if ((_layerMask & (1 << layer)) == (1 << layer))
            {
                Debug.LogError(message);
            }
        }

        public static void LogWarning(object message, int layer)
        {
            if ((_layerMask & (1 << layer)) == (1 << layer))
            {
                Debug.LogWarning(message);
            }
        }
    }
}
