using UnityEngine;

namespace Swim.Logging
{
    // The log of the game's SWIM layer.
    public static class SWIMLogger
    {
        public static void Log(string message)
        {
            Debug.Log("[SWIM] " + message);
        }
    }
}
