/*
 * Shows the player's blessings as a scrolling list of cards and rebuilds the whole list on
 * Initialize, Refresh or a path-blessing count event. A rebuild destroys the old cards, reads the
 * blessings from BlessingManager, sorts them by rarity with the highest first, and then creates
 * the cards a batch at a time in a coroutine. If this component or the content container is
 * inactive, the rebuild is put off: a pending flag, and sometimes an already sorted list, are
 * stored for OnEnable to use. generateCoroutine tracks the one generation run, and it is stopped
 * before a new run starts or when the component is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 祝福Buff展示界面管理器
/// 负责生成和管理所有祝福卡片
/// </summary>
public class GenreBuffBlessingUIManager : MonoBehaviour
{
    [HeaderAttribute("UI容器")]
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private RectTransform contentContainer;

    [HeaderAttribute("预制体")]
    [SerializeField] private GameObject blessingCardPrefab;

    [HeaderAttribute("空状态提示")]
    [SerializeField] private GameObject emptyStateHint;

    /// <summary>
    /// Number of cards created per step. For example, 25 blessings with batchSize 10 are built as
    /// 10, 10 and then 5, with two waits between the steps.
    /// </summary>
    [SerializeField, HeaderAttribute("分批生成配置")] private int batchSize = 10;            // 每批生成数量
    /// <summary>
    /// Seconds of unscaled real time between batches, so cards keep appearing while Time.timeScale
    /// is 0.
    /// </summary>
    [SerializeField] private float batchInterval = 0.05f;      // 批次间隔

    /// <summary>
    /// Cards created since the last ClearCards. ClearCards destroys their objects and empties this
    /// list.
    /// </summary>
    private List<BlessingCard> blessingCards = new List<BlessingCard>();
    private Coroutine generateCoroutine;
    
    // 待处理的数据
    private bool pendingGenerateBlessings = false;
    /// <summary>
    /// Sorted list saved when a build found the panel inactive. Null means OnEnable re-reads the
    /// manager through Initialize instead.
    /// </summary>
    private List<BlessingSO> pendingBlessings;

    private void OnEnable()
    {
        // 注册祝福数量变化事件
        EventHandler.PathBlessingsCountChangedEvent += OnPathBlessingsCountChanged;
        
        // 如果有待处理的刷新，执行刷新
        if (pendingGenerateBlessings)
        {
            // The flag is cleared first so the inner else branch can set it again if the container
            // is still inactive.
            pendingGenerateBlessings = false;
            if (pendingBlessings != null && pendingBlessings.Count > 0)
            {
                // isActiveAndEnabled is true during OnEnable, but the content container can still
                // sit under a separate inactive parent.
                if (isActiveAndEnabled && contentContainer != null && contentContainer.gameObject.activeInHierarchy)
                {
                    if (generateCoroutine != null)
                    {
                        StopCoroutine(generateCoroutine);
                        generateCoroutine = null;
                    }
                    generateCoroutine = StartCoroutine(GenerateBlessingCardsBatched(pendingBlessings));
                    // The coroutine already holds its own reference to the list, so the field can
                    // be released.
                    pendingBlessings = null;
                }
                else
                {
                    // pendingBlessings is left in place, so the next OnEnable retries with the
                    // same sorted list.
                    pendingGenerateBlessings = true;
                }
            }
            else
            {
                // No saved list was stored, so the cards are rebuilt from the manager's current
                // data.
                Initialize();
            }
        }
    }

    /// <summary>
    /// Cards made before the coroutine is stopped stay in blessingCards until the next ClearCards.
    /// </summary>
    private void OnDisable()
    {
        // 取消注册祝福数量变化事件
        EventHandler.PathBlessingsCountChangedEvent -= OnPathBlessingsCountChanged;
        
        // 停止协程
        if (generateCoroutine != null)
        {
            StopCoroutine(generateCoroutine);
            generateCoroutine = null;
        }
    }

    /// <summary>
    /// 初始化界面
    /// </summary>
    public void Initialize()
    {
        // 清理现有卡片
        ClearCards();

        // 如果未激活或父对象未激活，标记为待刷新
        if (!isActiveAndEnabled || (contentContainer != null && !contentContainer.gameObject.activeInHierarchy))
        {
            // Marks the rebuild for OnEnable. No cards exist at this point, because ClearCards has
            // already run.
            pendingGenerateBlessings = true;
            // The list is read again on enable, so changes made while disabled are included.
            pendingBlessings = null;
            return;
        }

        // 生成所有祝福卡片
        GenerateBlessingCards();
    }

    /// <summary>
    /// 刷新界面
    /// </summary>
    public void Refresh()
    {
        // A refresh is a full rebuild: every card is destroyed and created again.
        Initialize();
    }

    /// <summary>
    /// 生成祝福卡片
    /// </summary>
    private void GenerateBlessingCards()
    {
        // A missing manager is treated like an empty blessing list: the hint is shown and no cards
        // are made.
        if (BlessingManager.Instance == null)
        {
            Debug.LogWarning("[GenreBuffBlessingUIManager] BlessingManager.Instance 为空");
            ShowEmptyState(true);
            return;
        }

        List<BlessingSO> blessings = BlessingManager.Instance.GetPlayerBlessings();

        // 检查是否有祝福
        if (blessings == null || blessings.Count == 0)
        {
            Debug.Log("[GenreBuffBlessingUIManager] 玩家没有祝福");
            ShowEmptyState(true);
            return;
        }

        // The hint is hidden before the activity check, so it is already off when a deferred build
        // runs later.
        ShowEmptyState(false);

        List<BlessingSO> sortedBlessings = SortBlessings(blessings);

        // 如果未激活或父对象未激活，标记为待刷新
        if (!isActiveAndEnabled || (contentContainer != null && !contentContainer.gameObject.activeInHierarchy))
        {
            // Unlike Initialize, this path keeps the sorted list, so OnEnable can build it without
            // asking the manager again.
            pendingGenerateBlessings = true;
            pendingBlessings = sortedBlessings;
            return;
        }

        // 停止之前的协程
        if (generateCoroutine != null)
        {
            // The coroutine started here replaces any earlier run, so two runs never add cards at
            // the same time.
            StopCoroutine(generateCoroutine);
            generateCoroutine = null;
        }

        // 启动分批生成协程
        generateCoroutine = StartCoroutine(GenerateBlessingCardsBatched(sortedBlessings));
    }

    /// <summary>
    /// 排序祝福列表（按稀有度降序）
    /// </summary>
    private List<BlessingSO> SortBlessings(List<BlessingSO> blessings)
    {
        // OrderByDescending is a stable sort into a new list, so blessings of equal rarity keep
        // the manager's order and the manager's list is left unchanged.
        return blessings.OrderByDescending(b => b.rarity).ToList();
    }

    /// <summary>
    /// 分批生成祝福卡片（协程）
    /// </summary>
    private IEnumerator GenerateBlessingCardsBatched(List<BlessingSO> blessings)
    {
        // The count is read once. The list belongs to this run, because callers never modify it
        // after passing it in.
        int totalCount = blessings.Count;
        int currentIndex = 0;

        while (currentIndex < totalCount)
        {
            // 计算本批次需要生成的数量
            int batchEnd = Mathf.Min(currentIndex + batchSize, totalCount);

            for (int i = currentIndex; i < batchEnd; i++)
            {
                BlessingSO blessing = blessings[i];

                // A null entry is skipped but still uses a slot in its batch, so a batch can
                // create fewer than batchSize cards.
                if (blessing == null) continue;

                // 创建卡片
                GameObject cardObj = Instantiate(blessingCardPrefab, contentContainer);
                // Only objects that have a BlessingCard component are tracked in blessingCards.
                BlessingCard card = cardObj.GetComponent<BlessingCard>();

                if (card != null)
                {
                    // 判定是否强化
                    bool isEnhanced = blessing.IsEnhanced;
                    
                    // 使用 BlessingSelectableItem 实现 ISelectableItem
                    card.Initialize(new BlessingSelectableItem(blessing, isEnhanced));
                    // Tracked here so that ClearCards can destroy the card on the next rebuild.
                    blessingCards.Add(card);
                }
            }

            // batchEnd is already clamped to totalCount, so the loop ends exactly after the last
            // item.
            currentIndex = batchEnd;

            // 如果还有剩余，等待下一批
            if (currentIndex < totalCount)
            {
                // There is no wait after the final batch, so the log and the layout update run in
                // the same frame as that batch.
                yield return new WaitForSecondsRealtime(batchInterval);
            }
        }

        // The number logged is every tracked card, which leaves out nulls and prefabs without a
        // card component.
        Debug.Log($"[GenreBuffBlessingUIManager] 生成了 {blessingCards.Count} 张祝福卡片");

        // 强制刷新布局
        Canvas.ForceUpdateCanvases();

        // 生成完成
        generateCoroutine = null;
    }

    /// <summary>
    /// 清理所有卡片
    /// </summary>
    private void ClearCards()
    {
        // 停止正在运行的生成协程
        if (generateCoroutine != null)
        {
            // The run is stopped first so it cannot keep adding cards after the list has been
            // emptied.
            StopCoroutine(generateCoroutine);
            generateCoroutine = null;
        }
        
        foreach (var card in blessingCards)
        {
            // Unity's overloaded null check also skips cards whose objects were already destroyed
            // elsewhere.
            if (card != null && card.gameObject != null)
            {
                // Destroy takes effect at the end of the frame, so the old cards stay in the
                // hierarchy until then.
                Destroy(card.gameObject);
            }
        }
        blessingCards.Clear();
    }

    /// <summary>
    /// 显示/隐藏空状态提示
    /// </summary>
    private void ShowEmptyState(bool show)
    {
        // The hint is optional; when it is not assigned, only the cards reflect the state.
        if (emptyStateHint != null)
        {
            emptyStateHint.SetActive(show);
        }
    }

    /// <summary>
    /// 路径祝福数量变化事件处理
    /// </summary>
    private void OnPathBlessingsCountChanged(PathBlessingsSO path, int count)
    {
        // The path and the count are ignored, so any change rebuilds the whole list.
        Refresh();
    }
}
