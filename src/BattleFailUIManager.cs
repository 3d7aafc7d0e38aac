using UnityEngine;
using UnityEngine.UI;

public class BattleFailUIManager : MonoBehaviour
{
	[Header("UI组件")]
	[SerializeField] private Image confirmButton;

	// Start is called once before the first execution of Update after the MonoBehaviour is created
	void Start()
	{
		if (confirmButton != null)
		{
			// The Button is added at runtime, so the Image object must not already carry one or
			// this adds a second.
			confirmButton.gameObject.AddComponent<Button>().onClick.AddListener(OnConfirmFail);
		}
		else
		{
			Debug.LogError($"[BattleFailUIManager] 确认按钮未配置！");
		}

	}

	private void OnConfirmFail()
	{
		Debug.Log("[BattleFailUIManager] 玩家确认失败，开始结算");
        // The fail scene is closed before settlement, so settlement runs even if this UI is gone.
        Singleton<SceneLayerManager>.Instance.CloseScene(PrefabSceneType.BattleFail);
        // 关闭UI
        

		// 调用GameProgressManager处理失败
		if (GameProgressManager.Instance != null)
		{
			// Settlement is skipped, with only an error log, when the manager is missing.
			GameProgressManager.Instance.OnBattleFail();
		}
		else
		{
			Debug.LogError("[BattleFailUIManager] GameProgressManager 未找到！");
		}
	}
}
