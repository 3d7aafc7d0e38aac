// Stand-in for DOTween's DG.Tweening: Sequence, which plays nested tweens and callbacks on its own timeline.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed partial class Sequence : Tween
    {
        sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public float Start => at + (tween != null ? tween.delay : 0f);
        }

        readonly List<Item> items = new List<Item>();
        internal float lastInsertTime;
        float timelinePosition = -1f;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal void Add(float at, Tween tween)
        {
            if (tween == null || tween.parent != null) return;
            TweenManager.Unregister(tween);
            tween.parent = this;
            if (tween.loops < 0) tween.loops = 1;
            items.Add(new Item { at = at, tween = tween });
            lastInsertTime = at;
            duration = Math.Max(duration, at + tween.delay + tween.FullDuration);
        }

        internal void AddCallback(float at, TweenCallback callback)
        {
            items.Add(new Item { at = at, callback = callback });
            lastInsertTime = at;
            duration = Math.Max(duration, at);
        }

        internal void Prepend(float interval)
        {
            foreach (Item item in items) item.at += interval;
            lastInsertTime += interval;
            duration += interval;
        }

        internal override void Render(float easedFraction)
        {
            float t = Math.Max(0f, Math.Min(1f, easedFraction)) * duration;
            float previous = timelinePosition;
            timelinePosition = t;
            if (t >= previous)
            {
                for (int i = 0; i < items.Count && active; i++)
                {
                    Item item = items[i];
                    if (item.callback != null)
                    {
                        if (item.at > previous && item.at <= t || item.at <= 0f && previous < 0f) item.callback();
                        continue;
                    }
                    Tween child = item.tween;
                    if (!child.active || child.TargetDestroyed) continue;
                    float local = t - item.Start;
                    if (local < 0f && !child.started) continue;
                    MoveChild(child, local);
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0 && active; i--)
                {
                    Tween child = items[i].tween;
                    if (child == null || !child.active || !child.started || child.TargetDestroyed) continue;
                    MoveChild(child, t - items[i].Start);
                }
                // Back at the start, the callbacks at time zero fire again on the next pass forward.
                if (t <= 0f) timelinePosition = -1f;
            }
        }

        static void MoveChild(Tween child, float local)
        {
            local = Math.Max(0f, Math.Min(local, child.FullDuration));
            if (child.started && local == child.position) return;
            child.Goto(local);
        }

        internal override void OnKilled()
        {
            foreach (Item item in items) item.tween?.Kill();
        }
    }
}
