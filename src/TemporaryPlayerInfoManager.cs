/*
 * Singleton that, while enabled, copies each world chosen through SelectWorldEvent into the
 * assigned TemporaryPlayerInfo asset; ClearPlayerInfo resets both selections and expects
 * playerInfo to be assigned.
 */
using UnityEngine;

/// <summary>
/// 玩家角色数据管理器
/// </summary>
public class TemporaryPlayerInfoManager : Singleton<TemporaryPlayerInfoManager>
{
    public TemporaryPlayerInfo playerInfo;
    
    private void OnEnable()
    {
        EventHandler.SelectWorldEvent += SelectWorldEvent;
    }
    
    private void OnDisable()
    {
        EventHandler.SelectWorldEvent -= SelectWorldEvent;
    }

    public void SelectWorldEvent(WorldConfig worldConfig)
    {
        if (playerInfo != null)
        {
            playerInfo.selectedWorld = worldConfig;
        }
    }

    /// <summary>
    /// 清空初始数据
    /// </summary>
    public void ClearPlayerInfo()
    {
        playerInfo.Clear();
    }
}
