// Stand-in for Unity's engine (Time); not the real thing.
namespace UnityEngine
{
    /// <summary>Simulated time: every frame lasts exactly 1/60 s, whatever the wall clock says.</summary>
    public static class Time
    {
        public static float time { get; private set; }

        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            time = frameCount * Engine.FrameTime;
        }

        internal static void Reset()
        {
            frameCount = 0;
            time = 0f;
        }
    }
}
