using UnityEngine;

namespace Torlara
{
    /// <summary>
    /// The SDK's log, written through the engine's Debug log.
    /// </summary>
    public static class Console
    {
        public static void Exception(string message, System.Exception exception)
        {
            Debug.LogError(exception == null ? message : message + ": " + exception);
        }

        public static void Warning(string message)
        {
            Debug.LogWarning(message);
        }
    }
}
