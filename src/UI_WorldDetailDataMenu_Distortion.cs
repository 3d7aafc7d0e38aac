/*
 * Plays a one-shot effect. It switches on a particle system, plays a sound, and runs a linear
 * 0-to-1 tween on unscaled time for duration seconds that fires midFunction once when progress
 * reaches midTimeNormalized. isPlaying and midTriggered are shared between PlayEffect, StopEffect
 * and the tween callbacks, and starting while already playing first stops the running effect. The
 * scene pause and resume hooks only toggle the particle object's active state.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

public class UI_WorldDetailDataMenu_Distortion : MonoBehaviour, ISceneLifecycle
{
    [Header("动画参数")]
    public float duration = 1f;
    [Range(0f, 1f)] public float midTimeNormalized = 0.5f;

    [Header("目标组件")]
    public ParticleSystem targetParticleSystem;

    [Header("事件")]
    public UnityEvent midFunction;

    /// <summary>
    /// Holds the running tween so that StopEffect, OnDestroy and Progress can reach it. After Kill,
    /// IsActive reports false.
    /// </summary>
    private Tween currentTween;
    /// <summary>
    /// Keeps midFunction to at most one call per play. Both PlayEffect and StopEffect clear it.
    /// </summary>
    private bool midTriggered = false;
    private bool isPlaying = false;
    [Header("音效设置")]
    [SerializeField] private AudioClip triggeroundClip;

    /// <summary>
    /// Killing the tween here stops its update callback from running after this component is
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (currentTween != null && currentTween.IsActive())
        {
            currentTween.Kill();
        }
    }

    /// <summary>
    /// 播放动画效果
    /// </summary>
    public void PlayEffect()
    {
        // A second call during playback restarts the effect from zero instead of being ignored, so
        // midFunction can fire again.
        if (isPlaying)
        {
            StopEffect();
        }

        if (!ValidateComponents())
        {
            return;
        }

        // 重置状态
        midTriggered = false;
        // Set before the tween starts, and cleared again by the tween's OnComplete or OnKill. An
        // early return on failed validation leaves both flags untouched.
        isPlaying = true;

        // 阻挡交互
        EventHandler.CallInteractionBlock(true);

        // 开始粒子系统
        StartParticleSystem();
        // If no AudioManager instance exists, the sound is skipped without error. It plays at the
        // world origin.
        AudioManager.Instance?.PlaySoundByClip(triggeroundClip, Vector3.zero, null);
        // 创建动画
        currentTween = DOVirtual.Float(0f, 1f, duration, (progress) =>
        {
            // 在中间时间点触发中间函数
            if (!midTriggered && progress >= midTimeNormalized)
            {
                // The flag is set before the invoke, so a throwing listener is still counted as
                // fired and is only logged. For example, with duration 1 and midTimeNormalized
                // 0.5, it fires on the first update at or after about 0.5 s. With a value of 0, it
                // fires on the first update.
                midTriggered = true;
                try
                {
                    midFunction?.Invoke();
                }
                catch (System.Exception e)
                {
                    Debug.LogError($"中间函数执行出错: {e.Message}", this);
                }
            }
        })
        .SetEase(Ease.Linear)
        .OnComplete(() => isPlaying = false)
        .OnKill(() => isPlaying = false)
        .SetUpdate(true);
    }

    /// <summary>
    /// 停止当前效果
    /// </summary>
    public void StopEffect()
    {
        // 停止动画
        if (currentTween != null && currentTween.IsActive())
        {
            currentTween.Kill();
        }

        // Both flags are cleared even when no tween was active, so a stop always leaves the
        // component ready for PlayEffect.
        isPlaying = false;
        midTriggered = false;

        // 停止粒子系统
        StopParticleSystem();
    }

    /// <summary>
    /// Unlike StopEffect, which only stops emission, this also deactivates the particle object.
    /// </summary>
    public void ResetEffect()
    {
        StopEffect();

        if (targetParticleSystem != null)
        {
            targetParticleSystem.Stop();
            targetParticleSystem.gameObject.SetActive(false);
        }
    }

    private void StartParticleSystem()
    {
        if (targetParticleSystem != null)
        {
            // The object is activated first, because a particle system on an inactive object does
            // not play.
            targetParticleSystem.gameObject.SetActive(true);

            // 确保粒子系统是停止的，然后开始播放
            if (targetParticleSystem.isPlaying)
            {
                // Stopping before Play restarts emission from the beginning instead of continuing
                // an earlier run.
                targetParticleSystem.Stop();
            }
            targetParticleSystem.Play();
        }
    }

    private void StopParticleSystem()
    {
        if (targetParticleSystem != null && targetParticleSystem.isPlaying)
        {
            targetParticleSystem.Stop();
        }
    }

    private bool ValidateComponents()
    {
        if (targetParticleSystem == null)
        {
            Debug.LogWarning("未设置targetParticleSystem！", this);
            return false;
        }

        // A zero or negative duration is rejected, so PlayEffect returns before any flag, sound or
        // tween is touched.
        if (duration <= 0)
        {
            Debug.LogWarning("效果时长必须大于0！", this);
            return false;
        }

        return true;
    }

    /// <summary>
    /// 暂停粒子系统（不停止动画）
    /// </summary>
    public void PauseParticleSystem()
    {
        if (targetParticleSystem != null && targetParticleSystem.isPlaying)
        {
            // Only the particles freeze. The tween keeps running, so midFunction can still fire
            // while they are paused.
            targetParticleSystem.Pause();
        }
    }

    /// <summary>
    /// 恢复粒子系统
    /// </summary>
    public void ResumeParticleSystem()
    {
        if (targetParticleSystem != null)
        {
            targetParticleSystem.Play();
        }
    }


    public void OnSceneLoaded()
    {
    }

    public void OnSceneReady()
    {
    }

    public void OnSceneUnloading()
    {
    }

    public void OnSceneResumed()
    {
        // Resuming only re-enables the object. It does not restart emission or the tween.
        targetParticleSystem.gameObject.SetActive(true);

    }


    public void OnScenePaused()
    {
        targetParticleSystem.gameObject.SetActive(false);
    }

    // 属性访问器
    public bool IsPlaying => isPlaying;
    /// <summary>
    /// The elapsed fraction from 0 to 1 of the active tween, or 0 when there is none.
    /// </summary>
    public float Progress => currentTween != null && currentTween.IsActive() ?
        currentTween.ElapsedPercentage() : 0f;
    public bool IsParticleSystemPlaying => targetParticleSystem != null && targetParticleSystem.isPlaying;

}
