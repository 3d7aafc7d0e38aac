/*
 * Builds a row of team slot cards from the current team. InitializeDisplay wipes the container and
 * creates exactly maxTeamSize cards from the prefab. It fills each card from TeamManager's plant
 * id list, looked up through PlantManager, and hooks every card's click to act as a press of the
 * team button. The build runs once in Start and again whenever the scene lifecycle reports a
 * resume, so the cards follow team changes made elsewhere. displayedSeedUIs holds the subscribed
 * cards, which OnDestroy walks to unsubscribe.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 当前小队显示界面
/// 负责在UI中显示小队的种子UI卡片
/// </summary>
public class CurrentTeamDisplay : MonoBehaviour , ISceneLifecycle
{
    [Header("预制体")]
    [SerializeField] private GameObject teamSeedUIPrefab;
    
    [Header("容器")]
    [SerializeField] private Transform teamSeedUIContainer;
    
    [Header("设置")]
    [SerializeField] private int maxTeamSize = Settings.Team.maxTeamSize;
    
    [Header("按钮引用")]
    [SerializeField] private Button Btn_Team;
    
    // 已创建的种子UI列表
    private List<TeamSeedUI> displayedSeedUIs = new List<TeamSeedUI>();

    private void Start()
    {
        InitializeDisplay();
    }

    /// <summary>
    /// 初始化显示
    /// </summary>
    private void InitializeDisplay()
    {
        if (teamSeedUIContainer == null)
        {
            Debug.LogError("TeamSeedUI容器未设置！");
            return;
        }

        // 清除现有的显示
        foreach (Transform child in teamSeedUIContainer)
        {
            // Destroy is deferred until the end of the frame, so the old children are still in the
            // hierarchy while the new cards are created.
            Destroy(child.gameObject);
        }
        // Old entries are dropped without unsubscribing, since their objects are being destroyed
        // anyway.
        displayedSeedUIs.Clear();

        // 确保TeamManager和PlantManager存在
        if (TeamManager.Instance == null)
        {
            Debug.LogError("TeamManager未初始化！");
            return;
        }

        if (PlantManager.Instance == null)
        {
            Debug.LogError("PlantManager未初始化！");
            return;
        }

        var currentTeam = TeamManager.Instance.GetCurrentTeam();
        
        // 为每个槽位创建TeamSeedUI（无论是否为空）
        for (int i = 0; i < maxTeamSize; i++)
        {
            var teamSeedUI = Instantiate(teamSeedUIPrefab, teamSeedUIContainer)
                .GetComponent<TeamSeedUI>();
                
            if (teamSeedUI != null)
            {
                // Slots at or beyond the team's id count fall to the empty branch, and so do all
                // slots when there is no team.
                if (currentTeam != null && i < currentTeam.teamPlantIds.Count)
                {
                    // 槽位有植物数据
                    int plantId = currentTeam.teamPlantIds[i];
                    PlantSO plantData = PlantManager.Instance.GetPlantDataById(plantId);
                    
                    if (plantData != null)
                    {
                        teamSeedUI.Initialize(plantData);
                        Debug.Log($"槽位 {i} 初始化植物：{plantData.ChineseName}");
                    }
                    else
                    {
                        // An id that resolves to no data still gets a card, shown empty, so the
                        // number of slots stays fixed.
                        teamSeedUI.Initialize(null);
                        Debug.LogWarning($"槽位 {i} 的植物ID {plantId} 未找到，显示为空");
                    }
                }
                else
                {
                    // 槽位为空
                    teamSeedUI.Initialize(null);
                    Debug.Log($"槽位 {i} 为空");
                }
                
                // 订阅点击事件
                teamSeedUI.OnSeedClicked += OnTeamSeedClicked;
                displayedSeedUIs.Add(teamSeedUI);
            }
            else
            {
                Debug.LogError($"槽位 {i} 的TeamSeedUI组件未找到！");
            }
        }

        Debug.Log($"CurrentTeamDisplay 初始化完成，共显示 {displayedSeedUIs.Count} 个卡片");
    }

    /// <summary>
    /// 处理种子卡片点击
    /// </summary>
    private void OnTeamSeedClicked(TeamSeedUI clickedSeed)
    {
        // 打开队伍选择界面
        if (Btn_Team != null)
        {
            // Invokes the button's listeners directly, so whatever is wired to the team button
            // runs just as on a real press; the clicked card itself is not used.
            Btn_Team.onClick?.Invoke();
        }
    }

    private void OnDestroy()
    {
        // 清理事件订阅
        foreach (var seedUI in displayedSeedUIs)
        {
            if (seedUI != null)
            {
                seedUI.OnSeedClicked -= OnTeamSeedClicked;
            }
        }
        displayedSeedUIs.Clear();
    }
    
    // ==== ISceneLifecycle 接口实现 ====
    public void OnSceneLoaded()
    {
    }
    
    public void OnSceneResumed()
    {
        // Rebuilds from scratch on every resume, so the cards reflect the team as it is now.
        InitializeDisplay();
    }
    
    public void OnSceneReady()
    {
    }
    
    public void OnSceneUnloading()
    {
    }
    
    public void OnScenePaused()
    {
    }
}
