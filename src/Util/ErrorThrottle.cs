/*
 * Limits error logging per key. The first error for a key is logged in full and later ones are
 * only counted. Once 60 seconds of real time have passed since the window began, the next error
 * logs a one-line summary with the count and starts a new window.
 */
using System.Collections.Generic;

namespace RepairKits.Util
{
    // 같은 오류가 프레임마다 반복될 때(Player 접근 시점의 null 등) 로그를 도배하지 않도록
    // 키별로 오류 윈도우당 1회만 남긴다.
    internal static class ErrorThrottle
    {
        private const float WindowSeconds = 60f;
        /// <summary>
        /// One State per key string, kept for the life of the process.
        /// </summary>
        private static readonly Dictionary<string, State> s_states = new Dictionary<string, State>();

        private sealed class State
        {
            public float WindowStart;
            public int Count;
        }

        public static void Log(string key, System.Exception ex)
        {
            State state;
            if (!s_states.TryGetValue(key, out state))
            {
                // realtimeSinceStartup keeps the window running while game time is paused or
                // scaled.
                state = new State { WindowStart = UnityEngine.Time.realtimeSinceStartup, Count = 0 };
                s_states[key] = state;
                Plugin.Log.LogError($"[RepairKits] {key}: {ex}");
                return;
            }
            // Example: the first error at t=0 is logged in full, and errors at 10 s and 30 s are
            // only counted. An error at 65 s makes Count 3 and logs a summary of 3 with its own
            // type and message, then restarts the window at 65 s.
            state.Count++;
            float now = UnityEngine.Time.realtimeSinceStartup;
            if (now - state.WindowStart >= WindowSeconds)
            {
                Plugin.Log.LogError($"[RepairKits] {key}: 최근 {WindowSeconds:F0}초간 {state.Count}회 발생(마지막: {ex.GetType().Name}: {ex.Message})");
                state.WindowStart = now;
                state.Count = 0;
            }
        }
    }
}
