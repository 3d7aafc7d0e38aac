/*
 * Turns a click on a UI rectangle into a click-to-move request for the player. Awake caches the
 * RectTransform, Image and parent Canvas, and borrows the canvas camera when the canvas is not an
 * overlay and no camera is assigned. OnPointerClick checks the saved setting and mouse button,
 * converts the screen point to a world point, matches the player's Z and forwards the result to
 * PlayerMovement.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class ClickToMoveImage : MonoBehaviour,
	IPointerClickHandler

{
	[Tooltip("是否只使用左键触发")] public bool leftMouseOnly = true;
	public bool requireHitOnThisImage = true;
	public Camera uiCamera; 

	private RectTransform rectTransform;
	private Canvas parentCanvas;
	private UnityEngine.UI.Image imageComponent;

	/// <summary>
	/// Mirrors the player's click-move state, and is false when no PlayerMovement instance exists.
	/// </summary>
	public bool IsClickMoving
	{
		get
		{
			return PlayerMovement.Instance != null && PlayerMovement.Instance.IsClickMoving();
		}
	}

	void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
		imageComponent = GetComponent<UnityEngine.UI.Image>();
		parentCanvas = GetComponentInParent<Canvas>();
        
        // 如果是Overlay模式的Canvas，uiCamera应该为null，这样ScreenPointToWorldPointInRectangle才能正确计算
        // 但如果为了保险，可以自动获取worldCamera，ScreenPointToWorldPointInRectangle会优先使用worldCamera
        if (uiCamera == null && parentCanvas != null && parentCanvas.renderMode != RenderMode.ScreenSpaceOverlay)
        {
            uiCamera = parentCanvas.worldCamera;
        }
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// 检查系统设置是否允许点击移动
		if (SaveSystem.Instance == null || SaveSystem.Instance.playerSettings == null)
		{
			return;
		}
		
		if (SaveSystem.Instance.playerSettings.enableClickToMove == false)
		{
			return;
		}
		
		if (leftMouseOnly && eventData.button != PointerEventData.InputButton.Left)
		{
			return;
		}

		if (requireHitOnThisImage && imageComponent != null && !imageComponent.raycastTarget)
		{
			// 如果要求命中本Image且Image不参与射线检测，忽略
			return;
		}

		// 获取世界坐标，优先使用传入的uiCamera
		Vector3 targetWorldPos;
        
        // 方法1: 使用 RectTransformUtility
        // 这种方法是最标准的转换方式
		if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(
			rectTransform, 
			eventData.position, 
			uiCamera, 
			out targetWorldPos))
		{
            // 方法2: 如果方法1失败（通常是因为uiCamera为null但渲染模式不是overlay，或者相机设置不对），
            // 尝试使用ScreenPointToRay手动投射
            
            Camera activeCamera = uiCamera != null ? uiCamera : Camera.main;
            // Fallback path: uses uiCamera, else Camera.main, projecting the click to a point just
            // past the near clip plane; with neither camera the click is dropped.
            if (activeCamera != null)
            {
                // 确保Z轴距离大于相机近裁剪面
                Vector3 screenPos = new Vector3(eventData.position.x, eventData.position.y, activeCamera.nearClipPlane + 0.01f);
                targetWorldPos = activeCamera.ScreenToWorldPoint(screenPos);
            }
            else
            {
                // 如果都失败了（极端情况），忽略本次点击
                return;
            }
		}

		if (PlayerMovement.Instance == null)
		{
			Debug.LogWarning("[ClickToMoveImage] 找不到 PlayerMovement.Instance，无法请求点击移动。");
			return;
		}

		// 保持Z为玩家当前Z，避免2D中z偏移造成视角偏差
		var playerObject = PlayerMovement.Instance.playerObject;
		if (playerObject == null)
		{
			Debug.LogWarning("[ClickToMoveImage] PlayerMovement.Instance.playerObject 为 null。");
			return;
		}

		Vector3 adjusted = targetWorldPos;
		// Only X and Y come from the click; Z is replaced so the move target lies in the player's
		// plane.
		adjusted.z = playerObject.transform.position.z;

		PlayerMovement.Instance.RequestClickMove(adjusted);
	}
}
