// Stand-in glue: the places where the stand-in frame loop (Engine) calls the other stand-ins each frame.
using System;

namespace UnityEngine
{
    internal static class EngineHooks
    {
        /// <summary>Start of a frame, after Time has advanced and before any Update (input edges, scene loading).</summary>
        internal static event Action FrameStart;
        /// <summary>After MonoBehaviour.Update and coroutines, before LateUpdate (tweens).</summary>
        internal static event Action AfterUpdate;
        /// <summary>After LateUpdate, before the end-of-frame destroy pass (physics triggers).</summary>
        internal static event Action FrameEnd;
        /// <summary>Engine.Reset: the stand-ins drop the state they keep between frames.</summary>
        internal static event Action Reset;

        internal static void RunFrameStart() => FrameStart?.Invoke();
        internal static void RunAfterUpdate() => AfterUpdate?.Invoke();
        internal static void RunFrameEnd() => FrameEnd?.Invoke();
        internal static void RunReset() => Reset?.Invoke();
    }
}
