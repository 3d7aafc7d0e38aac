/*
 * Makes a TMP text object react to pointer clicks. On each click it refreshes the text mesh and
 * raises the shared text-clicked event, so listeners can look up the link under the pointer. It
 * then offers the same click to each ancestor in turn, stopping at the first one that has a click
 * handler. It needs a TMP_Text on the same object, which Awake finds once.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// 专门处理 TMP 文本点击事件的组件
/// </summary>
[DisallowMultipleComponent]
public class TMPTextClickHandler :MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Set once in Awake; while it is null, OnPointerClick does nothing.
    /// </summary>
    private TMP_Text textComponent;

    private void Awake()
    {
        textComponent = GetComponent<TMP_Text>();
        if (textComponent == null)
        {
            Debug.LogError("[TMPTextClickHandler] 未找到 TMP_Text 组件！");
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (textComponent == null) return;

        // 强制更新网格信息
        textComponent.ForceMeshUpdate();

        Debug.Log($"[TMPTextClickHandler] 文本接收到点击: {gameObject.name}");

        // 先通过事件系统发出文本点击事件（方便其他监听器监听）
        EventHandler.CallTextClicked(textComponent);

        // 向上遍历父节点，尝试把 PointerClick 事件转发给父物体上的可点击处理者
        // 这能保证如果 link 处理放在父物体上（或其它不同层级），仍然能被执行
        var parent = transform.parent;
        while (parent != null)
        {
            var parentGo = parent.gameObject;
            // Execute checks only parentGo itself and returns true when a component there
            // implements IPointerClickHandler and was called. Ancestors without such a component
            // are skipped, and the first one that has one ends the walk whether or not it acted on
            // the click.
            bool handled = ExecuteEvents.Execute<IPointerClickHandler>(parentGo, eventData, ExecuteEvents.pointerClickHandler);
            Debug.Log($"[{nameof(TMPTextClickHandler)}] 向父物体 {parentGo.name} 转发点击，handled={handled}");
            if (handled)
            {
                Debug.Log($"[TMPTextClickHandler] 点击已由 {parentGo.name} 处理，停止转发。");
                return;
            }

            parent = parent.parent;
        }

        // 如果没有父物体处理，则打印说明
        Debug.Log("[TMPTextClickHandler] 未找到处理点击的父物体（或父物体未处理）。");
    }
}
