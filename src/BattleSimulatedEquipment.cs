/*
 * Battle-only equipment the player cannot use: Awake disables its interaction point and subscribes
 * to the battle-end event, and the first firing of that event marks it completed.
 */
using UnityEngine;

/// <summary>
/// 战斗模拟设备
/// 用于战斗结束时临时生成的模拟设备，玩家无法主动交互
/// </summary>
[RequireComponent(typeof(InteractionPoint))]
public class BattleSimulatedEquipment : SimulatedUniverseEquipment
{
    private void Reset()
    {
        equipmentName = "BattleSimulatedEquipment";
        equipmentDescription = "战斗临时生成的模拟设备";
    }

    protected override void Awake()
    {
        base.Awake();
        if (interactionPoint != null)
        {
            interactionPoint.SetCanInteract(false);
        }
        BattleEventHandler.OnBattleEnd += OnBattleEnd;
    }
    
    private void OnDestroy()
    {
        BattleEventHandler.OnBattleEnd -= OnBattleEnd;
    }
    
    private void OnBattleEnd()
    {
        MarkAsCompleted();
        // Unsubscribes after the first battle end; the removal in OnDestroy covers equipment
        // destroyed before any battle ends.
        BattleEventHandler.OnBattleEnd -= OnBattleEnd;
    }
}
