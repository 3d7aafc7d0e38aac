/*
 * Shows one world entry in a selection list and handles its clicks. InitializeWorldButton fills
 * the icon, name and level label from a WorldConfig. It also decides whether the world is unlocked
 * by comparing the saved player level with the config's unlock level, then dims or enables the
 * button to match. RegisterWorldSelector wires the click, which sends the stored index to the
 * WorldSelector and then logs either the world's details or an unlock hint. UpdateUnlockStatus
 * repeats the level check later, and ShowTexts/HideTexts fade the two labels with DOTween.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WorldButton : MonoBehaviour
{
    [SerializeField] private Button worldButton;
    [SerializeField] private Image worldIcon;
    [SerializeField] private TMP_Text worldNameText;
    [SerializeField] private TMP_Text worldLevelText;
    [SerializeField] private GameObject lockIcon;
    [SerializeField] private CanvasGroup buttonCanvasGroup;

    // 文字渐变动画时长
    [SerializeField] private float fadeDuration = 0.3f;

    // 文字当前是否可见
    private bool textsVisible = true;

    private WorldSelector worldSelector;
    private WorldConfig worldConfig;
    /// <summary>
    /// Index supplied by the caller. It becomes the GameObject's name and is the value passed to
    /// MoveWorldToBottom on click.
    /// </summary>
    private int worldIndex;
    /// <summary>
    /// Cached result of CheckWorldUnlocked. UpdateUnlockStatus compares against it, so it must
    /// match what the visuals currently show.
    /// </summary>
    private bool isUnlocked;

    public void RegisterWorldSelector(WorldSelector worldSelector)
    {
        this.worldSelector = worldSelector;

        if (worldButton == null)
        {
            Debug.LogWarning("[WorldButton] worldButton 未绑定，无法注册点击事件。");
            return;
        }

        // Clears every listener on onClick, not just earlier ones from this method, so calling it
        // repeatedly never stacks handlers.
        worldButton.onClick.RemoveAllListeners();
        worldButton.onClick.AddListener(() =>
        {
            if (this.worldSelector != null)
            {
                // worldIndex is read when the click happens, not when registering, so the value is
                // whatever the latest InitializeWorldButton set. Registering before or after
                // initialization both work.
                this.worldSelector.MoveWorldToBottom(worldIndex);
            }
            else
            {
                Debug.LogWarning("[WorldButton] 点击时 worldSelector 为 null。");
            }

            // Runs even when worldSelector is null, so the info or hint is still logged.
            OnWorldSelected();
        });
    }

    public void InitializeWorldButton(WorldConfig config, int index)
    {
        if (config == null)
        {
            Debug.LogError("[WorldButton] InitializeWorldButton: config 为 null，初始化失败。");
            return;
        }

        worldConfig = config;
        worldIndex = index;

        // 简化按钮名称显示
        gameObject.name = index.ToString();

        // Computed before the visual setters, because SetLockState and interactable both depend on
        // it.
        isUnlocked = CheckWorldUnlocked(config);

        SetWorldIcon(config.worldIconSprite);
        SetWorldName(config.GetDisplayName());
        SetWorldLevel(config.unlockLevel);
        SetLockState(!isUnlocked);

        if (worldButton != null)
        {
            // A non-interactable Button does not fire onClick, so locked entries ignore clicks
            // until UpdateUnlockStatus unlocks them.
            worldButton.interactable = isUnlocked;
        }

        Debug.Log($"初始化世界按钮: {config.GetDisplayName()} (索引: {index}, 解锁: {isUnlocked})");
    }

    /// <summary>
    /// 显示文字（渐变显示）
    /// </summary>
    public void ShowTexts()
    {
        // The flag flips immediately, not when the fade ends, so ToggleTexts during a fade
        // reverses direction.
        textsVisible = true;
        if (worldNameText != null)
        {
            // Keeps the current RGB and tweens only alpha to 1. SetUpdate(true) runs the tween on
            // unscaled time, so it still plays while Time.timeScale is 0.
            worldNameText.DOColor(new Color(worldNameText.color.r, worldNameText.color.g, worldNameText.color.b, 1f), fadeDuration).SetUpdate(true);
        }
        if (worldLevelText != null)
        {
            worldLevelText.DOColor(new Color(worldLevelText.color.r, worldLevelText.color.g, worldLevelText.color.b, 1f), fadeDuration).SetUpdate(true);
        }
    }

    /// <summary>
    /// 隐藏文字（渐变消失）
    /// </summary>
    public void HideTexts()
    {
        textsVisible = false;
        if (worldNameText != null)
        {
            worldNameText.DOColor(new Color(worldNameText.color.r, worldNameText.color.g, worldNameText.color.b, 0f), fadeDuration).SetUpdate(true);
        }
        if (worldLevelText != null)
        {
            worldLevelText.DOColor(new Color(worldLevelText.color.r, worldLevelText.color.g, worldLevelText.color.b, 0f), fadeDuration).SetUpdate(true);
        }
    }

    /// <summary>
    /// 切换文字显示/隐藏
    /// </summary>
    public void ToggleTexts()
    {
        if (textsVisible)
        {
            HideTexts();
        }
        else
        {
            ShowTexts();
        }
    }

    private void SetWorldIcon(Sprite iconSprite)
    {
        if (worldIcon != null)
        {
            if (iconSprite != null)
            {
                worldIcon.sprite = iconSprite;
                worldIcon.gameObject.SetActive(true);
            }
            else
            {
                worldIcon.gameObject.SetActive(false);
                // worldIndex is already assigned at this point, since InitializeWorldButton sets
                // it before calling here.
                Debug.LogWarning($"World {worldIndex} 缺少图标");
            }
        }
    }

    private void SetWorldName(string worldName)
    {
        if (worldNameText != null)
        {
            worldNameText.text = worldName;
        }
    }

    private void SetWorldLevel(int level)
    {
        if (worldLevelText != null)
        {
            // For example, an unlockLevel of 5 shows "Lv.5". This is the requirement, not the
            // player's level.
            worldLevelText.text = $"Lv.{level}";
        }
    }

    private void SetLockState(bool isLocked)
    {
        if (lockIcon != null)
        {
            lockIcon.SetActive(isLocked);
        }

        if (buttonCanvasGroup != null)
        {
            // CanvasGroup alpha multiplies into every child graphic, so the icon and texts are
            // drawn at half opacity while locked.
            buttonCanvasGroup.alpha = isLocked ? 0.5f : 1f;
        }
    }

    private bool CheckWorldUnlocked(WorldConfig config)
    {
        if (config == null)
        {
            Debug.LogWarning("[WorldButton] CheckWorldUnlocked: config 为 null，视为未解锁。");
            return false;
        }

        // A missing save system or account data counts as locked rather than throwing.
        if (SaveSystem.Instance == null)
        {
            Debug.LogWarning("[WorldButton] CheckWorldUnlocked: SaveSystem.Instance 为 null，视为未解锁。");
            return false;
        }

        if (SaveSystem.Instance.accountData == null)
        {
            Debug.LogWarning("[WorldButton] CheckWorldUnlocked: accountData 为 null，视为未解锁。");
            return false;
        }

        int currentLevel = SaveSystem.Instance.accountData.playerLevel;
        // With playerLevel 10, an unlockLevel of 10 unlocks the world because the comparison is
        // inclusive. A playerLevel of 9 leaves it locked.
        return currentLevel >= config.unlockLevel;
    }

    private void OnWorldSelected()
    {
        if (worldConfig == null)
        {
            Debug.LogWarning("[WorldButton] OnWorldSelected: worldConfig 为 null。");
            return;
        }

        Debug.Log("选择世界: " + worldConfig.GetDisplayName());

        if (isUnlocked)
        {
            ShowWorldInfo();
        }
        else
        {
            ShowUnlockHint();
        }
    }

    private void ShowWorldInfo()
    {
        if (worldConfig == null)
        {
            return;
        }

        Debug.Log(
            $"世界名称: {worldConfig.GetDisplayName()}\n" +
            $"世界类型: {worldConfig.worldType}\n" +
            $"解锁等级: {worldConfig.unlockLevel}\n" +
            $"描述: {worldConfig.GetDisplayDescription()}"
        );
    }

    private void ShowUnlockHint()
    {
        if (worldConfig == null)
        {
            return;
        }

        Debug.Log($"世界 {worldConfig.GetDisplayName()} 需要达到等级 {worldConfig.unlockLevel} 才能解锁");
    }

    /// <summary>
    /// 获取世界配置
    /// </summary>
    public WorldConfig GetWorldConfig()
    {
        return worldConfig;
    }

    /// <summary>
    /// 获取世界索引
    /// </summary>
    public int GetWorldIndex()
    {
        return worldIndex;
    }

    /// <summary>
    /// 更新解锁状态
    /// </summary>
    public void UpdateUnlockStatus()
    {
        if (worldConfig == null)
        {
            Debug.LogWarning("[WorldButton] UpdateUnlockStatus: worldConfig 为 null，跳过更新。");
            return;
        }

        bool newUnlockStatus = CheckWorldUnlocked(worldConfig);
        // Visuals change only when the result flips. For example, if the player rises from level 4
        // to 5 and unlockLevel is 5, the state goes false to true, the lock icon hides, alpha
        // returns to 1 and the button becomes interactable. The icon and name are not refreshed.
        if (newUnlockStatus != isUnlocked)
        {
            isUnlocked = newUnlockStatus;
            SetLockState(!isUnlocked);

            if (worldButton != null)
            {
                worldButton.interactable = isUnlocked;
            }
        }
    }
}
