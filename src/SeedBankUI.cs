/*
 * Builds the seed bank from the starting team reported by GameProgressManager. Each plant ID is
 * looked up in PlantManager, a SeedCard prefab is instantiated under the card group and
 * initialized with that data, and the bank image is widened to fit the team size. Building runs in
 * Start and again in OnSceneResumed, and once the three references are set it first clears the
 * previous cards. instantiatedCards is the shared state: Update maps number keys 1 to 9 onto its
 * first nine entries, and the lookup and refresh methods read it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 植物卡槽UI管理器 - 管理所有SeedCard的生成和布局
/// 在SeedBank底图上根据当前游戏队伍动态生成SeedCard
/// </summary>
public class SeedBankUI : MonoBehaviour, ISceneLifecycle
{
    [Header("UI引用")]
    [SerializeField] private RectTransform seedGroupTransform;  // 卡片容器（水平布局）
    [SerializeField] private RectTransform img_SeedBank;         // 卡槽底图（用于调整宽度）
    
    [Header("卡片配置")]
    [SerializeField] private GameObject SeedCardPrefab;          // 单个卡片预制体
    
    [Header("尺寸配置")]
    private const float baseWidth = 390f;          // 基础宽度（4张卡片的宽度）
    private const float widthPerCard = 88f;        // 每张额外卡片增加的宽度
    private const int minCardCount = 4;            // 最小卡片数量
    
    /// <summary>
    /// 实例化的SeedCard列表
    /// </summary>
    private List<SeedCard> instantiatedCards = new List<SeedCard>();

    
    private void Start()
    {
        InitializeSeedBank();
    }
    
    /// <summary>
    /// 初始化SeedBank
    /// </summary>
    private void InitializeSeedBank()
    {
        if (seedGroupTransform == null)
        {
            Debug.LogError("[SeedBankUI] seedGroupTransform 未设置！");
            return;
        }
        
        if (img_SeedBank == null)
        {
            Debug.LogError("[SeedBankUI] img_SeedBank 未设置！");
            return;
        }
        
        if (SeedCardPrefab == null)
        {
            Debug.LogError("[SeedBankUI] SeedCardPrefab 未设置！");
            return;
        }
        
        // 清除现有卡片
        ClearExistingCards();
        
        // 获取游戏队伍数据
        var gameProgressManager = Singleton<GameProgressManager>.Instance;
        if (gameProgressManager == null || !gameProgressManager.IsGameRunning())
        {
            Debug.LogWarning("[SeedBankUI] GameProgressManager 未运行，无法初始化卡槽");
            return;
        }
        
        List<int> gameTeam = gameProgressManager.GetGameStartTeam();
        if (gameTeam == null || gameTeam.Count == 0)
        {
            Debug.LogWarning("[SeedBankUI] 游戏队伍为空");
            return;
        }
        
        // 生成卡片
        GenerateCards(gameTeam);
        
        // 调整卡槽宽度
        AdjustSeedBankWidth(gameTeam.Count);
        
        Debug.Log($"[SeedBankUI] 卡槽初始化完成，共 {gameTeam.Count} 张卡片");
    }

    private void Update()
    {
        // 键盘映射：按 1..9 选中对应序号的卡片（仅在索引有效时生效）
        for (int i = 0; i < instantiatedCards.Count && i < 9; i++)
        {
            // KeyCode.Alpha1 through Alpha9 are consecutive, so adding i gives the key for card i:
            // key 1 selects index 0, and key 9 selects index 8.
            if (Input.GetKeyDown(KeyCode.Alpha1 + i))
            {
                TrySelectCardByIndex(i);
                break; // 每帧只处理一个键
            }
        }
    }

    /// <summary>
    /// 尝试通过索引选中卡片（仅当满足可用且未冷却时）
    /// </summary>
    private void TrySelectCardByIndex(int index)
    {
        if (index < 0 || index >= instantiatedCards.Count)
        {
            return;
        }

        SeedCard card = instantiatedCards[index];
        if (card == null)
        {
            return;
        }

        // Same gate as SeedCard.OnPointerUp: with no uses left, or while cooling, the key press is
        // ignored.
        if (card.CanUse && !card.IsCoolingDown)
        {
            // 与鼠标点击使用同一入口，保持逻辑一致
            PlantingManager.Instance.CardClicked(card);
        }
    }
    
    /// <summary>
    /// 清除现有卡片
    /// </summary>
    private void ClearExistingCards()
    {
        foreach (var card in instantiatedCards)
        {
            if (card != null)
            {
                Destroy(card.gameObject);
            }
        }
        // Destroy is deferred to the end of the frame, so old card objects linger briefly while
        // the list is already empty.
        instantiatedCards.Clear();
    }
    
    /// <summary>
    /// 根据游戏队伍生成卡片
    /// </summary>
    private void GenerateCards(List<int> plantIds)
    {
        foreach (int plantId in plantIds)
        {
            // 获取植物数据
            PlantSO plantData = PlantManager.Instance.GetPlantDataById(plantId);
            
            if (plantData == null)
            {
                Debug.LogWarning($"[SeedBankUI] 无法找到植物 ID: {plantId} 的数据");
                // A skipped ID leaves no card and later cards shift down, so a card's index, and
                // with it its number key, can differ from its position in the team.
                continue;
            }
            
            // 实例化卡片预制体
            GameObject cardObj = Instantiate(SeedCardPrefab, seedGroupTransform);
            
            // 获取SeedCard组件
            SeedCard seedCard = cardObj.GetComponent<SeedCard>();
            
            if (seedCard == null)
            {
                Debug.LogError("[SeedBankUI] SeedCard 组件未找到！");
                Destroy(cardObj);
                continue;
            }
            
            // 初始化卡片
            seedCard.Init(plantData);
            
            // 添加到管理列表
            instantiatedCards.Add(seedCard);
            
            Debug.Log($"[SeedBankUI] 生成卡片: {plantData.ChineseName} (ID: {plantId})");
        }
    }
    
    /// <summary>
    /// 根据卡片数量调整卡槽宽度
    /// </summary>
    private void AdjustSeedBankWidth(int cardCount)
    {
        float newWidth;
        
        if (cardCount <= minCardCount)
        {
            // 4张及以下卡片使用基础宽度
            newWidth = baseWidth;
        }
        else
        {
            // 超过4张卡片时，每张额外卡片增加88的宽度
            int extraCards = cardCount - minCardCount;
            // Example: 6 cards give 390 + 2 × 88 = 566, while 3 cards stay at 390.
            newWidth = baseWidth + (extraCards * widthPerCard);
        }
        
        // 设置新的宽度（保持高度不变）
        img_SeedBank.sizeDelta = new Vector2(newWidth, img_SeedBank.sizeDelta.y);
        
        Debug.Log($"[SeedBankUI] 卡槽宽度调整为: {newWidth} (卡片数量: {cardCount})");
    }
    
    /// <summary>
    /// 获取所有卡片
    /// </summary>
    public List<SeedCard> GetAllCards()
    {
        // Returns a copy, so callers can't add or remove entries in the managed list; the card
        // objects themselves are shared.
        return new List<SeedCard>(instantiatedCards);
    }
    
    /// <summary>
    /// 根据植物ID获取卡片
    /// </summary>
    public SeedCard GetCardByPlantId(int plantId)
    {
        // Returns the first card whose plant ID matches, or null when none does.
        return instantiatedCards.Find(card => card.plantData != null && card.plantData.ID == plantId);
    }
    
    /// <summary>
    /// 刷新所有卡片的使用次数
    /// </summary>
    public void RefreshAllCards()
    {
        foreach (var card in instantiatedCards)
        {
            if (card != null)
            {
                // Each card re-reads its counts from GameProgressManager instead of taking them
                // from this class.
                card.RefreshUsageTimesDebug();
            }
        }
        Debug.Log($"[SeedBankUI] 所有卡片已刷新");
    }
    
        // ISceneLifecycle 接口实现
    public void OnSceneLoaded()
    {
        // 场景加载时不需要特殊处理
    }
    
    public void OnSceneReady()
    {
        // 场景准备就绪时不需要特殊处理  
    }
    
    public void OnSceneUnloading()
    {
        // 场景卸载时不需要特殊处理
    }
    
    public void OnSceneResumed()
    {
        // 场景恢复时重新初始化种子库（补偿可能遗漏的初始化）
        InitializeSeedBank();
    }
    
    public void OnScenePaused()
    {
        // 场景暂停时不需要特殊处理
    }
}
