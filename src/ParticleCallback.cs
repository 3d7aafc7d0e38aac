/*
 * MonoBehaviour that raises OnFinished once per enable when its particle systems stop or a time
 * cap passes. Update watches for a change from playing to stopped, and OnParticleSystemStopped
 * offers a second path. Finish's flag lets only the first of these fire, and OnEnable resets the
 * timing for pooled reuse.
 */
using System;
using UnityEngine;

/// <summary>
/// 粒子播放完成回调：粒子系统播完后触发 OnFinished（如爆炸特效播完后回到对象池）。
/// 在 Update 中检测粒子由播放转为停止，并以最长持续时间兜底（粒子未播放或循环播放时）。
/// </summary>
public class ParticleCallback : MonoBehaviour
{
    [Tooltip("要监听的粒子系统；为空时取自身及子物体上的全部粒子系统")]
    [SerializeField] private ParticleSystem[] particleSystems;

    [Tooltip("最长持续时间（秒），到时无论粒子是否结束都触发完成；<=0 表示不限")]
    [SerializeField] private float maxDuration = 3f;

    public event Action OnFinished;

    private float elapsed;
    private bool hasPlayed;
    private bool finished;

    private void Awake()
    {
        if (particleSystems == null || particleSystems.Length == 0)
        {
            particleSystems = GetComponentsInChildren<ParticleSystem>(true);
        }
    }

    private void OnEnable()
    {
        // 每次启用（含从对象池取出）重新计时
        elapsed = 0f;
        hasPlayed = false;
        finished = false;
    }

    private void Update()
    {
        if (finished)
        {
            return;
        }

        elapsed += Time.deltaTime;

        bool playing = IsAnyPlaying();
        if (playing)
        {
            hasPlayed = true;
        }

        // Requiring hasPlayed stops systems that have not started yet from finishing at once; with
        // maxDuration 3, a looping system finishes on the first frame where elapsed reaches 3 s.
        if ((hasPlayed && !playing) || (maxDuration > 0f && elapsed >= maxDuration))
        {
            Finish();
        }
    }

    /// <summary>
    /// Unity 在粒子系统 Stop Action 为 Callback 时发送
    /// </summary>
    private void OnParticleSystemStopped()
    {
        Finish();
    }

    private bool IsAnyPlaying()
    {
        if (particleSystems == null)
        {
            return false;
        }

        foreach (ParticleSystem ps in particleSystems)
        {
            if (ps != null && ps.isPlaying)
            {
                return true;
            }
        }
        return false;
    }

    private void Finish()
    {
        if (finished)
        {
            return;
        }
        // Set before invoking, so a listener that triggers another stop path cannot raise
        // OnFinished a second time.
        finished = true;
        OnFinished?.Invoke();
    }
}
