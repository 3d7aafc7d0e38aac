// Stand-in for DOTween's DG.Tweening: the manager that runs the root tweens on the frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static readonly List<Tween> snapshot = new List<Tween>();

        static TweenManager()
        {
            EngineHooks.AfterUpdate += Update;
            EngineHooks.Reset += tweens.Clear;
        }

        internal static void EnsureHooked() { }

        internal static T Register<T>(T tween) where T : Tween
        {
            tweens.Add(tween);
            return tween;
        }

        internal static void Unregister(Tween tween) => tweens.Remove(tween);

        static void Update()
        {
            // Unlike DOTween, which multiplies frame times by its global DOTween.timeScale, this
            // stub steps each tween by the raw deltaTime or unscaledDeltaTime.
            float dt = Time.deltaTime;
            float unscaledDt = Time.unscaledDeltaTime;
            snapshot.Clear();
            snapshot.AddRange(tweens);
            foreach (Tween tween in snapshot)
            {
                if (!tween.active || !tween.isPlaying || tween.parent != null) continue;
                try
                {
                    if (tween.TargetDestroyed) tween.Kill();
                    else tween.Step(tween.isIndependentUpdate ? unscaledDt : dt);
                }
                catch (Exception e)
                {
                    // Safe mode: a failing tween is logged and killed, the others keep running.
                    Debug.LogWarning("DOTween: a tween threw and was killed: " + e);
                    try { tween.Kill(); } catch (Exception) { tween.active = false; }
                }
            }
            snapshot.Clear();
            tweens.RemoveAll(t => !t.active || t.parent != null);
        }

        internal static int KillBy(object targetOrId, bool complete)
        {
            if (targetOrId == null) return 0;
            int count = 0;
            foreach (Tween tween in tweens.ToArray())
            {
                if (!tween.active || tween.parent != null) continue;
                if (ReferenceEquals(tween.target, targetOrId) || tween.id != null && tween.id.Equals(targetOrId))
                {
                    tween.Kill(complete);
                    count++;
                }
            }
            return count;
        }
    }
}
