// Stand-in for Unity's UnityEngine.Time (the engine can't be had here): game time advanced by GameLoop
// in fixed frames; realtimeSinceStartup is the only wall clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal const float frameLength = 1f / 60f;
        internal static double timeDouble, fixedTimeDouble;
        internal static float frameDelta;
        internal static bool inFixedStep;
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float time => (float)(inFixedStep ? fixedTimeDouble : timeDouble);
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Reset()
        {
            timeDouble = fixedTimeDouble = 0;
            frameDelta = 0;
            inFixedStep = false;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
