// Stand-in for UnityEngine.Time: advanced by the frame loop (Frames.Step), one frame = 1/60 s.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt; deltaTime = dt * timeScale; time += deltaTime; realtimeSinceStartup += dt;
        }
        internal static void Reset() { deltaTime = unscaledDeltaTime = time = realtimeSinceStartup = 0; frameCount = 0; timeScale = 1; }
    }
}
