/*
 * Shows one chosen plant as a card in the bottom panel, animates it in, out and between slots, and
 * lets the player drag it. Awake caches the RectTransform, a CanvasGroup (added if missing) and
 * the parent Canvas, which every tween and the drag code use. While a drag runs, isDragging is
 * set, OnDrag moves the card under the pointer and raises OnCardDragging, and UpdatePosition only
 * records the new index; on release OnCardDragEnd is raised and the final slot is left to its
 * handler. The tweens run on unscaled time, so cards still move while Time.timeScale is 0.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using UnityEngine.EventSystems;

/// <summary>
/// 已选中植物卡片UI - 显示在底部面板，支持拖拽排序
/// </summary>
public class SelectedPlantCardUI : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Header("UI组件")]
    [SerializeField] private Image img_Icon;
    [SerializeField] private TMP_Text txt_Name;
    
    // 数据
    private PlantSO plantData;
    private RectTransform rectTransform;
    private CanvasGroup canvasGroup;
    
    // 当前位置索引（0-3）
    private int positionIndex;
    
    // 拖拽相关
    private Vector2 originalPosition;
    /// <summary>
    /// Recorded in OnBeginDrag, together with originalPosition and originalParent, before the card
    /// is lifted to the end of its sibling list.
    /// </summary>
    private int originalSiblingIndex;
    /// <summary>
    /// True from OnBeginDrag to OnEndDrag; OnDrag ignores events while it is false, and
    /// UpdatePosition skips its slide while it is true.
    /// </summary>
    private bool isDragging;
    /// <summary>
    /// Nearest Canvas up the hierarchy, found in Awake; if there is none, OnDrag leaves the card
    /// where it is but still raises OnCardDragging.
    /// </summary>
    private Canvas canvas;
    private Transform originalParent;
    
    // 事件
    public System.Action<SelectedPlantCardUI, Vector2> OnCardDragging;
    public System.Action<SelectedPlantCardUI> OnCardDragEnd;
    
    /// <summary>
    /// Drag start tweens the scale to dragScale and the alpha to dragAlpha over 0.2s, and OnEndDrag
    /// tweens both back to 1.
    /// </summary>
    [Header("拖拽设置")]
    [SerializeField] private float dragScale = 1.15f;
    [SerializeField] private float dragAlpha = 0.8f;
    
    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
        
        // The fades and the blocksRaycasts toggle need a CanvasGroup, so one is added when the
        // object lacks it.
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        
        // 获取Canvas组件
        canvas = GetComponentInParent<Canvas>();
    }
    
    /// <summary>
    /// 初始化卡片数据
    /// </summary>
    public void Initialize(PlantSO plant, int position)
    {
        // plant is read without a null check whenever img_Icon or txt_Name is assigned, so it must
        // be non-null then.
        plantData = plant;
        positionIndex = position;
        
        if (img_Icon)
        {
            img_Icon.sprite = plant.cardBG; // 使用卡片背景作为图标
        }
        
        if (txt_Name)
        {
            txt_Name.text = plant.ChineseName;
        }
    }
    
    /// <summary>
    /// 飞入动画
    /// </summary>
    public void PlayEnterAnimation(Vector3 targetPosition)
    {
        // 初始状态：在目标位置上方，透明
        rectTransform.localScale = Vector3.zero;
        canvasGroup.alpha = 0f;
        // The card starts 100 units above its slot; for a target of (0, -200) it begins at (0,
        // -100) and drops in.
        rectTransform.anchoredPosition = (Vector2)targetPosition + Vector2.up * 100f;
        
        // The fade and the two 0.5s OutBack tweens start together, and the punch is appended after
        // them at 0.5s, so the whole entry lasts 0.8s.
        Sequence seq = DOTween.Sequence().SetUpdate(true); // ✅ 强制开启 IndependentUpdate
        seq.Append(canvasGroup.DOFade(1f, 0.3f))
            .Join(rectTransform.DOAnchorPos(targetPosition, 0.5f).SetEase(Ease.OutBack))
            .Join(rectTransform.DOScale(1f, 0.5f).SetEase(Ease.OutBack))
            .Append(rectTransform.DOPunchScale(Vector3.one * 0.1f, 0.3f, 5, 0.5f));
    }
    
    /// <summary>
    /// 飞出动画
    /// </summary>
    public void PlayExitAnimation(System.Action onComplete = null)
    {
        // Rises 100 units while shrinking and fading; onComplete runs before Destroy, so the
        // callback still sees this card alive, and Destroy removes it at the end of that frame.
        Sequence seq = DOTween.Sequence().SetUpdate(true); // ✅ 强制开启 IndependentUpdate
        seq.Append(rectTransform.DOAnchorPosY(rectTransform.anchoredPosition.y + 100f, 0.4f).SetEase(Ease.InBack))
            .Join(rectTransform.DOScale(0f, 0.4f).SetEase(Ease.InBack))
            .Join(canvasGroup.DOFade(0f, 0.3f))
            .OnComplete(() =>
            {
                onComplete?.Invoke();
                Destroy(gameObject);
            });
    }
    
    /// <summary>
    /// 位置更新动画
    /// </summary>
    public void UpdatePosition(Vector3 targetPosition, int newPositionIndex)
    {
        // 如果和目标序号一样，也要更新索引（防止之前的动画没播完导致不一致）
        positionIndex = newPositionIndex;

        // The index is stored before this check, so a card reordered while dragged still reports
        // its new slot; its position is left to whoever handles the drag end.
        if (isDragging) return;

        // 平滑滑动到新位置
        rectTransform.DOAnchorPos(targetPosition, 0.4f).SetEase(Ease.OutCubic).SetUpdate(true); // ✅ 强制开启 IndependentUpdate
    }

    /// <summary>
    /// 强制更新位置（用于同步索引）
    /// </summary>
    public void ForceUpdatePosition(Vector3 targetPosition, int newPositionIndex)
    {
        // Unlike UpdatePosition this does not check isDragging, and the slide takes 0.3s instead
        // of 0.4s.
        positionIndex = newPositionIndex;
        // 使用较短的动画
        rectTransform.DOAnchorPos(targetPosition, 0.3f).SetEase(Ease.OutCubic).SetUpdate(true);
    }
    
    /// <summary>
    /// 开始拖拽
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        isDragging = true;
        // The pre-lift state is recorded first, because SetAsLastSibling below changes the sibling
        // index.
        originalPosition = rectTransform.anchoredPosition;
        originalSiblingIndex = transform.GetSiblingIndex();
        originalParent = transform.parent;
        
        // 提升层级到最前
        transform.SetAsLastSibling();
        
        // 放大和半透明效果
        DOTween.Kill(rectTransform);
        // DOTween.Kill(rectTransform) stops any slide or scale still running on the card, so an
        // unfinished UpdatePosition slide cannot pull it away from the pointer.
        rectTransform.DOScale(dragScale, 0.2f).SetEase(Ease.OutCubic).SetUpdate(true); // ✅ 强制开启 IndependentUpdate
        canvasGroup.DOFade(dragAlpha, 0.2f).SetUpdate(true); // ✅ 强制开启 IndependentUpdate
        
        // 禁用射线检测
        canvasGroup.blocksRaycasts = false;
    }
    
    /// <summary>
    /// 拖拽中
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        // Drag events that arrive without a matching OnBeginDrag are ignored.
        if (!isDragging) return;
        
        // 将屏幕坐标转换为局部坐标（考虑 Canvas 的缩放）
        if (canvas != null)
        {
            Vector2 localPoint;
            // worldCamera is null on a Screen Space - Overlay canvas, which this utility accepts.
            // The point is local to the card's parent, so it is applied as localPosition and
            // anchoredPosition then follows the parent's own anchors.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                rectTransform.parent as RectTransform,
                eventData.position,
                canvas.worldCamera,
                out localPoint
            );
            
            rectTransform.localPosition = new Vector3(localPoint.x, localPoint.y, rectTransform.localPosition.z);
        }
        
        // 通知父组件进行排序
        OnCardDragging?.Invoke(this, rectTransform.anchoredPosition);
    }
    
    /// <summary>
    /// 结束拖拽
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        isDragging = false;
        
        // 恢复正常大小和透明度
        rectTransform.DOScale(1f, 0.2f).SetEase(Ease.OutCubic).SetUpdate(true); // ✅ 强制开启 IndependentUpdate
        canvasGroup.DOFade(1f, 0.2f).SetUpdate(true); // ✅ 强制开启 IndependentUpdate
        
        // 恢复射线检测
        canvasGroup.blocksRaycasts = true;
        
        // 通知父组件拖拽结束，由父组件根据位置动画
        OnCardDragEnd?.Invoke(this);
    }
    
    /// <summary>
    /// 设置位置索引
    /// </summary>
    public void SetPositionIndex(int index)
    {
        positionIndex = index;
    }
    
    /// <summary>
    /// 获取植物数据
    /// </summary>
    public PlantSO GetPlantData()
    {
        return plantData;
    }
    
    /// <summary>
    /// 获取位置索引
    /// </summary>
    public int GetPositionIndex()
    {
        return positionIndex;
    }
    
    /// <summary>
    /// 是否正在拖拽
    /// </summary>
    public bool IsDragging()
    {
        return isDragging;
    }
    
    /// <summary>
    /// 获取RectTransform
    /// </summary>
    public RectTransform GetRectTransform()
    {
        return rectTransform;
    }
}
