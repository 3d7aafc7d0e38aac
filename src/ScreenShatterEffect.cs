/*
 * Captures the camera's view into a texture, shows it as a freeze-frame sprite parented to the
 * camera with crack sprites layered over it, then swaps both for thin 3D slabs textured with that
 * capture which fly outward. Three public triggers start coroutines that differ only in crack
 * timing and in whether the capture comes before or after the cracks. Every sequence shares the
 * same fields: crackContainer, freezeFrameObject, fragmentContainer, screenTexture,
 * createdMaterials and fragmentPhysics. Cleanup or the end of a sequence tears them down.
 * Fragments come from a grid: with a crack mask, each cell containing crack pixels is cut by one
 * line into two extruded polygons, otherwise each cell is a box. Their motion is a hand-written
 * step in Update driven by unscaled time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Unity adds a CrackTextureGenerator when this component is attached; Awake still adds one itself
/// if GetComponent finds none and procedural cracks are on.
/// </summary>
[RequireComponent(typeof(CrackTextureGenerator))]
public class ScreenShatterEffect : Singleton<ScreenShatterEffect>
{
    private const string TIME_MODIFIER_ID = "ScreenShatterEffect";
    [Header("裂纹设置")]
    [SerializeField] private float crackInterval = 0.2f;
    [SerializeField] private bool useProceduralCracks = true;

    [Header("状态控制")]
    [SerializeField] private bool isShattering = false;

    [Header("碎片设置 (近似动态切割)")]
    [SerializeField] private int fragmentRows = 10;
    [SerializeField] private int fragmentCols = 16;
    /// <summary>
    /// Base outward speed in world units per second; each fragment multiplies it by 1 + 0.1 times
    /// its distance from the screen centre.
    /// </summary>
    [SerializeField] private float explosionForce = 3f;
    [SerializeField] private float rotationSpeed = 300f;
    /// <summary>
    /// Used three ways: each fragment's physics lifetime, the delay before fragmentContainer is
    /// destroyed, and how long a sequence waits before destroying its materials.
    /// </summary>
    [SerializeField] private float fragmentLifetime = 4f;
    /// <summary>
    /// Half of it is added to the fragment depth in both builders, so a slab's near face lands on
    /// the offset-free depth from GetFragmentDepth.
    /// </summary>
    [SerializeField] private float fragmentThickness = 0.02f; // 世界坐标厚度

    [Header("自定义物理设置")]
    [SerializeField] private Vector3 gravity = new Vector3(0f, -9.8f, 0f);
    /// <summary>
    /// Per-second damping: velocity is scaled by 1 - drag·dt each frame, e.g. 0.5 at 60 fps keeps
    /// about 99.2% of it per frame.
    /// </summary>
    [SerializeField] private float drag = 0.5f;
    [SerializeField] private float angularDrag = 0.5f;

    [Header("引用")]
    [SerializeField] private Camera mainCamera;
    [SerializeField] private Material fragmentTemplateMaterial;
    [SerializeField] private Material insideMaterial;
    /// <summary>
    /// The freeze frame sprite uses this order and crack sprites use it plus one, so cracks draw
    /// over the captured frame inside the ScreenEffect sorting layer.
    /// </summary>
    [SerializeField] private int freezeFrameSortingOrder = 9999;

    [Header("冻结帧设置")]
    [SerializeField] private Material freezeFrameMaterial;

    [Header("层级设置")]
    [SerializeField] private int sortingOrder = 1000;

    [Header("音效设置")]
    [SerializeField] private AudioClip crackDeepenSound;
    [SerializeField] private AudioClip finalShatterSound;

    [Header("特殊阶段设置")]
    [SerializeField] private float extendedCrackInterval = 0.5f;
    [SerializeField] private float extendedFreezeTime = 1.5f;
    [SerializeField] private float directShatterCrackDuration = 0.8f;

    /// <summary>
    /// Filled by GenerateCrackSpritesAndTexture with up to three sprites; a sprite's index also
    /// sets its alpha when shown, 0.5 + 0.2 per index in most paths.
    /// </summary>
    private List<Sprite> crackSprites = new List<Sprite>();
    private GameObject crackContainer;      // 存放所有简单裂纹的容器
    private GameObject fragmentContainer;   // 存放所有碎片的容器
    private GameObject freezeFrameObject;   // 冻结帧物体
    /// <summary>
    /// Latest capture from CaptureScreen, sampled by the freeze frame and by fragment front faces.
    /// It is replaced on the next capture and destroyed only there or in Cleanup, not at the end of
    /// a sequence.
    /// </summary>
    private Texture2D screenTexture;
    /// <summary>
    /// Every material made with new Material during a run; destroyed by Cleanup or by a sequence
    /// after it waits fragmentLifetime.
    /// </summary>
    private List<Material> createdMaterials = new List<Material>();
    /// <summary>
    /// One entry per flying fragment, stepped in Update; entries drop when their lifetime runs out
    /// or their transform is destroyed.
    /// </summary>
    private List<FragmentPhysics> fragmentPhysics = new List<FragmentPhysics>();

    // 程序化裂纹生成器组件
    private CrackTextureGenerator crackGenerator;

    // 用于动态切割的裂缝掩码贴图（只使用 Alpha 通道）
    private Texture2D crackTextureForCut;
    private Texture2D fragmentSourceTexture;

    // 碎片物理数据类
    private class FragmentPhysics
    {
        /// <summary>
        /// State advanced by explicit Euler steps: velocity in world units per second,
        /// angularVelocity in degrees per second around world axes.
        /// </summary>
        public Transform transform;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float lifetime;
        public float mass = 0.1f;
    }

    /// <summary>
    /// Resolves references before any trigger runs: camera falls back to Camera.main, inside
    /// material to a gray Standard material, freeze material to Sprites/Default, then cracks are
    /// pre-generated so the first trigger already has sprites.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }

        crackGenerator = GetComponent<CrackTextureGenerator>();
        if (crackGenerator == null && useProceduralCracks)
        {
            crackGenerator = gameObject.AddComponent<CrackTextureGenerator>();
        }

        if (insideMaterial == null)
        {
            // Shader.Find only finds shaders included in the build; this material colours the slab
            // sides through submesh 1.
            insideMaterial = new Material(Shader.Find("Standard"));
            insideMaterial.color = Color.gray;
            SetupMaterialForRendering(insideMaterial);
        }

        if (freezeFrameMaterial == null)
        {
            freezeFrameMaterial = new Material(Shader.Find("Sprites/Default"));
        }

        if (useProceduralCracks && crackGenerator != null)
        {
            GenerateCrackSpritesAndTexture();
        }
    }

    private void Update()
    {
        // Runs every frame even when idle; with an empty list the loop does nothing.
        UpdateFragmentPhysics();
    }

    private void UpdateFragmentPhysics()
    {
        // Unscaled time keeps fragments moving while Time.timeScale is reduced or zero, matching
        // the realtime waits in the sequences.
        float dt = Time.unscaledDeltaTime;
        // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
        for (int i = fragmentPhysics.Count - 1; i >= 0; i--)
        {
            FragmentPhysics fp = fragmentPhysics[i];
            fp.lifetime -= dt;
            // A destroyed transform compares equal to null in Unity, so fragments removed with
            // fragmentContainer or by Cleanup are dropped here.
            if (fp.lifetime <= 0 || fp.transform == null)
            {
                fragmentPhysics.RemoveAt(i);
                continue;
            }

            // 应用重力
            fp.velocity += gravity * dt;
            // 应用阻力
            fp.velocity *= (1f - drag * dt);
            fp.angularVelocity *= (1f - angularDrag * dt);

            // 更新位置和旋转
            fp.transform.position += fp.velocity * dt;
            // Space.World makes the Euler angles angularVelocity·dt rotate around world axes
            // rather than the fragment's own.
            fp.transform.Rotate(fp.angularVelocity * dt, Space.World);

            // 淡出效果
            if (fp.lifetime < 1f)
            {
                MeshRenderer renderer = fp.transform.GetComponent<MeshRenderer>();
                if (renderer != null)
                {
                    float alpha = fp.lifetime;
                    foreach (var mat in renderer.materials)
                    {
                        if (mat.HasProperty("_Color"))
                        {
                            Color c = mat.color;
                            c.a = alpha;
                            mat.color = c;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 生成 3 个裂纹 Sprite 并生成裂缝掩码贴图（alpha 通道）
    /// </summary>
    private void GenerateCrackSpritesAndTexture()
    {
        // Clearing first means a missing generator leaves the list empty, so every crack loop
        // shows nothing and GetCrackAnimationDuration returns 0.
        crackSprites.Clear();

        if (crackGenerator == null)
        {
            return;
        }

        // Asks for levels 1, 2 and 3; null results are skipped, so the list can hold fewer than
        // three and later sprites shift down in index.
        for (int i = 0; i < 3; i++)
        {
            Sprite crackSprite = crackGenerator.GenerateCrackSprite(i + 1);
            if (crackSprite != null)
            {
                crackSprites.Add(crackSprite);
            }
        }

        // 裂缝掩码：只用 alpha 通道
        crackTextureForCut = crackGenerator.GenerateCrackTexturePublic(8, 2f, 4, 2);
    }

    /// <summary>
    /// 获取裂纹动画的总时长
    /// </summary>
    public float GetCrackAnimationDuration()
    {
        // E.g. 3 sprites × 0.2 = 0.6 s, which matches the crack phase of ShatterSequence apart
        // from its one-frame wait; the extended and direct sequences use other timings.
        return crackSprites.Count * crackInterval;
    }

    /// <summary>
    /// 清除所有裂纹和碎片效果
    /// </summary>
    public void ClearCracks()
    {
        // Stopping coroutines first keeps a running sequence from resuming and building objects
        // after Cleanup has destroyed the current ones.
        StopAllCoroutines();
        Cleanup();
    }

    public void TriggerShatter()
    {
        // Rebuilds sprites and mask on every call, while the other triggers generate only when the
        // sprite list is empty.
        if (useProceduralCracks && crackGenerator != null)
        {
            GenerateCrackSpritesAndTexture();
        }

        StopAllCoroutines();
        Cleanup();
        // Cleanup runs first because ShatterSequence creates crackContainer without checking for
        // an existing one.
        StartCoroutine(ShatterSequence());
    }

    /// <summary>
    /// 手动触发裂纹显示 - 用于编辑器时间轴
    /// </summary>
    /// <param name="crackIndex">要显示的裂纹索引</param>
    public void TriggerCrackOnly(int crackIndex)
    {
        // Generates only when nothing exists yet, so repeated calls reuse the same sprites.
        if (useProceduralCracks && crackGenerator != null && crackSprites.Count == 0)
        {
            GenerateCrackSpritesAndTexture();
        }

        if (mainCamera == null)
        {
            return;
        }

        // 创建裂纹容器
        if (crackContainer == null)
        {
            // The container is a camera child just in front of the fragment depth; it is created
            // even with no sprites, and its existence later makes the extended and direct
            // sequences skip their own crack waves.
            crackContainer = new GameObject("CrackContainer");
            crackContainer.transform.SetParent(mainCamera.transform);
            crackContainer.transform.localPosition = new Vector3(0, 0, GetFragmentDepth(mainCamera, 0f) - 0.01f);
        }

        if (crackSprites.Count == 0)
        {
            return;
        }

        // 创建指定的裂纹
        int idx = Mathf.Clamp(crackIndex, 0, crackSprites.Count - 1);
        // Out-of-range indexes clamp: with 3 sprites, -1 shows sprite 0 at alpha 0.5 and 7 shows
        // sprite 2 at alpha 0.9. Each call adds another sprite; earlier ones stay until the
        // container is destroyed.
        CreateCrackPersistent(crackSprites[idx], 0.5f + idx * 0.2f);
    }

    /// <summary>
    /// 触发第二波和第三波裂纹的延长时机效果
    /// </summary>
    public void TriggerFullShatterWithExtendedTiming()
    {
        // No Cleanup here, so cracks placed earlier by TriggerCrackOnly survive and the sequence
        // goes straight to the capture.
        if (useProceduralCracks && crackGenerator != null && crackSprites.Count == 0)
        {
            GenerateCrackSpritesAndTexture();
        }

        // Stops an earlier sequence mid-way; whatever it created stays in the shared fields for
        // this sequence to reuse or destroy.
        StopAllCoroutines();
        StartCoroutine(FullShatterExtendedSequence());
    }

    /// <summary>
    /// 第四波：短暂展示裂纹后直接震碎屏幕
    /// </summary>
    public void TriggerDirectShatter()
    {
        if (useProceduralCracks && crackGenerator != null && crackSprites.Count == 0)
        {
            GenerateCrackSpritesAndTexture();
        }

        // Same rules as the extended trigger: no Cleanup, and existing cracks are kept and
        // captured.
        StopAllCoroutines();
        StartCoroutine(DirectShatterSequence());
    }

    /// <summary>
    /// 创建一个持久的裂纹图片（不会删除）
    /// </summary>
    private void CreateCrackPersistent(Sprite crackSprite, float alpha)
    {
        // Quietly does nothing without a container, sprite or camera; every caller creates the
        // container first.
        if (crackContainer == null || crackSprite == null || mainCamera == null)
        {
            return;
        }

        GameObject go = new GameObject("Crack");
        go.transform.SetParent(crackContainer.transform);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;

        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = crackSprite;
        // Sorting one above the freeze frame in the ScreenEffect layer draws cracks over the
        // captured image even though the freeze frame sits 0.01 closer to the camera.
        sr.sortingOrder = freezeFrameSortingOrder + 1;
        sr.sortingLayerName = "ScreenEffect";

        Color spriteColor = sr.color;
        spriteColor.a = alpha;
        sr.color = spriteColor;

        // The distance is the container's local z, so the fit is computed for the plane the crack
        // sprites actually lie on.
        float cameraDistance = Mathf.Abs(crackContainer.transform.localPosition.z);
        float height;
        if (mainCamera.orthographic)
        {
            height = mainCamera.orthographicSize * 2f;
        }
        else
        {
            // Frustum height at distance d is 2·tan(fov/2)·d; e.g. fov 60 and d 10.39 gives about
            // 12.0 world units.
            height = 2f * Mathf.Tan(0.5f * mainCamera.fieldOfView * Mathf.Deg2Rad) * cameraDistance;
        }
        float width = height * mainCamera.aspect;
        float scaleX = width / crackSprite.bounds.size.x;
        float scaleY = height / crackSprite.bounds.size.y;
        // Taking the larger ratio scales uniformly to cover the whole view, cropping the sprite on
        // the axis whose aspect differs.
        go.transform.localScale = Vector3.one * Mathf.Max(scaleX, scaleY);
    }

    /// <summary>
    /// 第二波和第三波的特殊延长序列
    /// </summary>
    private IEnumerator FullShatterExtendedSequence()
    {
        // The flag stays true through cracks and freeze and is cleared once fragments exist.
        isShattering = true;

        if (mainCamera == null) yield break;

        // 检查是否已经有裂纹（第一波已显示）
        if (crackContainer == null)
        {
            // 裂纹未出现，进行完整展示
            crackContainer = new GameObject("CrackContainer");
            crackContainer.transform.SetParent(mainCamera.transform);
            crackContainer.transform.localPosition = new Vector3(0, 0, GetFragmentDepth(mainCamera, 0f) - 0.01f);

            // Only reached when no cracks are shown yet; each wave waits extendedCrackInterval of
            // real time, so 3 sprites at 0.5 take 1.5 s before the capture.
            for (int i = 0; i < crackSprites.Count; i++)
            {
                CreateCrackPersistent(crackSprites[i], 0.5f + i * 0.2f);

                if (crackDeepenSound != null)
                {
                    AudioManager.Instance.PlaySoundByClip(crackDeepenSound);
                }

                yield return new WaitForSecondsRealtime(extendedCrackInterval);
            }
        }
        else
        {
            // 裂纹已存在（第一波拖动导致），直接完成继续展示
            yield return null; // 一帧以避免冲突
        }

        // 截屏并冻结画面
        CaptureScreen();
        // The capture is taken after the crack sprites exist, so the frozen image includes them
        // when the camera renders that layer; the freeze frame then holds it for
        // extendedFreezeTime.
        CreateFreezeFrame();

        yield return new WaitForSecondsRealtime(extendedFreezeTime);

        // 删除冻结帧和裂纹
        if (freezeFrameObject != null)
        {
            // Freeze frame and cracks go first so the textured slabs take over the same screen
            // area in the same frame.
            Destroy(freezeFrameObject);
            freezeFrameObject = null;
        }

        if (crackContainer != null)
        {
            Destroy(crackContainer);
            crackContainer = null;
        }

        // 创建碎片
        if (crackTextureForCut == null && crackGenerator != null)
        {
            // The mask may be null if an earlier generation failed; one retry here, then the plain
            // grid.
            crackTextureForCut = crackGenerator.GenerateCrackTexturePublic(8, 2f, 4, 2);
        }

        if (crackTextureForCut == null)
        {
            CreateStaticFragments();
        }
        else
        {
            CreateFragmentsFromCrack(crackTextureForCut);
        }

        if (fragmentContainer != null)
        {
            // Delayed by fragmentLifetime, the same span as each fragment's physics lifetime, so
            // both end together.
            Destroy(fragmentContainer, fragmentLifetime);
        }

        isShattering = false;

        yield return new WaitForSecondsRealtime(fragmentLifetime);

        // After the same wait, the freeze and front materials are destroyed and remaining physics
        // entries are dropped at once.
        foreach (var mat in createdMaterials)
        {
            if (mat != null) Destroy(mat);
        }
        createdMaterials.Clear();
        fragmentPhysics.Clear();
    }

    /// <summary>
    /// 第四波：极短时间展示后直接震碎
    /// </summary>
    private IEnumerator DirectShatterSequence()
    {
        // Same flag handling as the extended sequence; only the crack timing differs.
        isShattering = true;

        if (mainCamera == null) yield break;

        // 检查是否已经有裂纹（第一波已显示）
        if (crackContainer == null)
        {
            // 裂纹未出现，快速展示
            crackContainer = new GameObject("CrackContainer");
            crackContainer.transform.SetParent(mainCamera.transform);
            crackContainer.transform.localPosition = new Vector3(0, 0, GetFragmentDepth(mainCamera, 0f) - 0.01f);

            // 快速展示裂纹
            for (int i = 0; i < crackSprites.Count; i++)
            {
                // Alphas 0.7, 0.8 and 0.9 for three sprites, all added in one frame with a sound
                // per wave.
                CreateCrackPersistent(crackSprites[i], 0.7f + i * 0.1f);

                if (crackDeepenSound != null)
                {
                    AudioManager.Instance.PlaySoundByClip(crackDeepenSound);
                }

                // 不等待，快速刷新展示
            }

            // 等待一帧确保图片渲染
            yield return null;
        }
        else
        {
            // 裂纹已存在（第一波拖动导致），直接完成继续展示
            yield return null; // 一帧以避免冲突
        }

        // 截屏并冻结画面
        CaptureScreen();
        CreateFreezeFrame();

        // The freeze frame holds for directShatterCrackDuration, 0.8 s by default, before
        // fragments replace it.
        yield return new WaitForSecondsRealtime(directShatterCrackDuration);

        // 删除冻结帧和裂纹
        if (freezeFrameObject != null)
        {
            Destroy(freezeFrameObject);
            freezeFrameObject = null;
        }

        if (crackContainer != null)
        {
            Destroy(crackContainer);
            crackContainer = null;
        }

        // 创建碎片
        if (crackTextureForCut == null && crackGenerator != null)
        {
            crackTextureForCut = crackGenerator.GenerateCrackTexturePublic(8, 2f, 4, 2);
        }

        if (crackTextureForCut == null)
        {
            CreateStaticFragments();
        }
        else
        {
            CreateFragmentsFromCrack(crackTextureForCut);
        }

        if (fragmentContainer != null)
        {
            Destroy(fragmentContainer, fragmentLifetime);
        }

        isShattering = false;

        yield return new WaitForSecondsRealtime(fragmentLifetime);

        foreach (var mat in createdMaterials)
        {
            if (mat != null) Destroy(mat);
        }
        createdMaterials.Clear();
        fragmentPhysics.Clear();
    }

    private void Cleanup()
    {
        // Returns to idle: destroys every object and texture a sequence makes, destroys created
        // materials and drops physics entries, while crack sprites and the mask stay for reuse.
        isShattering = false;

        if (crackContainer != null)
        {
            Destroy(crackContainer);
        }
        // Assigning null outside the check also clears references Unity already reports as
        // destroyed.
        crackContainer = null;

        if (fragmentContainer != null)
        {
            Destroy(fragmentContainer);
        }
        fragmentContainer = null;

        if (freezeFrameObject != null)
        {
            Destroy(freezeFrameObject);
        }
        freezeFrameObject = null;

        if (screenTexture != null)
        {
            Destroy(screenTexture);
            screenTexture = null;
        }

        foreach (var mat in createdMaterials)
        {
            if (mat != null) Destroy(mat);
        }
        createdMaterials.Clear();
        fragmentPhysics.Clear();
    }

    private IEnumerator ShatterSequence()
    {
        // Unlike the other two sequences, this one assumes Cleanup has just run.
        isShattering = true;

        if (mainCamera == null) yield break;

        // 截图并冻结画面
        CaptureScreen();
        // Here the capture comes before any crack sprite exists, so the frozen image is the plain
        // scene and cracks are layered on top afterwards.
        CreateFreezeFrame();

        // 再等一帧让冻结帧稳定
        yield return null;

        // 现在才创建裂纹容器（在冻结帧之后创建，这样它们会显示在冻结帧之上）
        crackContainer = new GameObject("CrackContainer");
        crackContainer.transform.SetParent(mainCamera.transform);
        // z is the fragment depth minus 0.01, e.g. 10.39 for a perspective camera with near clip
        // 0.3.
        crackContainer.transform.localPosition = new Vector3(0, 0, GetFragmentDepth(mainCamera, 0f) - 0.01f);

        // 在冻结帧之上展示裂纹波次动画（玩家会看到裂纹如何出现）
        for (int i = 0; i < crackSprites.Count; i++)
        {
            // Alphas 0.5, 0.7 and 0.9 for three sprites, each followed by crackInterval of real
            // time.
            CreateCrackPersistent(crackSprites[i], 0.5f + i * 0.2f);

            if (crackDeepenSound != null)
            {
                AudioManager.Instance.PlaySoundByClip(crackDeepenSound);
            }

            yield return new WaitForSecondsRealtime(crackInterval);
        }

        // 删除冻结帧和裂纹
        if (freezeFrameObject != null)
        {
            // Freeze frame and cracks are removed in the same frame the fragments appear, as in
            // the other sequences.
            Destroy(freezeFrameObject);
            freezeFrameObject = null;
        }

        if (crackContainer != null)
        {
            Destroy(crackContainer);
            crackContainer = null;
        }

        // 创建碎片
        if (crackTextureForCut == null && crackGenerator != null)
        {
            crackTextureForCut = crackGenerator.GenerateCrackTexturePublic(8, 2f, 4, 2);
        }

        if (crackTextureForCut == null)
        {
            CreateStaticFragments();
        }
        else
        {
            CreateFragmentsFromCrack(crackTextureForCut);
        }

        if (fragmentContainer != null)
        {
            Destroy(fragmentContainer, fragmentLifetime);
        }

        isShattering = false;

        yield return new WaitForSecondsRealtime(fragmentLifetime);

        foreach (var mat in createdMaterials)
        {
            if (mat != null) Destroy(mat);
        }
        createdMaterials.Clear();
        fragmentPhysics.Clear();
    }

    /// <summary>
    /// 创建冻结帧 - 确保裂纹在整个冻结期间可见
    /// </summary>
    private void CreateFreezeFrame()
    {
        // Needs CaptureScreen to have produced a texture first; without one nothing is shown.
        if (mainCamera == null || screenTexture == null) return;

        if (freezeFrameObject != null)
        {
            // Replacing rather than adding keeps at most one freeze frame referenced.
            Destroy(freezeFrameObject);
        }
        freezeFrameObject = new GameObject("FreezeFrame");
        freezeFrameObject.transform.SetParent(mainCamera.transform);

        // 将冻结背景放在裂纹层（crackContainer）的前面
        // 裂纹层的 Z 深度是 GetFragmentDepth(mainCamera, 0f) - 0.01f
        // 冻结背景比裂纹层再近 0.01f（更接近摄像机）
        float freezeFrameDepth = GetFragmentDepth(mainCamera, 0f) - 0.02f;
        // At 0.02 in front of the fragment depth it sits 0.01 closer than the crack layer; sorting
        // order, not depth, keeps the cracks on top.
        freezeFrameObject.transform.localPosition = new Vector3(0, 0, freezeFrameDepth);
        freezeFrameObject.transform.localRotation = Quaternion.identity;

        SpriteRenderer sr = freezeFrameObject.AddComponent<SpriteRenderer>();
        // 100 pixels per unit makes the sprite width/100 by height/100 world units, e.g. 19.2 ×
        // 10.8 for 1920 × 1080; the scale below adjusts it to the view.
        Sprite sprite = Sprite.Create(
            screenTexture,
            new Rect(0, 0, screenTexture.width, screenTexture.height),
            new Vector2(0.5f, 0.5f),
            100f
        );
        sr.sprite = sprite;
        sr.sortingOrder = freezeFrameSortingOrder;
        sr.sortingLayerName = "ScreenEffect";

        // A copy of the template, so the shared asset is left unchanged; it is tracked for
        // destruction.
        Material freezeMaterial = new Material(freezeFrameMaterial);
        freezeMaterial.mainTexture = screenTexture;
        sr.material = freezeMaterial;
        createdMaterials.Add(freezeMaterial);

        float height;
        if (mainCamera.orthographic)
        {
            height = mainCamera.orthographicSize * 2f;
        }
        else
        {
            height = 2f * Mathf.Tan(0.5f * mainCamera.fieldOfView * Mathf.Deg2Rad) * Mathf.Abs(freezeFrameDepth);
        }
        float width = height * mainCamera.aspect;
        float scaleX = width / sprite.bounds.size.x;
        float scaleY = height / sprite.bounds.size.y;
        // Example: 1920 × 1080, fov 60, depth 10.38 gives height 11.99 and width 21.31, so scaleX
        // and scaleY are both about 1.11 and the frame fills the view; with another aspect the
        // larger ratio crops one axis.
        freezeFrameObject.transform.localScale = Vector3.one * Mathf.Max(scaleX, scaleY);
    }

    /// <summary>
    /// 截取画面，保存为 screenTexture
    /// </summary>
    private void CaptureScreen()
    {
        if (mainCamera == null) return;

        // The old capture is destroyed before a new one is made, so only one screen texture is
        // alive at a time.
        if (screenTexture != null)
        {
            Destroy(screenTexture);
            screenTexture = null;
        }

        float originalZ = mainCamera.transform.position.z;
        // The render is taken with the camera moved 0.01 world units along -Z; only z is restored
        // afterwards, which is enough since only z changed.
        mainCamera.transform.position += Vector3.back * 0.01f;

        // Screen-sized target with a 24-bit depth buffer; the camera renders into it once, and
        // ReadPixels then copies from the active render texture.
        RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);
        mainCamera.targetTexture = rt;
        mainCamera.Render();
        RenderTexture.active = rt;

        // RGB24 has no alpha channel, so the captured frame is fully opaque.
        screenTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        screenTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenTexture.Apply();

        // Camera target and active render texture are both reset before rt is destroyed, so
        // nothing keeps pointing at it.
        mainCamera.targetTexture = null;
        RenderTexture.active = null;
        Destroy(rt);

        mainCamera.transform.position = new Vector3(
            mainCamera.transform.position.x,
            mainCamera.transform.position.y,
            originalZ
        );
    }

    /// <summary>
    /// 回退方式：使用矩形网格碎片（当无法获取裂缝纹理时）
    /// </summary>
    private void CreateStaticFragments()
    {
        // Plain grid fallback: every cell becomes a box fragment textured with its slice of
        // screenTexture.
        fragmentContainer = new GameObject("FragmentContainer");
        // The half-thickness offset puts slab centres behind the crack and freeze planes.
        float fragzDepth = GetFragmentDepth(mainCamera, fragmentThickness / 2f);

        // Viewport corners at that depth bound the grid in world space.
        Vector3 screenBL = mainCamera.ViewportToWorldPoint(new Vector3(0, 0, fragzDepth));
        Vector3 screenTR = mainCamera.ViewportToWorldPoint(new Vector3(1, 1, fragzDepth));
        Vector3 center = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, fragzDepth));

        float worldWidth = screenTR.x - screenBL.x;
        float worldHeight = screenTR.y - screenBL.y;
        float cellWidth = worldWidth / fragmentCols;
        float cellHeight = worldHeight / fragmentRows;

        // Without a template material no fragments are made and no sound plays.
        if (fragmentTemplateMaterial == null) return;

        Material frontMat = new Material(fragmentTemplateMaterial);
        frontMat.mainTexture = screenTexture;
        SetupMaterialForRendering(frontMat);
        createdMaterials.Add(frontMat);

        // 播放碎裂音效
        if (finalShatterSound != null)
        {
            AudioManager.Instance.PlaySoundByClip(finalShatterSound);
        }

        for (int row = 0; row < fragmentRows; row++)
        {
            for (int col = 0; col < fragmentCols; col++)
            {
                // Cell centre; e.g. col 3, row 2 in a 16 × 10 grid over a 21.3 × 12 view is
                // screenBL + (4.66, 3.0).
                Vector3 pos = screenBL + new Vector3(
                    col * cellWidth + cellWidth / 2,
                    row * cellHeight + cellHeight / 2,
                    0
                );
                // The matching UV rect for that cell is (0.1875, 0.2, 0.0625, 0.1), so each face
                // shows the part of the capture it covers.
                Rect uvRect = new Rect(
                    (float)col / fragmentCols,
                    (float)row / fragmentRows,
                    1f / fragmentCols,
                    1f / fragmentRows
                );
                CreateSingle3DFragment(pos, cellWidth, cellHeight, uvRect, center, frontMat);
            }
        }
    }

    /// <summary>
    /// 使用裂缝贴图（alpha）进行切割：在每个单元格内近似获取裂纹方向，
    /// 沿经过裂缝像素中心的直线把单元格切成两块，背景使用屏幕截图。
    /// </summary>
    private void CreateFragmentsFromCrack(Texture2D crackTex)
    {
        // Like the grid fallback, but each cell is either kept whole or cut in two along a
        // straight line fitted to the mask pixels inside it.
        if (mainCamera == null) return;

        fragmentContainer = new GameObject("FragmentContainer");
        float fragzDepth = GetFragmentDepth(mainCamera, fragmentThickness / 2f);

        Vector3 screenBL = mainCamera.ViewportToWorldPoint(new Vector3(0, 0, fragzDepth));
        Vector3 screenTR = mainCamera.ViewportToWorldPoint(new Vector3(1, 1, fragzDepth));
        Vector3 center = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, fragzDepth));

        float worldWidth = screenTR.x - screenBL.x;
        float worldHeight = screenTR.y - screenBL.y;
        float cellWidth = worldWidth / fragmentCols;
        float cellHeight = worldHeight / fragmentRows;

        if (fragmentTemplateMaterial == null) return;

        Material frontMat = new Material(fragmentTemplateMaterial);
        frontMat.mainTexture = screenTexture;
        SetupMaterialForRendering(frontMat, overlay: true);
        createdMaterials.Add(frontMat);

        // Pixels are read once; index is y·width + x with rows from the bottom, the order
        // GetPixels32 returns.
        int texW = crackTex.width;
        int texH = crackTex.height;
        Color32[] crackPixels = crackTex.GetPixels32();

        // 播放碎裂音效
        if (finalShatterSound != null)
        {
            AudioManager.Instance.PlaySoundByClip(finalShatterSound);
        }

        for (int row = 0; row < fragmentRows; row++)
        {
            for (int col = 0; col < fragmentCols; col++)
            {
                // 单元格的 UV 范围
                Rect cellUvRect = new Rect(
                    (float)col / fragmentCols,
                    (float)row / fragmentRows,
                    1f / fragmentCols,
                    1f / fragmentRows
                );

                // 转换为纹理像素坐标范围
                int px0 = Mathf.FloorToInt(cellUvRect.xMin * texW);
                int py0 = Mathf.FloorToInt(cellUvRect.yMin * texH);
                // Cell pixel span, at least 1; e.g. a 512 × 512 mask with 16 columns and 10 rows
                // gives 32 × 51 pixels starting at col·32 and floor(row·51.2).
                int cellPixelWidth = Mathf.Max(1, Mathf.FloorToInt(cellUvRect.width * texW));
                int cellPixelHeight = Mathf.Max(1, Mathf.FloorToInt(cellUvRect.height * texH));

                // 收集单元格中裂缝掩码区域像素（alpha > 阈值）
                List<Vector2> crackPixelsUnit = new List<Vector2>();
                for (int py = 0; py < cellPixelHeight; py++)
                {
                    for (int px = 0; px < cellPixelWidth; px++)
                    {
                        // Clamping keeps rounding at the last row or column inside the texture.
                        int texX = Mathf.Clamp(px0 + px, 0, texW - 1);
                        int texY = Mathf.Clamp(py0 + py, 0, texH - 1);
                        Color32 c = crackPixels[texY * texW + texX];
                        // Alpha above 16 out of 255 counts as crack.
                        if (c.a > 16)
                        {
                            // 归一化到单元格局部坐标 (0~1)
                            float u = (px + 0.5f) / cellPixelWidth;
                            // Pixel centres normalised to the cell, so u and v stay strictly
                            // inside 0 to 1.
                            float v = (py + 0.5f) / cellPixelHeight;
                            crackPixelsUnit.Add(new Vector2(u, v));
                        }
                    }
                }

                // No crack pixels: the cell stays one rectangular box at its centre.
                if (crackPixelsUnit.Count == 0)
                {
                    // 单元格中没有裂缝像素，作为完整碎片保留
                    Vector3 unitPos = mainCamera.ViewportToWorldPoint(new Vector3(cellUvRect.xMin + cellUvRect.width / 2f, cellUvRect.yMin + cellUvRect.height / 2f, fragzDepth));
                    CreateSingle3DFragment(unitPos, cellWidth, cellHeight, cellUvRect, center, frontMat);
                    continue;
                }

                // 获取单元格内裂缝的最大方向线（近似获取完整裂纹）
                Vector2 pA = crackPixelsUnit[0];
                Vector2 pB = crackPixelsUnit[0];
                // pA and pB are the pixels with the smallest and largest u + v, the extremes along
                // the diagonal; e.g. (0.1, 0.2), (0.5, 0.5), (0.9, 0.8) give pA (0.1, 0.2) and pB
                // (0.9, 0.8), so dir becomes (0.8, 0.6).
                foreach (var pt in crackPixelsUnit)
                {
                    if (pt.x + pt.y < pA.x + pA.y) pA = pt;
                    if (pt.x + pt.y > pB.x + pB.y) pB = pt;
                }

                Vector2 dir = (pB - pA);
                // A single pixel or equal sums give a zero vector; a horizontal cut is used then.
                if (dir.sqrMagnitude < 1e-6f)
                {
                    dir = new Vector2(1f, 0f);
                }
                dir.Normalize();

                // 裂缝像素中心，与方向一起求出与单元格边界的交点
                Vector2 origin = Vector2.zero;
                // The line passes through the mean of the crack pixels, (0.5, 0.5) in the example
                // above.
                foreach (var pt in crackPixelsUnit) origin += pt;
                origin /= crackPixelsUnit.Count;

                GetLineRectIntersections(origin, dir, out Vector2 A, out Vector2 B);

                // 将单元格边界与这条直线切分为两个多边形（左侧 / 右侧）
                List<Vector2> cellPolygon = new List<Vector2>
                {
                    new Vector2(0f, 0f),
                    new Vector2(1f, 0f),
                    new Vector2(1f, 1f),
                    new Vector2(0f, 1f)
                };

                // The square is listed counterclockwise from (0,0); the split keeps that winding,
                // which Triangulate's convexity test needs.
                SplitPolygonByLine(cellPolygon, A, B, out List<Vector2> leftPoly, out List<Vector2> rightPoly);


                // 创建两个碎片（左、右）
                // local 坐标转世界坐标
                Vector3 cellBL = mainCamera.ViewportToWorldPoint(new Vector3(cellUvRect.xMin, cellUvRect.yMin, fragzDepth));
                Vector3 cellTR = mainCamera.ViewportToWorldPoint(new Vector3(cellUvRect.xMax, cellUvRect.yMax, fragzDepth));
                // World size of this cell at fragment depth, used to map the unit polygon onto the
                // screen region.
                float worldCellW = cellTR.x - cellBL.x;
                float worldCellH = cellTR.y - cellBL.y;

                // Pieces with fewer than three vertices have no area and are skipped.
                if (leftPoly.Count >= 3)
                {
                    CreateMeshFragmentFromPolygon(leftPoly, cellBL, worldCellW, worldCellH, cellUvRect, center, frontMat);
                }

                if (rightPoly.Count >= 3)
                {
                    CreateMeshFragmentFromPolygon(rightPoly, cellBL, worldCellW, worldCellH, cellUvRect, center, frontMat);
                }
            }
        }
    }

    /// <summary>
    /// Intersects the infinite line origin + t·dir with the four edges of the unit square, keeping
    /// hits that lie on the edge. Example: origin (0.5, 0.5), dir (0.8, 0.6) hits x = 0 at (0,
    /// 0.125) and x = 1 at (1, 0.875); both y-edge hits fall outside. The first two hits are used.
    /// </summary>
    private void GetLineRectIntersections(Vector2 origin, Vector2 dir, out Vector2 a, out Vector2 b)
    {
        List<Vector2> pts = new List<Vector2>();

        // Edges parallel to the line are skipped to avoid dividing by a near-zero component.
        if (Mathf.Abs(dir.x) > 1e-6f)
        {
            // 左右边界
            float t = (0f - origin.x) / dir.x;
            Vector2 p = origin + dir * t;
            if (p.y >= 0f && p.y <= 1f) { pts.Add(p); }

            t = (1f - origin.x) / dir.x;
            p = origin + dir * t;
            if (p.y >= 0f && p.y <= 1f) { pts.Add(p); }
        }

        if (Mathf.Abs(dir.y) > 1e-6f)
        {
            // 上下边界
            float t = (0f - origin.y) / dir.y;
            Vector2 p = origin + dir * t;
            if (p.x >= 0f && p.x <= 1f) { pts.Add(p); }

            t = (1f - origin.y) / dir.y;
            p = origin + dir * t;
            if (p.x >= 0f && p.x <= 1f) { pts.Add(p); }
        }

        // A line through a corner can record that corner twice; only the first two entries are
        // taken. Fewer than two hits falls back to the main diagonal.
        if (pts.Count >= 2)
        {
            a = pts[0];
            b = pts[1];
        }
        else
        {
            a = new Vector2(0f, 0f);
            b = new Vector2(1f, 1f);
        }
    }

    /// <summary>
    /// Walks the edges once, sending each vertex to its side of line AB and adding the crossing
    /// point to both outputs where an edge changes side. Example: the unit square cut by A (0,
    /// 0.125), B (1, 0.875) gives right (0,0), (1,0), (1,0.875), (0,0.125) and left (1,0.875),
    /// (1,1), (0,1), (0,0.125), both still counterclockwise.
    /// </summary>
    private void SplitPolygonByLine(List<Vector2> polygon, Vector2 pA, Vector2 pB, out List<Vector2> leftPoly, out List<Vector2> rightPoly)
    {
        leftPoly = new List<Vector2>();
        rightPoly = new List<Vector2>();

        // Cross product of AB and AP: positive left of A→B, negative right; zero counts as left.
        System.Func<Vector2, float> side = p =>
            (pB.x - pA.x) * (p.y - pA.y) - (pB.y - pA.y) * (p.x - pA.x);

        for (int i = 0; i < polygon.Count; i++)
        {
            Vector2 a = polygon[i];
            Vector2 b = polygon[(i + 1) % polygon.Count];
            float sA = side(a);
            float sB = side(b);

            if (sA >= 0) leftPoly.Add(a); else rightPoly.Add(a);

            // Strictly opposite signs means the edge crosses the line; the crossing starts the new
            // part of both polygons.
            if (sA * sB < 0)
            {
                Vector2 intersection;
                if (LineSegmentIntersection(a, b, pA, pB, out intersection))
                {
                    leftPoly.Add(intersection);
                    rightPoly.Add(intersection);
                }
            }
            else if (Mathf.Approximately(sA, 0))
            {
                // A vertex on the line belongs to both halves; for the left side it repeats the
                // add above.
                leftPoly.Add(a);
                rightPoly.Add(a);
            }
        }

        // 去重顶点
        leftPoly = leftPoly.Distinct().ToList();
        // Distinct keeps first occurrences in their original order and compares exactly, so values
        // that differ only by rounding remain.
        rightPoly = rightPoly.Distinct().ToList();
    }

    /// <summary>
    /// Solves a1 + t·r = b1 + u·s with 2D cross products; d = r × s is near zero for parallel
    /// lines, then no point is returned. Both parameters must lie in [0, 1] with a 0.001 margin, so
    /// hits at segment ends still count; the point is taken on segment a.
    /// </summary>
    private bool LineSegmentIntersection(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 intersection)
    {
        intersection = Vector2.zero;
        Vector2 r = a2 - a1;
        Vector2 s = b2 - b1;
        float d = r.x * s.y - r.y * s.x;
        float u_num = (b1.x - a1.x) * r.y - (b1.y - a1.y) * r.x;

        if (Mathf.Abs(d) < 1e-8f)
        {
            return false;
        }

        float t = ((b1.x - a1.x) * s.y - (b1.y - a1.y) * s.x) / d;
        float u = u_num / d;

        if (t >= -0.001f && t <= 1.001f && u >= -0.001f && u <= 1.001f)
        {
            intersection = a1 + t * r;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Maps a unit-cell polygon to world and UV space, centres its vertices on their mean so the
    /// fragment turns around it, extrudes it, and registers it for physics like a box fragment.
    /// </summary>
    private void CreateMeshFragmentFromPolygon(List<Vector2> polyUnit, Vector3 cellBL, float worldW, float worldH, Rect uvRect, Vector3 center, Material frontMat)
    {
        // 计算多边形质心（世界坐标）
        Vector3 polyCenter = Vector3.zero;
        foreach (var p in polyUnit)
        {
            float x = cellBL.x + p.x * worldW;
            float y = cellBL.y + p.y * worldH;
            polyCenter += new Vector3(x, y, cellBL.z);
        }
        // Mean of the vertex positions, not the area centroid; it becomes the transform position
        // and pivot.
        polyCenter /= polyUnit.Count;

        // 顶点转换到以质心为基的局部坐标
        List<Vector3> verts2D = new List<Vector3>();
        foreach (var p in polyUnit)
        {
            float x = cellBL.x + p.x * worldW;
            float y = cellBL.y + p.y * worldH;
            Vector3 w = new Vector3(x, y, cellBL.z);
            verts2D.Add(w - polyCenter);
        }

        // UV坐标
        List<Vector2> uvs2D = new List<Vector2>();
        foreach (var p in polyUnit)
        {
            // UVs use the same unit coordinates inside the cell's UV rect, e.g. (0, 0.125) in cell
            // (0.1875, 0.2, 0.0625, 0.1) maps to (0.1875, 0.2125).
            float u = uvRect.xMin + p.x * uvRect.width;
            float v = uvRect.yMin + p.y * uvRect.height;
            uvs2D.Add(new Vector2(u, v));
        }

        // 三角剖分
        int[] tris2D = Triangulate(polyUnit);
        // A polygon that ear clipping cannot handle gives no triangles and therefore no fragment.
        if (tris2D == null || tris2D.Length == 0) return;

        GameObject fragmentObj = new GameObject("Fragment");
        fragmentObj.transform.SetParent(fragmentContainer.transform);
        fragmentObj.transform.position = polyCenter;

        MeshFilter meshFilter = fragmentObj.AddComponent<MeshFilter>();
        MeshRenderer renderer = fragmentObj.AddComponent<MeshRenderer>();
        Mesh mesh = BuildExtrudedMesh(verts2D, uvs2D, tris2D, fragmentThickness);
        meshFilter.mesh = mesh;

        // Submesh 0 (front and back) uses the screenshot material, submesh 1 (sides) the inside
        // material.
        renderer.materials = new Material[] { frontMat, insideMaterial };
        renderer.sortingOrder = sortingOrder + 1000;
        renderer.sortingLayerName = "ScreenEffect";

        // 随机向外飞散方向
        Vector3 dir = (polyCenter - center).normalized;
        // normalized returns zero for a near-zero vector, so the random branch runs only when the
        // piece centre sits on the screen centre; otherwise z is replaced with a random tilt in
        // [-0.5, 0.5].
        if (float.IsNaN(dir.x) || dir.sqrMagnitude < 0.01f)
        {
            dir = UnityEngine.Random.onUnitSphere;
            dir.z = UnityEngine.Random.Range(-0.5f, 0.5f);
        }
        else
        {
            dir.z = UnityEngine.Random.Range(-0.5f, 0.5f);
        }

        float distance = Vector3.Distance(polyCenter, center);
        // E.g. 8 units from centre gives a multiplier of 1.8, so with explosionForce 3 the
        // in-plane speed is 5.4, slightly more overall because of the z tilt.
        float forceMultiplier = 1f + distance * 0.1f;

        FragmentPhysics fp = new FragmentPhysics
        {
            transform = fragmentObj.transform,
            velocity = dir * explosionForce * forceMultiplier,
            angularVelocity = UnityEngine.Random.insideUnitSphere * rotationSpeed,
            lifetime = fragmentLifetime
        };

        fragmentPhysics.Add(fp);
    }

    private Mesh BuildExtrudedMesh(List<Vector3> verts2D, List<Vector2> uvs2D, int[] tris2D, float depth)
    {
        // Duplicates the n outline vertices into a front ring at -depth/2 (indices 0 to n-1) and a
        // back ring at +depth/2 (n to 2n-1). Caps reuse the 2D triangulation, with the back's
        // winding flipped; sides are two triangles per outline edge. Sides share the cap vertices,
        // so RecalculateNormals averages normals at the rim and the sides reuse cap UVs.
        Mesh mesh = new Mesh();
        int count = verts2D.Count;

        Vector3[] verts = new Vector3[count * 2];
        Vector2[] uvs = new Vector2[count * 2];

        float half = depth / 2f;

        // 顶点复制
        for (int i = 0; i < count; i++)
        {
            Vector3 local = verts2D[i];
            // 前表面（-Z）
            verts[i] = new Vector3(local.x, local.y, local.z - half);
            // 后表面（+Z）
            verts[i + count] = new Vector3(local.x, local.y, local.z + half);

            // 前后表面使用相同的UV
            uvs[i] = uvs2D[i];
            uvs[i + count] = uvs2D[i];
        }

        // 前表面三角形索引（viewport最终是正面）
        int[] frontTriangles = new int[tris2D.Length];
        System.Array.Copy(tris2D, frontTriangles, tris2D.Length);

        // 后表面三角形索引要反向
        int[] backTriangles = new int[tris2D.Length];
        // Swapping the second and third index reverses winding: (0, 1, 2) becomes (n, n+2, n+1).
        for (int i = 0; i < tris2D.Length; i += 3)
        {
            backTriangles[i] = tris2D[i] + count;
            backTriangles[i + 1] = tris2D[i + 2] + count;
            backTriangles[i + 2] = tris2D[i + 1] + count;
        }

        // 侧面三角形（外轮廓每条边生成两个三角形）
        List<int> sideTriangles = new List<int>();
        for (int i = 0; i < count; i++)
        {
            // Modulo closes the outline from the last vertex back to the first.
            int next = (i + 1) % count;
            int fi0 = i;
            int fi1 = next;
            int bi0 = i + count;
            int bi1 = next + count;

            // 注意顺序，保证其表现为正面侧
            sideTriangles.Add(fi0);
            sideTriangles.Add(bi0);
            sideTriangles.Add(fi1);

            sideTriangles.Add(bi0);
            sideTriangles.Add(bi1);
            sideTriangles.Add(fi1);
        }

        mesh.vertices = verts;
        mesh.uv = uvs;
        mesh.subMeshCount = 2;
        // Two submeshes line up with the two-material array the caller assigns.
        mesh.SetTriangles(Concat(frontTriangles, backTriangles), 0);
        mesh.SetTriangles(sideTriangles.ToArray(), 1);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        return mesh;
    }

    private int[] Concat(int[] a, int[] b)
    {
        // Returns a new array holding a's elements followed by b's.
        int[] result = new int[a.Length + b.Length];
        System.Array.Copy(a, 0, result, 0, a.Length);
        System.Array.Copy(b, 0, result, a.Length, b.Length);
        return result;
    }

    /// <summary>
    /// 三角剖分（耳切法）用于 2D 多边形
    /// </summary>
    private int[] Triangulate(List<Vector2> poly)
    {
        // Ear clipping: repeatedly cuts off a convex vertex whose triangle holds no other
        // remaining vertex, emitting prev, curr, next. Vertices must run counterclockwise; a
        // clockwise polygon of four or more points finds no ear and returns an empty array, while
        // a triangle is returned as given in any winding.
        int n = poly.Count;
        if (n < 3) return new int[0];

        List<int> indices = new List<int>();
        for (int i = 0; i < n; i++) indices.Add(i);

        List<int> result = new List<int>();
        // Each pass removes one vertex or stops, so the 1000-pass cap only limits polygons with
        // more than about 1000 vertices.
        int guard = 0;
        while (indices.Count > 3 && guard < 1000)
        {
            guard++;
            bool earFound = false;
            for (int i = 0; i < indices.Count; i++)
            {
                int prev = indices[(i - 1 + indices.Count) % indices.Count];
                int curr = indices[i];
                int next = indices[(i + 1) % indices.Count];

                Vector2 a = poly[prev];
                Vector2 b = poly[curr];
                Vector2 c = poly[next];

                if (!IsConvex(a, b, c)) continue;

                bool contains = false;
                for (int j = 0; j < indices.Count; j++)
                {
                    int idx = indices[j];
                    if (idx == prev || idx == curr || idx == next) continue;
                    if (PointInTriangle(poly[idx], a, b, c)) { contains = true; break; }
                }

                if (!contains)
                {
                    result.Add(prev);
                    result.Add(curr);
                    result.Add(next);
                    indices.RemoveAt(i);
                    earFound = true;
                    break;
                }
            }

            // No ear found: the loop stops and the remaining vertices stay untriangulated, so the
            // result covers part of the polygon or none of it.
            if (!earFound)
            {
                break;
            }
        }

        if (indices.Count == 3)
        {
            result.Add(indices[0]);
            result.Add(indices[1]);
            result.Add(indices[2]);
        }

        return result.ToArray();
    }

    private bool IsConvex(Vector2 a, Vector2 b, Vector2 c)
    {
        // Cross product of ab and ac is non-negative: a left turn or collinear, so collinear
        // points also count as convex.
        return !((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x) < 0);
    }

    private bool PointInTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
    {
        // Barycentric test: u weights c - a, v weights b - a; inside when both are non-negative
        // and u + v < 1, so points on the two edges through a count as inside and those on edge bc
        // do not. Degenerate triangles return false.
        Vector2 v0 = c - a;
        Vector2 v1 = b - a;
        Vector2 v2 = p - a;
        float dot00 = Vector2.Dot(v0, v0);
        float dot01 = Vector2.Dot(v0, v1);
        float dot02 = Vector2.Dot(v0, v2);
        float dot11 = Vector2.Dot(v1, v1);
        float dot12 = Vector2.Dot(v1, v2);
        float denom = dot00 * dot11 - dot01 * dot01;
        if (Mathf.Abs(denom) < 1e-8f) return false;
        float invDenom = 1f / denom;
        float u = (dot11 * dot02 - dot01 * dot12) * invDenom;
        float v = (dot00 * dot12 - dot01 * dot02) * invDenom;
        return (u >= 0) && (v >= 0) && (u + v < 1);
    }

    /// <summary>
    /// 创建单个矩形碎片
    /// </summary>
    private void CreateSingle3DFragment(Vector3 pos, float w, float h, Rect uvRect, Vector3 center, Material frontMat)
    {
        // Box fragment at pos, sized to one grid cell; launched like polygon fragments but sorted
        // at sortingOrder with no sorting layer set.
        GameObject fragmentObj = new GameObject("Fragment");
        fragmentObj.transform.SetParent(fragmentContainer.transform);
        fragmentObj.transform.position = pos;

        MeshFilter meshFilter = fragmentObj.AddComponent<MeshFilter>();
        MeshRenderer renderer = fragmentObj.AddComponent<MeshRenderer>();
        meshFilter.mesh = GenerateThickMesh(w, h, fragmentThickness, uvRect);

        renderer.materials = new Material[] { frontMat, insideMaterial };
        renderer.sortingOrder = sortingOrder;

        Vector3 dir = (pos - center).normalized;
        if (float.IsNaN(dir.x) || dir.sqrMagnitude < 0.01f)
        {
            dir = UnityEngine.Random.onUnitSphere;
            dir.z = UnityEngine.Random.Range(-0.5f, 0.5f);
        }
        else
        {
            dir.z = UnityEngine.Random.Range(-0.5f, 0.5f);
        }

            // 基于距离中心的距离增加初速度
        float distance = Vector3.Distance(pos, center);
        float forceMultiplier = 1f + distance * 0.1f;

        FragmentPhysics fp = new FragmentPhysics
        {
            transform = fragmentObj.transform,
            velocity = dir * explosionForce * forceMultiplier,
            angularVelocity = UnityEngine.Random.insideUnitSphere * rotationSpeed,
            lifetime = fragmentLifetime
        };

        fragmentPhysics.Add(fp);
    }

    private Mesh GenerateThickMesh(float width, float height, float depth, Rect uvRect)
    {
        // 24 vertices, four per face, so each face keeps its own normals after RecalculateNormals.
        // Front and back map each corner by its x and y into the cell's UV rect, so the back shows
        // the same slice; side faces all use UV (0, 0).
        Mesh mesh = new Mesh();
        float hw = width / 2f;
        float hh = height / 2f;
        float hd = depth / 2f;

        Vector3[] vertices = new Vector3[]
        {
            // 面 0 前表面 -z
            new Vector3(-hw, -hh, -hd), new Vector3(hw, -hh, -hd), new Vector3(-hw, hh, -hd), new Vector3(hw, hh, -hd),
            // 面 1 后表面 +z
            new Vector3(hw, -hh, hd), new Vector3(-hw, -hh, hd), new Vector3(hw, hh, hd), new Vector3(-hw, hh, hd),
            // 面 2 上
            new Vector3(-hw, hh, -hd), new Vector3(hw, hh, -hd), new Vector3(-hw, hh, hd), new Vector3(hw, hh, hd),
            // 面 3 下
            new Vector3(-hw, -hh, hd), new Vector3(hw, -hh, hd), new Vector3(-hw, -hh, -hd), new Vector3(hw, -hh, -hd),
            // 面 4 左
            new Vector3(-hw, -hh, hd), new Vector3(-hw, -hh, -hd), new Vector3(-hw, hh, hd), new Vector3(-hw, hh, -hd),
            // 面 5 右
            new Vector3(hw, -hh, -hd), new Vector3(hw, -hh, hd), new Vector3(hw, hh, -hd), new Vector3(hw, hh, hd)
        };

        Vector2[] uvs = new Vector2[24];
        uvs[0] = new Vector2(uvRect.xMin, uvRect.yMin); uvs[1] = new Vector2(uvRect.xMax, uvRect.yMin);
        uvs[2] = new Vector2(uvRect.xMin, uvRect.yMax); uvs[3] = new Vector2(uvRect.xMax, uvRect.yMax);
        uvs[4] = new Vector2(uvRect.xMax, uvRect.yMin); uvs[5] = new Vector2(uvRect.xMin, uvRect.yMin);
        uvs[6] = new Vector2(uvRect.xMax, uvRect.yMax); uvs[7] = new Vector2(uvRect.xMin, uvRect.yMax);
        for (int i = 8; i < 24; i++) { uvs[i] = Vector2.zero; }

        // Submesh 0 holds the two textured caps and submesh 1 the four sides, matching frontMat
        // and insideMaterial.
        int[] frontBackTriangles = new int[]
        {
            0, 2, 1, 2, 3, 1, 
            4, 7, 6, 4, 5, 7   
        };

        int[] sideTriangles = new int[]
        {
            8, 10, 9, 10, 11, 9, 
            12, 14, 13, 14, 15, 13, 
            16, 18, 17, 18, 19, 17, 
            20, 22, 21, 22, 23, 21  
        };

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.subMeshCount = 2;
        mesh.SetTriangles(frontBackTriangles, 0);
        mesh.SetTriangles(sideTriangles, 1);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    private float GetFragmentDepth(Camera cam, float offset)
    {
        // Distance in front of the camera for every effect plane: near clip plus 0.01
        // (orthographic) or 0.1 (perspective), plus offset, plus 10. E.g. perspective with near
        // 0.3 gives 10.4 for offset 0 and 10.41 for fragment centres at thickness 0.02, with the
        // crack layer at 10.39 and the freeze frame at 10.38. Without a camera it returns 10.
        if (cam == null) return 10f;
        if (cam.orthographic)
        {
            return cam.nearClipPlane + 0.01f + offset + 10f;
        }
        return cam.nearClipPlane + 0.1f + offset + 10f;
    }

    private void SetupMaterialForRendering(Material mat, bool overlay = false)
    {
        if (mat == null) return;
        // Switches a Standard-style material to opaque: _Mode 0, blend One/Zero, depth writes on,
        // and the alpha keywords off.
        mat.SetFloat("_Mode", 0);
        mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
        mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
        mat.SetInt("_ZWrite", 1);
        mat.DisableKeyword("_ALPHATEST_ON");
        mat.DisableKeyword("_ALPHABLEND_ON");
        mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        // A render queue of -1 makes the material use its shader's own queue.
        mat.renderQueue = -1; // 强制不透明
    }
}
