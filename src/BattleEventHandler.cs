using System;
using UnityEngine;

/// <summary>
/// 战斗事件处理器（静态类）
/// </summary>
public static class BattleEventHandler
{
	/// <summary>  
	/// 战斗结束确认事件（玩家点击继续后触发）  
	/// </summary>  
	public static System.Action OnBattleEnd;
	/// <summary>
	/// Fired when the player confirms the end of battle, separate from victory or defeat.
	/// </summary>
	public static void CallBattleEnd()
	{
		OnBattleEnd?.Invoke();
	}

	/// <summary>
	/// 战斗开始事件
	/// </summary>
	public static System.Action<BattleConfig> OnBattleStart;

	/// <summary>
	/// 战斗胜利事件
	/// </summary>
	public static System.Action OnBattleVictory;

	/// <summary>
	/// 战斗失败尝试事件（任一处理器返回true即拦截失败）
	/// </summary>

	public static event Func<bool> OnBattleDefeatAttempt;

	/// <summary>
	/// 战斗失败事件
	/// </summary>
	public static System.Action OnBattleDefeat;

	#region 事件调用方法
	/// <summary>
	/// 触发战斗开始事件
	/// </summary>
	public static void CallBattleStart(BattleConfig battleConfig)
	{
		OnBattleStart?.Invoke(battleConfig);
	}

	/// <summary>
	/// 触发战斗胜利事件
	/// </summary>
	public static void CallBattleVictory()
	{
		OnBattleVictory?.Invoke();
	}

	/// <summary>
	/// 触发战斗失败事件
	/// </summary>
	public static void CallBattleDefeat()
	{
		OnBattleDefeat?.Invoke();
	}

	/// <summary>
	/// Handlers run in subscription order and stop at the first one returning true, so later
	/// handlers may never run.
	/// </summary>
	public static bool CallBattleDefeatAttempt()
	{
		// With no subscribers the defeat is not intercepted.
		if (OnBattleDefeatAttempt == null) return false;

		foreach (Func<bool> handler in OnBattleDefeatAttempt.GetInvocationList())
		{
			if (handler())
			{
				Debug.Log($"[BattleEventHandler] 战斗失败被拦截");
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 每波敌人清空的时候触发波次开始

	/// </summary>
	public static event Action OnWaveStart;
	/// <summary>
	/// Listeners are invoked directly; null means no subscribers and nothing happens.
	/// </summary>
	public static void CallWaveStart()
	{
		OnWaveStart?.Invoke();
	}

	#endregion
}
