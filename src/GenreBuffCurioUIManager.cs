/*
 * Shows the player's curios as a scrolling list of cards and rebuilds the whole list on
 * Initialize, Refresh or CurioManager's pool-changed event. A rebuild destroys the old cards,
 * reads the curios from CurioManager, and orders them positives first, then negatives, each group
 * by rarity with the highest first. It then creates the cards a batch at a time in a coroutine and
 * turns on each card's usage count display. If this component or the content container is
 * inactive, the rebuild is put off through a pending flag and an optional sorted list that
 * OnEnable uses. The event is only subscribed if CurioManager.Instance exists when the component
 * is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 奇物Buff展示界面管理器
/// 负责生成和管理所有奇物卡片
/// </summary>
public class GenreBuffCurioUIManager : MonoBehaviour
{
    [HeaderAttribute("UI容器")]
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private RectTransform contentContainer;

    [HeaderAttribute("预制体")]
    [SerializeField] private GameObject curioCardPrefab;

    [HeaderAttribute("空状态提示")]
    [SerializeField] private GameObject emptyStateHint;

    /// <summary>
    /// For example, 25 curios with batchSize 10 are built as 10, 10 and then 5, with two waits
    /// between the steps.
    /// </summary>
    [HeaderAttribute("分批生成配置")]
    [SerializeField] private int batchSize = 10;            // 每批生成数量
    /// <summary>
    /// Seconds of unscaled real time between batches, so cards keep appearing while the game is
    /// paused through timeScale.
    /// </summary>
    [SerializeField] private float batchInterval = 0.05f;      // 批次间隔

    /// <summary>
    /// Cards created since the last ClearCards. ClearCards destroys their objects and empties this
    /// list.
    /// </summary>
    private List<CurioCard> curioCards = new List<CurioCard>();
    private Coroutine generateCoroutine;
    
    // 待处理的数据
    private bool pendingGenerateCurios = false;
    /// <summary>
    /// Sorted list saved when a build found the panel inactive. Null means OnEnable re-reads the
    /// manager through Initialize.
    /// </summary>
    private List<CurioSO> pendingCurios;

    private void OnEnable()
    {
        // 注册事件订阅
        if (CurioManager.Instance != null)
        {
            // If the manager does not exist yet at enable time, no subscription is made, and pool
            // changes will not refresh the panel until it is enabled again.
            CurioManager.Instance.OnCurioPoolChanged += OnCurioPoolChanged;
        }
        
        // 如果有待处理的刷新，执行刷新
        if (pendingGenerateCurios)
        {
            // The flag is cleared first so the inner else branch can set it again if the container
            // is still inactive.
            pendingGenerateCurios = false;
            if (pendingCurios != null && pendingCurios.Count > 0)
            {
                // isActiveAndEnabled is true during OnEnable, but the content container may still
                // be under an inactive parent.
                if (isActiveAndEnabled && contentContainer != null && contentContainer.gameObject.activeInHierarchy)
                {
                    if (generateCoroutine != null)
                    {
                        StopCoroutine(generateCoroutine);
                        generateCoroutine = null;
                    }
                    generateCoroutine = StartCoroutine(GenerateCurioCardsBatched(pendingCurios));
                    // The coroutine holds its own reference to the list, so the field can be
                    // released.
                    pendingCurios = null;
                }
                else
                {
                    // pendingCurios is kept, so the next OnEnable retries with the same sorted
                    // list.
                    pendingGenerateCurios = true;
                }
            }
            else
            {
                // No saved list was stored, so the cards are rebuilt from the manager's current
                // curios.
                Initialize();
            }
        }
    }

    private void OnDisable()
    {
        // 取消事件订阅
        if (CurioManager.Instance != null)
        {
            // Unsubscribes from the instance that exists now. If it is null, nothing is removed
            // here.
            CurioManager.Instance.OnCurioPoolChanged -= OnCurioPoolChanged;
        }
        
        // 停止协程
        if (generateCoroutine != null)
        {
            // Cards made before the stop stay in curioCards until the next ClearCards.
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
            // Marks the rebuild for OnEnable. The cards are already gone, because ClearCards ran
            // above.
            pendingGenerateCurios = true;
            // The list is read again on enable, so changes made while disabled are included.
            pendingCurios = null;
            return;
        }
        
        // 生成所有奇物卡片
        GenerateCurioCards();
    }

    /// <summary>
    /// 刷新界面
    /// </summary>
    public void Refresh()
    {
        // A refresh is a full rebuild, not an update of the existing cards.
        Initialize();
    }

    /// <summary>
    /// 生成奇物卡片
    /// </summary>
    private void GenerateCurioCards()
    {
        // A missing manager is treated like an empty pool: the hint is shown and no cards are
        // made.
        if (CurioManager.Instance == null)
        {
            Debug.LogWarning("[GenreBuffCurioUIManager] CurioManager.Instance 为空");
            ShowEmptyState(true);
            return;
        }

        List<CurioSO> curios = CurioManager.Instance.GetPlayerCurios();

        // 检查是否有奇物
        if (curios == null || curios.Count == 0)
        {
            Debug.Log("[GenreBuffCurioUIManager] 玩家没有奇物");
            ShowEmptyState(true);
            return;
        }

        // The hint is hidden before the activity check, so it is already off when a deferred build
        // runs.
        ShowEmptyState(false);

        List<CurioSO> sortedCurios = SortCurios(curios);

        // 如果未激活或父对象未激活，标记为待刷新
        if (!isActiveAndEnabled || (contentContainer != null && !contentContainer.gameObject.activeInHierarchy))
        {
            pendingGenerateCurios = true;
            // Unlike Initialize, this path keeps the sorted list so OnEnable can build it without
            // asking the manager again.
            pendingCurios = sortedCurios;
            return;
        }

        // 停止之前的协程
        if (generateCoroutine != null)
        {
            StopCoroutine(generateCoroutine);
            generateCoroutine = null;
        }

        // 启动分批生成协程
        generateCoroutine = StartCoroutine(GenerateCurioCardsBatched(sortedCurios));
    }

    /// <summary>
    /// 排序奇物列表（增益在前(降序)，减益在后(降序)）
    /// </summary>
    private List<CurioSO> SortCurios(List<CurioSO> curios)
    {
        // Each filter keeps the pool's order. A curio whose curioType is neither Positive nor
        // Negative ends up in neither group and is not shown.
        List<CurioSO> positiveCurios = curios.Where(c => c.curioType == CurioType.Positive).ToList();
        List<CurioSO> negativeCurios = curios.Where(c => c.curioType == CurioType.Negative).ToList();

        // OrderByDescending is stable, so curios of equal rarity keep the pool's order within
        // their group.
        positiveCurios = positiveCurios.OrderByDescending(c => c.rarity).ToList();
        negativeCurios = negativeCurios.OrderByDescending(c => c.rarity).ToList();

        List<CurioSO> sortedList = new List<CurioSO>();
        // Every positive comes before every negative, whatever their rarities. For example,
        // positives of rarity 1 and 3 and a negative of rarity 5 give the order 3, 1, 5.
        sortedList.AddRange(positiveCurios);
        sortedList.AddRange(negativeCurios);

        return sortedList;
    }

    /// <summary>
    /// 分批生成奇物卡片（协程）
    /// </summary>
    private IEnumerator GenerateCurioCardsBatched(List<CurioSO> curios)
    {
        // The count is read once. Callers never change the list after handing it to this run.
        int totalCount = curios.Count;
        int currentIndex = 0;

        while (currentIndex < totalCount)
        {
            // 计算本批次需要生成的数量
            int batchEnd = Mathf.Min(currentIndex + batchSize, totalCount);

            for (int i = currentIndex; i < batchEnd; i++)
            {
                CurioSO curio = curios[i];

                // A null entry is skipped but still uses a slot in its batch.
                if (curio == null) continue;

                // 创建卡片
                GameObject cardObj = Instantiate(curioCardPrefab, contentContainer);
                // Only objects that have a CurioCard component are set up and tracked.
                CurioCard card = cardObj.GetComponent<CurioCard>();

                if (card != null)
                {
                    // The card is set up first; only after that is the usage count display
                    // refreshed on it.
                    card.Initialize(curio);
                    // 刷新使用次数显示（始终显示）
                    card.UpdateUsageCountDisplay(true);
                    curioCards.Add(card);
                }
            }

            // batchEnd is clamped to totalCount, so the loop ends right after the last item.
            currentIndex = batchEnd;

            // 如果还有剩余，等待下一批
            if (currentIndex < totalCount)
            {
                // There is no wait after the final batch, so the log and the layout update happen
                // in the same frame.
                yield return new WaitForSecondsRealtime(batchInterval);
            }
        }

        // The number logged counts tracked cards only, which leaves out nulls and prefabs without
        // a card component.
        Debug.Log($"[GenreBuffCurioUIManager] 生成了 {curioCards.Count} 张奇物卡片");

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
            // The run is stopped first so it cannot add cards after the list has been emptied.
            StopCoroutine(generateCoroutine);
            generateCoroutine = null;
        }
        
        foreach (var card in curioCards)
        {
            // Unity's overloaded null check skips cards whose objects were already destroyed.
            if (card != null && card.gameObject != null)
            {
                // Destruction is deferred to the end of the frame, so old and new cards can exist
                // together briefly.
                Destroy(card.gameObject);
            }
        }
        curioCards.Clear();
    }

    /// <summary>
    /// 显示/隐藏空状态提示
    /// </summary>
    private void ShowEmptyState(bool show)
    {
        // The hint is optional and is left alone when it is not assigned.
        if (emptyStateHint != null)
        {
            emptyStateHint.SetActive(show);
        }
    }

    /// <summary>
    /// 奇物池变更事件处理
    /// </summary>
    private void OnCurioPoolChanged()
    {
        // Any change to the pool rebuilds every card.
        Refresh();
    }
}
