/*
 * Intensity-level calls resolve to a preset and feed the parameterized Shake. That method fills
 * negative arguments from the defaults, scales strength by the saved player setting, caps it, and
 * starts one DOTween position shake on the main camera's transform. The pre-shake local position
 * is captured only when no shake is running, so overlapping shakes restore to where the camera
 * stood before the first one. StopShake kills the active tween and writes that position back, and
 * each new shake calls it first, so only one shake tween is tracked at a time. If Awake finds no
 * Camera.main, every later shake returns early.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Camera shake service; shakes the main camera with DOTween and restores its pre-shake local
/// position when a shake is stopped, or when it ends unless a follow component with a target moves
/// the camera.
/// </summary>
public class CameraShakeManager : Singleton<CameraShakeManager>
{
    /// <summary>
    /// Serializable so the presets can be tuned in the Inspector; it is a class, so
    /// GetPresetByIntensity hands back the stored object and SetPresetParameters edits it in place.
    /// </summary>
    [System.Serializable]
    public class ShakePreset
    {
        public float duration;
        public float strength;
        public int vibrato;
        public float randomness;

        public ShakePreset(float duration, float strength, int vibrato, float randomness)
        {
            this.duration = duration;
            this.strength = strength;
            this.vibrato = vibrato;
            this.randomness = randomness;
        }
    }

    [Header("震屏设置")]
    [SerializeField] private float defaultShakeDuration = 0.2f;
    [SerializeField] private float defaultShakeStrength = 0.3f;
    [SerializeField] private int defaultVibrato = 10;
    [SerializeField] private float defaultRandomness = 90f;
    [Header("抖动限制设置")]
    [SerializeField] private float maxShakeStrength = 1.5f;

    [Header("预设震动参数")]
    [SerializeField] private ShakePreset tinyShake = new ShakePreset(0.05f, 0.05f, 4, 90f);
    [SerializeField] private ShakePreset smallShake = new ShakePreset(0.15f, 0.2f, 10, 90f);
    [SerializeField] private ShakePreset mediumShake = new ShakePreset(0.25f, 0.4f, 15, 90f);
    [SerializeField] private ShakePreset bigShake = new ShakePreset(0.4f, 0.6f, 20, 90f);
    [SerializeField] private ShakePreset hugeShake = new ShakePreset(0.5f, 0.8f, 25, 90f);

    private Camera mainCamera;
    private CameraFollowPlayer cameraFollow;
    private Tween currentShakeTween;
    /// <summary>
    /// Local position restored after a shake; recorded in Awake and again at the start of any shake
    /// that begins while none is running.
    /// </summary>
    private Vector3 originalLocalPosition;
    private bool isShaking = false;

    protected override void Awake()
    {
        base.Awake();

        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogError("CameraShakeManager: 未找到主摄像机！");
            return;
        }

        // Used only when a shake completes, to decide whether the old local position is written
        // back.
        cameraFollow = mainCamera.GetComponent<CameraFollowPlayer>();
        if (cameraFollow == null)
        {
            Debug.LogWarning("CameraShakeManager: 摄像机上没有CameraFollowPlayer组件，震屏效果可能不正常。");
        }

        originalLocalPosition = mainCamera.transform.localPosition;
    }

    public void Shake(ShakeIntensity intensity)
    {
        // None is filtered here because GetPresetByIntensity would otherwise map it to the small
        // preset.
        if (intensity == ShakeIntensity.None) return;

        ShakePreset preset = GetPresetByIntensity(intensity);
        Shake(preset.duration, preset.strength, preset.vibrato, preset.randomness);
    }

    public void TinyShake()
    {
        Shake(ShakeIntensity.Tiny);
    }

    public void SmallShake()
    {
        Shake(ShakeIntensity.Small);
    }

    public void MediumShake()
    {
        Shake(ShakeIntensity.Medium);
    }

    public void BigShake()
    {
        Shake(ShakeIntensity.Big);
    }

    public void HugeShake()
    {
        Shake(ShakeIntensity.Huge);
    }

    /// <summary>
    /// A negative argument means "use the default", so the -1 defaults let callers override only
    /// some parameters.
    /// </summary>
    public void Shake(float duration = -1, float strength = -1, int vibrato = -1, float randomness = -1)
    {
        if (mainCamera == null) return;

        // When a save system exists and the player turned shake off, nothing happens; with no save
        // system, shakes play at unscaled strength.
        if (Singleton<SaveSystem>.Instance != null && !Singleton<SaveSystem>.Instance.playerSettings.showCameraShake)
        {
            return;
        }

        // Mid-shake the camera is displaced, so capturing then would make that displacement the
        // restore point.
        if (!isShaking)
        {
            originalLocalPosition = mainCamera.transform.localPosition;
        }

        duration = duration < 0 ? defaultShakeDuration : duration;
        strength = strength < 0 ? defaultShakeStrength : strength;
        vibrato = vibrato < 0 ? defaultVibrato : vibrato;
        randomness = randomness < 0 ? defaultRandomness : randomness;

        if (Singleton<SaveSystem>.Instance != null)
        {
            float userIntensity = Singleton<SaveSystem>.Instance.playerSettings.cameraShakeIntensity;
            // Example: a default strength of 0.3 at user intensity 0.5 becomes 0.15.
            strength *= userIntensity;
        }

        strength = Mathf.Min(strength, maxShakeStrength);

        // Strengths under 0.01, including any scaled to zero by the user setting, return before
        // StopShake, so a shake already running keeps going.
        if (strength < 0.01f) return;

        // Stopping first snaps the camera back to the captured position, so the new tween shakes
        // around that point rather than a displaced one.
        StopShake();

        isShaking = true;
        currentShakeTween = mainCamera.transform.DOShakePosition(duration, strength, vibrato, randomness)
            .SetEase(Ease.OutQuad)
            .OnComplete(() =>
            {
                // When a follow component has a target, the camera is left where the tween ends
                // instead of being reset.
                if (cameraFollow == null || cameraFollow.target == null)
                {
                    mainCamera.transform.localPosition = originalLocalPosition;
                }
                isShaking = false;
                currentShakeTween = null;
            });
    }

    private ShakePreset GetPresetByIntensity(ShakeIntensity intensity)
    {
        switch (intensity)
        {
            case ShakeIntensity.Tiny: return tinyShake;
            case ShakeIntensity.Small: return smallShake;
            case ShakeIntensity.Medium: return mediumShake;
            case ShakeIntensity.Big: return bigShake;
            case ShakeIntensity.Huge: return hugeShake;
            // None and any other unlisted value fall back to the small preset, so
            // SetPresetParameters with None edits smallShake.
            default: return smallShake;
        }
    }

    public void StopShake()
    {
        // IsActive is false once a tween has completed or been killed, so only a live tween is
        // killed here.
        if (currentShakeTween != null && currentShakeTween.IsActive())
        {
            currentShakeTween.Kill();
            currentShakeTween = null;
        }

        if (mainCamera != null)
        {
            // Runs even with no active tween, so calling StopShake while idle still snaps the
            // camera to the last captured position.
            mainCamera.transform.localPosition = originalLocalPosition;
        }

        isShaking = false;
    }

    public bool IsShaking()
    {
        return isShaking;
    }

    public void SetDefaultShakeParameters(float duration, float strength, int vibrato, float randomness)
    {
        defaultShakeDuration = duration;
        defaultShakeStrength = strength;
        defaultVibrato = vibrato;
        // Only randomness is clamped to 0–90; duration, strength and vibrato are stored as given.
        defaultRandomness = Mathf.Clamp(randomness, 0f, 90f);
    }

    public void SetPresetParameters(ShakeIntensity intensity, float duration, float strength, int vibrato, float randomness)
    {
        ShakePreset preset = GetPresetByIntensity(intensity);
        preset.duration = duration;
        preset.strength = strength;
        preset.vibrato = vibrato;
        preset.randomness = Mathf.Clamp(randomness, 0f, 90f);
    }

    public void SetMaxShakeStrength(float maxStrength)
    {
        // Negative limits become 0, which pushes every later strength under the 0.01 threshold and
        // skips all shakes.
        maxShakeStrength = Mathf.Max(0f, maxStrength);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Restores the camera position if the manager is destroyed mid-shake.
        StopShake();
    }
}
