/*
 * Draws a read-only hex map of the navigation world: one non-interactive cell per grid cell, lines
 * between connected cells, a pigeon marker on the current cell, and an animated scroll that
 * centres that cell. Initialize clears everything and rebuilds from SceneNaviManager. Refresh
 * rebuilds only when the manager's config object has changed; otherwise it moves the marker,
 * updates the cell states and scrolls. Cell positions are computed once from axial coordinates
 * into rawPositions, used to place the cells and the line midpoints, and then everything is
 * shifted by the centre of the map's bounding box so the map sits in the middle of the content.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 导览Buff展示界面管理器
/// 负责生成和管理导览地图UI
/// </summary>
public class GenreBuffNaviUIManager : MonoBehaviour
{
    [HeaderAttribute("UI容器")]
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private RectTransform contentContainer;

    [HeaderAttribute("预制体")]
    [SerializeField] private GameObject cellUIPrefab;
    [SerializeField] private GameObject connectionLinePrefab;

    [HeaderAttribute("鸽子图标")]
    [SerializeField] private GameObject pigeonIcon;
    [SerializeField] private RectTransform pigeonIconRect;

    [HeaderAttribute("六边形布局配置")]
    [SerializeField] private float hexWidth = 220f;            // 六边形宽度（边到边）
    [SerializeField] private float hexHeight = 220f;           // 六边形高度（顶点到顶点）
    /// <summary>
    /// The horizontal and vertical spacing are the step sizes used by AxialToPixel.
    /// </summary>
    [SerializeField] private float hexHorizontalSpacing = 250f;  // 水平间距
    [SerializeField] private float hexVerticalSpacing = 216f;    // 垂直间距

    [HeaderAttribute("连接线配置")]
    [SerializeField] private Color connectionLineColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    [SerializeField] private float connectionLineWidth = 3f;

    [HeaderAttribute("滚动配置")]
    [SerializeField] private float scrollDuration = 0.3f;
    [SerializeField] private Ease scrollEase = Ease.OutQuad;

    /// <summary>
    /// Keyed by the cell's axial coordinate from GetCoordinate. A later cell with the same
    /// coordinate replaces an earlier one.
    /// </summary>
    private Dictionary<Vector2Int, SceneNaviCellUI> cellUIDict = new Dictionary<Vector2Int, SceneNaviCellUI>();
    private List<GameObject> connectionLines = new List<GameObject>();
    /// <summary>
    /// Refresh compares this reference with the manager's config to decide whether a full rebuild
    /// is needed.
    /// </summary>
    private SceneNaviWorldConfig currentConfig;
    
    // 存储原始计算的位置（未经调整的中心化前位置）
    private Dictionary<Vector2Int, Vector2> rawPositions = new Dictionary<Vector2Int, Vector2>();

    /// <summary>
    /// 初始化界面
    /// </summary>
    public void Initialize()
    {
        // 清理现有UI
        ClearUI();

        // The old UI is cleared before this check, so a missing manager leaves the map empty.
        SceneNaviManager naviManager = SceneNaviManager.Instance;
        if (naviManager == null)
        {
            Debug.LogWarning("[GenreBuffNaviUIManager] SceneNaviManager.Instance 为空");
            return;
        }

        // 生成世界地图UI
        GenerateWorldUI(naviManager.worldConfig, naviManager.currentCell);
    }

    /// <summary>
    /// 刷新界面
    /// </summary>
    public void Refresh()
    {
        SceneNaviManager naviManager = SceneNaviManager.Instance;
        // The comparison is by reference, so a different config object always causes a full
        // rebuild, even if its contents are equal.
        if (naviManager == null || currentConfig != naviManager.worldConfig)
        {
            Initialize();
            return;
        }

        // 更新鸽子位置
        UpdatePigeonPosition(naviManager.currentCell);

        // 更新所有格子状态
        UpdateAllCellStates();

        // 滚动到当前位置
        ScrollToCell(naviManager.currentCell);
    }

    /// <summary>
    /// 生成世界地图UI
    /// </summary>
    private void GenerateWorldUI(SceneNaviWorldConfig config, SceneNaviGridCell currentCell)
    {
        // With no config the map stays empty and currentConfig keeps its previous value.
        if (config == null)
        {
            return;
        }

        currentConfig = config;

        // 设置容器锚点为中心，确保所有元素相对于容器中心定位
        contentContainer.anchorMin = new Vector2(0.5f, 0.5f);
        contentContainer.anchorMax = new Vector2(0.5f, 0.5f);
        contentContainer.pivot = new Vector2(0.5f, 0.5f);
        contentContainer.anchoredPosition = Vector2.zero;

        // 生成格子UI
        GenerateCellUIs(config);

        // 生成连接线
        GenerateConnectionLines(config);

        // 调整Content大小并重新计算布局
        AdjustContentSizeAndCenter();

        // 生成鸽子图标
        if (pigeonIcon != null)
        {
            // Last sibling draws the marker above the cells and lines; the lines are moved to the
            // front of the list, so they draw behind everything.
            pigeonIcon.transform.SetAsLastSibling();
            pigeonIcon.SetActive(true);
        }

        // 更新到当前位置
        if (currentCell != null)
        {
            // This runs after centring, so the marker copies the cells' final positions.
            UpdatePigeonPosition(currentCell);
            UpdateAllCellStates();
            ScrollToCell(currentCell);
        }

        Debug.Log($"[GenreBuffNaviUIManager] 导览界面初始化完成，格子数量: {cellUIDict.Count}");
    }

    /// <summary>
    /// 清理UI
    /// </summary>
    private void ClearUI()
    {
        // 清理连接线
        foreach (GameObject line in connectionLines)
        {
            if (line != null)
            {
                Destroy(line);
            }
        }
        connectionLines.Clear();

        // 清理格子UI
        foreach (var kvp in cellUIDict)
        {
            if (kvp.Value != null)
            {
                Destroy(kvp.Value.gameObject);
            }
        }
        cellUIDict.Clear();
        
        // 清理原始位置数据
        rawPositions.Clear();
    }

    /// <summary>
    /// 生成格子UI
    /// </summary>
    private void GenerateCellUIs(SceneNaviWorldConfig config)
    {
        // 清除上次计算的原始位置
        rawPositions.Clear();
        
        // 第一步：计算所有格子的原始位置（相对于世界坐标的原点）
        foreach (var cell in config.gridCells)
        {
            // For example, q 1 and r 2 with the default spacing give (500, -432).
            Vector2 rawPixelPos = AxialToPixel(cell.q, cell.r);
            rawPositions[cell.GetCoordinate()] = rawPixelPos;
        }
        
        // 第二步：生成UI元素，使用原始位置
        foreach (var cell in config.gridCells)
        {
            // One object is created per grid cell. Objects without a SceneNaviCellUI component are
            // neither positioned nor tracked.
            GameObject cellObj = Instantiate(cellUIPrefab, contentContainer);
            SceneNaviCellUI cellUI = cellObj.GetComponent<SceneNaviCellUI>();

            if (cellUI != null)
            {
                // 设置格子位置
                RectTransform rect = cellObj.GetComponent<RectTransform>();
                Vector2 rawPixelPos = rawPositions[cell.GetCoordinate()];
                rect.anchoredPosition = rawPixelPos;
                rect.localScale = Vector3.one;
                
                // 先初始化格子UI（这会调用SetInteractable根据transitionType设置interactable）
                cellUI.Initialize(cell, null);
                
                // 然后禁用交互（确保不能点击）
                cellUI.SetInteractable(false);
                // Only cells stored here are moved by centring, so an untracked object stays at
                // its spawn position.
                cellUIDict[cell.GetCoordinate()] = cellUI;
            }
        }
    }

    /// <summary>
    /// 生成连接线
    /// </summary>
    private void GenerateConnectionLines(SceneNaviWorldConfig config)
    {
        // Undirected keys, so that a connection listed from both ends is drawn as one line.
        HashSet<string> drawnConnections = new HashSet<string>();

        foreach (var cell in config.gridCells)
        {
            // 使用原始位置
            if (!rawPositions.TryGetValue(cell.GetCoordinate(), out Vector2 startPos))
            {
                continue;
            }

            foreach (var connectedCoord in cell.connectedCells)
            {
                // The key is recorded before the neighbour is looked up, so a missing neighbour is
                // skipped once and never retried.
                string connectionKey = GetConnectionKey(cell.q, cell.r, connectedCoord.x, connectedCoord.y);

                if (drawnConnections.Contains(connectionKey))
                {
                    continue;
                }

                drawnConnections.Add(connectionKey);

                // A neighbour that is not in the config produces no line.
                SceneNaviGridCell connectedCell = config.GetCell(connectedCoord.x, connectedCoord.y);

                // 使用原始位置
                if (connectedCell != null && rawPositions.TryGetValue(connectedCell.GetCoordinate(), out Vector2 endPos))
                {
                    DrawConnectionLine(startPos, endPos);
                }
            }
        }
    }

    /// <summary>
    /// 绘制连接线
    /// </summary>
    private void DrawConnectionLine(Vector2 start, Vector2 end)
    {
        GameObject lineObj = Instantiate(connectionLinePrefab, contentContainer);
        // First sibling puts the line behind every cell already in the container.
        lineObj.transform.SetAsFirstSibling();

        RectTransform lineRect = lineObj.GetComponent<RectTransform>();
        Image lineImage = lineObj.GetComponent<Image>();

        if (lineImage != null)
        {
            lineImage.color = connectionLineColor;
        }

        // For example, from (0,0) to (250,-216) the distance is about 330.4 and the angle about
        // -40.8 degrees.
        Vector2 direction = end - start;
        float distance = direction.magnitude;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

        // The line is placed at the midpoint and stretched to the distance; it covers both ends
        // when the prefab's pivot is at its centre.
        lineRect.anchoredPosition = (start + end) / 2f;
        lineRect.sizeDelta = new Vector2(distance, connectionLineWidth);
        lineRect.rotation = Quaternion.Euler(0, 0, angle);

        // Tracked so that centring can shift the line and ClearUI can destroy it.
        connectionLines.Add(lineObj);
    }

    /// <summary>
    /// 调整Content大小并将所有元素居中
    /// </summary>
    private void AdjustContentSizeAndCenter()
    {
        // With no cells there are no bounds, and the content keeps its previous size.
        if (cellUIDict.Count == 0)
        {
            return;
        }

        // 计算所有格子的边界（使用原始位置）
        float minX = float.MaxValue, maxX = float.MinValue;
        float minY = float.MaxValue, maxY = float.MinValue;

        foreach (var rawPos in rawPositions.Values)
        {
            minX = Mathf.Min(minX, rawPos.x - hexWidth / 2f);
            maxX = Mathf.Max(maxX, rawPos.x + hexWidth / 2f);
            minY = Mathf.Min(minY, rawPos.y - hexHeight / 2f);
            maxY = Mathf.Max(maxY, rawPos.y + hexHeight / 2f);
        }

        // 获取viewport大小
        Vector2 viewportSize = scrollRect.viewport.rect.size;
        
        // 设置content大小为格子占用区域，确保足够大以支持滚动
        float padding = 100f;
        float contentWidth = maxX - minX + padding;
        float contentHeight = maxY - minY + padding;
        
        // 如果计算出的大小小于viewport，取viewport大小
        contentWidth = Mathf.Max(contentWidth, viewportSize.x);
        contentHeight = Mathf.Max(contentHeight, viewportSize.y);
        
        contentContainer.sizeDelta = new Vector2(contentWidth, contentHeight);

        // 计算中心偏移量（将所有元素的中心移到容器中心）
        Vector2 rawCenter = new Vector2((minX + maxX) / 2f, (minY + maxY) / 2f);

        // 调整所有格子的位置
        foreach (var kvp in cellUIDict)
        {
            RectTransform cellRect = kvp.Value.GetComponent<RectTransform>();
            if (rawPositions.TryGetValue(kvp.Key, out Vector2 rawPos))
            {
                // 调整后的位置 = 原始位置 - 中心偏移量
                Vector2 adjustedPos = rawPos - rawCenter;
                cellRect.anchoredPosition = adjustedPos;
            }
        }

        // 调整所有连接线的位置
        foreach (var lineObj in connectionLines)
        {
            RectTransform lineRect = lineObj.GetComponent<RectTransform>();
            // The lines were placed at raw midpoints, so the same shift keeps them between their
            // cells.
            lineRect.anchoredPosition -= rawCenter;
        }
    }

    /// <summary>
    /// 滚动到指定格子
    /// </summary>
    private void ScrollToCell(SceneNaviGridCell cell)
    {
        if (cell == null || !cellUIDict.ContainsKey(cell.GetCoordinate()))
        {
            return;
        }

        // The canvases are rebuilt first so the viewport rect and the content size read below are
        // current.
        Canvas.ForceUpdateCanvases();

        // 强制完成当前的滚动动画
        scrollRect.DOKill(true);

        // 获取指定格子的位置
        Vector2 cellPos = cellUIDict[cell.GetCoordinate()].GetComponent<RectTransform>().anchoredPosition;
        
        // 获取content与viewport大小
        Vector2 contentSize = contentContainer.sizeDelta;
        Vector2 viewportSize = scrollRect.viewport.rect.size;
        
        // 计算需要滚动的归一化位置
        // 由于anchor是(0.5, 0.5)，content的左下角在局部坐标(-contentWidth/2, -contentHeight/2)
        // 需要将格子移到viewport中心
        float normalizedX, normalizedY;
        
        // Content no wider than the viewport cannot scroll, so the value is left at the middle.
        if (contentSize.x <= viewportSize.x)
        {
            normalizedX = 0.5f;
        }
        else
        {
            // 计算格子在viewport中的偏移
            // 先计算格子在content中的本地位置（相对于content左下角）
            float localX = cellPos.x - (-contentSize.x / 2f);
            // 然后减去viewport宽度的一半，使格子居中
            normalizedX = Mathf.Clamp01((localX - viewportSize.x / 2f) / (contentSize.x - viewportSize.x));
        }
        
        if (contentSize.y <= viewportSize.y)
        {
            normalizedY = 0.5f;
        }
        else
        {
            // 计算格子在viewport中的偏移
            // 先计算格子在content中的本地位置（相对于content左下角）
            float localY = cellPos.y - (-contentSize.y / 2f);
            // 然后减去viewport高度的一半，使格子居中
            normalizedY = Mathf.Clamp01((localY - viewportSize.y / 2f) / (contentSize.y - viewportSize.y));
        }

        // 使用 DOTween 过渡到中心格子位置
        if (scrollRect.horizontal)
        {
            scrollRect.DOHorizontalNormalizedPos(normalizedX, scrollDuration)
                .SetEase(scrollEase)
                .SetUpdate(true);
        }

        if (scrollRect.vertical)
        {
            scrollRect.DOVerticalNormalizedPos(normalizedY, scrollDuration)
                .SetEase(scrollEase)
                .SetUpdate(true);
        }
    }

    /// <summary>
    /// 更新鸽子位置
    /// </summary>
    private void UpdatePigeonPosition(SceneNaviGridCell cell)
    {
        // A current cell that is not on the map leaves the marker where it was.
        if (pigeonIconRect == null || cell == null || !cellUIDict.ContainsKey(cell.GetCoordinate()))
        {
            return;
        }

        RectTransform cellRect = cellUIDict[cell.GetCoordinate()].GetComponent<RectTransform>();
        // The marker copies the cell's anchoredPosition, so it sits on the cell when it shares the
        // cells' parent and anchors.
        pigeonIconRect.anchoredPosition = cellRect.anchoredPosition;
        pigeonIconRect.localScale = Vector3.one;
    }

    /// <summary>
    /// 更新所有格子状态
    /// </summary>
    private void UpdateAllCellStates()
    {
        foreach (var kvp in cellUIDict)
        {
            // The state logic lives in SceneNaviCellUI. Every cell is updated, not only the
            // current one.
            kvp.Value.UpdateState();
        }
    }

    /// <summary>
    /// 轴坐标转像素坐标
    /// x = hexHorizontalSpacing * (q + r * 0.5)
    /// y = -hexVerticalSpacing * r
    /// </summary>
    private Vector2 AxialToPixel(int q, int r)
    {
        // Each row shifts by half a step. q 0 with r 1 gives x 125, and q 0 with r 2 gives x 250.
        float x = hexHorizontalSpacing * (q + r * 0.5f);
        // y is negated on return, so a larger r moves the cell down the screen.
        float y = hexVerticalSpacing * r;
        return new Vector2(x, -y);
    }

    /// <summary>
    /// 获取连接键
    /// </summary>
    private string GetConnectionKey(int q1, int r1, int q2, int r2)
    {
        // Ends are ordered by q, then by r, so both directions give the same key.
        bool firstIsMin = q1 < q2 || (q1 == q2 && r1 <= r2);
        // For example, (2,1) and (0,3) become the key "0,3-2,1", the same key as in the other
        // direction.
        int minQ = firstIsMin ? q1 : q2;
        int minR = firstIsMin ? r1 : r2;
        int maxQ = firstIsMin ? q2 : q1;
        int maxR = firstIsMin ? r2 : r1;

        return $"{minQ},{minR}-{maxQ},{maxR}";
    }
}
