/*
 * Drives a float property of a per-instance copy of an Image's material from startA to endA over
 * duration seconds, on unscaled time with in-out quad easing. A particle system plays alongside,
 * and midFunction is called once when the elapsed fraction reaches midTimeNormalized. Awake copies
 * the material and checks the property name, and PlayTween validates the image, copy, property and
 * duration before it starts. isPlaying and midTriggered are shared between PlayTween, StopTween
 * and the tween callbacks, while the scene hooks hide the particles or reset the property to
 * startA.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

public class UI_WorldSelectMenu_Distortion : MonoBehaviour,ISceneLifecycle
{
    [Header("动画参数")]
    public float duration = 1f;
    [Range(0f, 1f)] public float midTimeNormalized = 0.5f;
    public float startA = 1f;
    /// <summary>
    /// The property moves from startA to endA, which is 1 to 10 by default. endA may be below
    /// startA.
    /// </summary>
    public float endA = 10f;

    [Header("材质参数")]
    public string materialPropertyName = "_a";

    [Header("目标组件")]
    public Image targetImage;
    public ParticleSystem targetParticleSystem;

    [Header("事件")]
    public UnityEvent midFunction;

    /// <summary>
    /// The copy is owned by this component and destroyed in OnDestroy.
    /// </summary>
    private Material instanceMaterial;
    private Tween currentTween;
    private bool midTriggered = false;
    private  bool isPlaying = false;

    private void Awake()
    {
        Initialize();
    }

    private void OnDestroy()
    {
        if (currentTween != null && currentTween.IsActive())
        {
            currentTween.Kill();
        }

        if (instanceMaterial != null)
        {
            // Materials created with Instantiate are not released with the GameObject, so the copy
            // is destroyed here.
            DestroyImmediate(instanceMaterial);
        }
    }

    private void Initialize()
    {
        // If the image or its material is missing, no copy is made and ValidateComponents later
        // refuses to play.
        if (targetImage != null && targetImage.material != null)
        {
            // 创建材质副本，避免修改共享资源
            instanceMaterial = Instantiate(targetImage.material);
            targetImage.material = instanceMaterial;

            // 检查材质是否有目标属性
            if (!instanceMaterial.HasProperty(materialPropertyName))
            {
                // At this point a missing property only produces a warning. Playback is blocked
                // later, in ValidateComponents.
                Debug.LogWarning($"材质不包含属性 '{materialPropertyName}'！请检查Shader或属性名称。", this);
            }
        }
    }

    /// <summary>
    /// 开始播放动画
    /// </summary>
    public void PlayTween()
    {

        // A call during playback kills the running tween and restarts from startA.
        if (isPlaying)
        {
            StopTween();
        }

        // 验证组件
        if (!ValidateComponents())
        {
            return;
        }



        // 重置状态
        midTriggered = false;
        isPlaying = true;

        // Requests an interaction block before the animation starts. Nothing in this class calls
        // it with false.
        EventHandler.CallInteractionBlock(true);

        // 开始粒子系统
        StartParticleSystem();

        // 设置材质初始值
        instanceMaterial.SetFloat(materialPropertyName, startA);

        // The getter reads the value that was just set to startA, so the tween runs from startA to
        // endA, for example 1 to 10.
        currentTween = DOTween.To(() => instanceMaterial.GetFloat(materialPropertyName),
            x => instanceMaterial.SetFloat(materialPropertyName, x),
            endA, duration)
                .SetEase(Ease.InOutQuad)
                .OnUpdate(() =>
                {
                    // This checks the elapsed time fraction, not the eased value. With InOutQuad
                    // and 0.5 it fires at half the duration, when the property is about 5.5 on a 1
                    // to 10 run.
                    if (!midTriggered && currentTween.ElapsedPercentage() >= midTimeNormalized)
                    {
                        // The flag is set before the invoke, so an exception is logged once and
                        // never refires.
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
                .OnComplete(() =>
                {

                    // isPlaying returns to false on completion or on kill, which lets the next
                    // PlayTween skip the stop step.
                    isPlaying = false;
                })
                .OnKill(() => isPlaying = false)
                .SetUpdate(true);


    }

    /// <summary>
    /// 停止当前动画
    /// </summary>
    public void StopTween()
    {
        if (currentTween != null && currentTween.IsActive())
        {
            currentTween.Kill();
        }

        // The material value and the particles are left as they are. ResetToStart restores them.
        isPlaying = false;
        midTriggered = false;


    }

    /// <summary>
    /// Stops the tween, puts the property back to startA, and stops and hides the particles.
    /// </summary>
    public void ResetToStart()
    {
        StopTween();

        if (instanceMaterial != null && instanceMaterial.HasProperty(materialPropertyName))
        {
            instanceMaterial.SetFloat(materialPropertyName, startA);
        }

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
            // The object is activated before Play, because an inactive object's particle system
            // does not play.
            targetParticleSystem.gameObject.SetActive(true);

            // 确保粒子系统是停止的，然后开始播放
            if (targetParticleSystem.isPlaying)
            {
                targetParticleSystem.Stop();
            }
            targetParticleSystem.Play();
        }
    }

    private bool ValidateComponents()
    {
        if (targetImage == null)
        {
            Debug.LogWarning("未设置targetImage！", this);
            return false;
        }

        // The copy is null when Awake found no image or no material on it.
        if (instanceMaterial == null)
        {
            Debug.LogWarning("材质副本创建失败！", this);
            return false;
        }

        if (!instanceMaterial.HasProperty(materialPropertyName))
        {
            Debug.LogWarning($"材质不包含属性 '{materialPropertyName}'！", this);
            return false;
        }

        // A zero or negative duration is rejected before any state changes.
        if (duration <= 0)
        {
            Debug.LogWarning("动画时长必须大于0！", this);
            return false;
        }

        return true;
    }

    /// <summary>
    /// 设置材质属性值
    /// </summary>
    public void SetMaterialProperty(float value)
    {
        // The call is ignored without a warning when the copy or the property is missing.
        if (instanceMaterial != null && instanceMaterial.HasProperty(materialPropertyName))
        {
            instanceMaterial.SetFloat(materialPropertyName, value);
        }
    }

    /// <summary>
    /// 获取当前材质属性值
    /// </summary>
    public float GetMaterialProperty()
    {
        if (instanceMaterial != null && instanceMaterial.HasProperty(materialPropertyName))
        {
            return instanceMaterial.GetFloat(materialPropertyName);
        }
        // 0 is returned as the fallback, so callers cannot tell it apart from a real 0.
        return 0f;
    }


    public void OnSceneLoaded()
    {
    }
    public void OnSceneReady()
    {
    }

    public void OnSceneUnloading()
    {
        // Hides the particles but leaves the tween running.
        targetParticleSystem.gameObject.SetActive(false);
    }

    public void OnSceneResumed()
    {
        // Resets the property to startA. A tween that is still running overwrites it on its next
        // update.
        instanceMaterial.SetFloat(materialPropertyName, startA);
    }

    public void OnScenePaused()
    {
        targetParticleSystem.gameObject.SetActive(false);
    }


    // 属性访问器
    public bool IsPlaying => isPlaying;
    /// <summary>
    /// The elapsed fraction from 0 to 1 of the active tween, otherwise 0.
    /// </summary>
    public float Progress => currentTween != null && currentTween.IsActive() ?
        currentTween.ElapsedPercentage() : 0f;



}
