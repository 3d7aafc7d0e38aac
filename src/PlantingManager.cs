/*
 * Manages a row-and-column planting grid: it turns mouse positions into cell indices, places
 * pooled plant objects into empty cells from a selected seed card, and lets the player move a
 * placed plant by clicking it and then a target cell, which either moves it into an empty cell or
 * trades places with the plant there. Update picks one input mode per frame: planting while a card
 * or plant data is selected, swapping otherwise, and entering planting mode cancels a pending
 * swap. The gridCells array and the objectToCell map are updated together by each placement, move,
 * swap and removal, while activePlants tracks Plant components placed through PlantAtCell. It also
 * spawns pooled zombies at a cell or at a row's spawn point without recording them in the grid.
 * Start must run before input is handled, since it builds the grid and the highlight object that
 * swap selection uses.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Scene-wide manager reached through the Singleton base; all grid and swap state lives on this one
/// instance.
/// </summary>
public class PlantingManager : Singleton<PlantingManager>
{
    /// <summary>
    /// Reverse lookup from a placed object to the cell holding it; each placement, move, swap and
    /// removal updates it together with the cell's plantedObject.
    /// </summary>
    private Dictionary<GameObject, GridCell> objectToCell = new Dictionary<GameObject, GridCell>();
    /// <summary>
    /// Only Plant components placed by PlantAtCell are added, and RemoveFromCell or a full clear
    /// takes them out.
    /// </summary>
    private readonly List<Plant> activePlants = new List<Plant>();

    public PVZSceneConfig sceneConfig;
    public SpriteRenderer plantOnMouseDisplay;
    public SpriteRenderer plantPreviewRenderer;
    public PlantSO nowPlantData;
    /// <summary>
    /// Indexed [row, column] and sized from the counts of sceneConfig.rows and sceneConfig.columns
    /// in InitializeGrid; stays null when there is no scene config.
    /// </summary>
    private GridCell[,] gridCells;
    /// <summary>
    /// The card currently chosen for planting; while it is non-null Update routes input to planting
    /// instead of swapping.
    /// </summary>
    private SeedCard _selectedCardSeed;

    #region 换位状态变量

    [Header("点击换位设置")]
    public bool allowSwapGhost = false; // 是否允许虚影状态的植物换位

    [Header("换位视觉效果")]
    public Color previewCellColorValid = new Color(0f, 1f, 0f, 0.3f);
    public Color previewCellColorSwap = new Color(1f, 1f, 0f, 0.3f);
    public Color previewCellColorInvalid = new Color(1f, 0f, 0f, 0.3f);
    public float previewPulseScale = 0.1f;

    // 换位选择状态
    [SerializeField] private bool isSelectingSwap = false;
    /// <summary>
    /// Set by the first click of a swap and cleared by CleanupSwapState; while isSelectingSwap is
    /// true, selectedRow and selectedCol hold its cell.
    /// </summary>
    [SerializeField] private Plant selectedPlant = null;
    /// <summary>
    /// -1 means no plant is selected.
    /// </summary>
    private int selectedRow = -1;
    private int selectedCol = -1;

    // 选中植物的视觉缓存
    private SpriteRendererGroup selectedSpriteGroup;
    /// <summary>
    /// Alpha and sorting order the selected plant had before selection, restored by
    /// ResetSelectedVisual; CleanupSwapState resets them to 1 and 0.
    /// </summary>
    private float originalAlpha = 1f;
    private int originalSortingOrder = 0;
    
    // 预览对象
    private GameObject sourceHighlightObject;
    /// <summary>
    /// Renderer of the cell highlight built once in InitializePreviewObjects and reused for every
    /// swap selection.
    /// </summary>
    private SpriteRenderer sourceHighlightRenderer;

    #endregion

    [SerializeField,Header("音效")]
    private AudioClip plantingAudio;

    /// <summary>
    /// A read-only view over the live list, so it reflects later additions and removals;
    /// GetAllActivePlants returns a copy instead.
    /// </summary>
    public IReadOnlyList<Plant> ActivePlants => activePlants.AsReadOnly();

    /// <summary>
    /// The grid is built first because every cell query indexes gridCells; both cursor sprites
    /// start hidden until a card is chosen.
    /// </summary>
    void Start()
    {
        InitializeGrid();
        nowPlantData = null;
        plantOnMouseDisplay.gameObject.SetActive(false);
        plantPreviewRenderer.gameObject.SetActive(false);
        
        // 初始化预览对象
        InitializePreviewObjects();
    }

    /// <summary>
    /// Either selection source alone keeps the planting branch active, and a pending swap is
    /// dropped once a card is chosen so planting and swapping do not overlap.
    /// </summary>
    void Update()
    {
        // 如果正在选种子卡，则处理种植逻辑
        if (_selectedCardSeed != null || nowPlantData != null)
        {
            if (isSelectingSwap)
            {
                CancelSwapSelection(); // 选种植卡时取消换位
            }
            HandlePlantingInput();
        }
        else
        {
            // 否则处理换位点击
            HandleSwapClickInput();
        }
    }

    /// <summary>
    /// 植物种植输入处理
    /// </summary>
    private void HandlePlantingInput()
    {
        // The card can be null while nowPlantData is still set; in that case both cursor sprites
        // are hidden and no click is processed.
        if (_selectedCardSeed == null)
        {
            plantOnMouseDisplay.gameObject.SetActive(false);
            plantPreviewRenderer.gameObject.SetActive(false);
            return;
        }

        Vector2 mousePosition = Input.mousePosition;
        // Assigning to a Vector2 drops the z value, so later rectangle and distance tests work in
        // the x-y plane only.
        Vector2 worldPosition = Camera.main.ScreenToWorldPoint(mousePosition);

        plantOnMouseDisplay.transform.position = worldPosition;

        // The cursor sprite still follows the mouse over UI, but preview, cancel and planting
        // clicks are skipped so clicks on UI elements do not reach the grid.
        if (EventSystem.current.IsPointerOverGameObject()) return;

        if (plantPreviewRenderer != null)
        {
            plantPreviewRenderer.transform.position = worldPosition;

            // The preview snaps to the cell center only for a valid empty cell; over an occupied
            // cell or off the grid it is hidden.
            if (TryGetCellFromWorldPosition(worldPosition, out int previewRow, out int previewColumn))
            {
                if (!IsCellOccupied(previewRow, previewColumn))
                {
                    Vector2 cellPos = sceneConfig.GetCellPosition(previewRow, previewColumn);
                    plantPreviewRenderer.transform.position = new Vector3(cellPos.x, cellPos.y, 0f);
                    
                    // The sprite is reassigned only when it differs, avoiding a write every frame.
                    if (nowPlantData != null && plantPreviewRenderer.sprite != nowPlantData.Icon)
                    {
                        plantPreviewRenderer.sprite = nowPlantData.Icon;
                    }
                    plantPreviewRenderer.gameObject.SetActive(true);
                }
                else
                {
                    plantPreviewRenderer.gameObject.SetActive(false);
                }
            }
            else
            {
                plantPreviewRenderer.gameObject.SetActive(false);
            }
        }

        // Checked before the planting click, so a left click inside cancelRect cancels even if it
        // also lands on a cell.
        if (Input.GetMouseButtonDown(1) || (Input.GetMouseButtonDown(0) && sceneConfig.cancelRect.Contains(worldPosition)))
        {
            if (_selectedCardSeed != null)
            {
                _selectedCardSeed.Deselect(); 
                _selectedCardSeed = null;
            }
            nowPlantData = null;
            
            if (plantOnMouseDisplay != null)
                plantOnMouseDisplay.gameObject.SetActive(false);
            if (plantPreviewRenderer != null)
                plantPreviewRenderer.gameObject.SetActive(false);
            return;
        }

        // TryPlant does nothing on an occupied cell and keeps the card selected if placement
        // fails.
        if (Input.GetMouseButtonDown(0) && TryGetCellFromWorldPosition(worldPosition, out int row, out int column))
        {
            TryPlant(row, column);
        }
    }

    #region 换位点击系统

    /// <summary>
    /// 处理换位点击输入
    /// </summary>
    private void HandleSwapClickInput()
    {
        // 右键点击取消换位
        if (Input.GetMouseButtonDown(1))
        {
            // Right click drops the pending selection; CancelSwapSelection returns at once when
            // there is none.
            CancelSwapSelection();
            return;
        }

        if (!Input.GetMouseButtonDown(0)) return;
        if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()) return;

        Vector2 worldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        // 左键点击
        if (TryGetCellFromWorldPosition(worldPosition, out int clickedRow, out int clickedCol))
        {
            // Two-click flow: the first click on a grid cell selects a plant, the second chooses
            // the destination; a click off the grid cancels.
            if (!isSelectingSwap)
            {
                // 第一次点击：选中植物
                TrySelectPlantForSwap(clickedRow, clickedCol);
            }
            else
            {
                // 第二次点击：确认换位
                TryConfirmSwap(clickedRow, clickedCol, worldPosition);
            }
        }
        else
        {
            // 点击空白处取消选择
            CancelSwapSelection();
        }
    }

    /// <summary>
    /// 尝试选中植物准备换位
    /// </summary>
    private void TrySelectPlantForSwap(int row, int col)
    {
        // Empty cells, objects without a Plant, or ghost plants while allowSwapGhost is off leave
        // no selection, so the next click is treated as a first click again.
        GameObject plantObj = GetPlantAtCell(row, col);
        if (plantObj == null) return;

        Plant plant = plantObj.GetComponent<Plant>();
        if (plant == null) return;

        // 虚影判定
        if (plant.IsGhost && !allowSwapGhost)
        {
            Debug.Log($"虚影状态的 {plant.ChineseName} 不允许换位");
            return;
        }

        // 开始换位选择
        isSelectingSwap = true;
        // Source indices are stored so SwapPlantToCell can later check the plant is still in that
        // cell.
        selectedPlant = plant;
        selectedRow = row;
        selectedCol = col;

        // 缓存并修改选中植物视觉
        selectedSpriteGroup = plant.SpriteRendererGroup;
        // Alpha is cached before fading to 0.7 so ResetSelectedVisual can restore the exact
        // earlier value.
        if (selectedSpriteGroup != null)
        {
            originalAlpha = selectedSpriteGroup.Alpha;
            selectedSpriteGroup.SetAlpha(0.7f, false, 0.3f);
        }

        // 提升排序层级
        if (plant.SortingGroup != null)
        {
            // Order 1000 draws the selected plant above the others; the old value is cached for
            // restoration.
            originalSortingOrder = plant.SortingGroup.sortingOrder;
            plant.SortingGroup.sortingOrder = 1000;
        }

        // 显示换位格子预览
        ShowSourceHighlight(row, col);

        Debug.Log($"选中植物: {plant.ChineseName} ({row},{col})，请点击目标格子");
    }

    /// <summary>
    /// 尝试确认换位
    /// </summary>
    private void TryConfirmSwap(int targetRow, int targetCol, Vector2 worldPos)
    {
        // Clicking the selected plant's own cell again cancels instead of swapping.
        if (targetRow == selectedRow && targetCol == selectedCol)
        {
            CancelSwapSelection();
            return;
        }

        // 目标格子验证
        GameObject targetObj = GetPlantAtCell(targetRow, targetCol);
        // Only a ghost target blocks the move; an empty target or a non-ghost plant passes on to
        // SwapPlantToCell.
        if (targetObj != null)
        {
            Plant targetPlant = targetObj.GetComponent<Plant>();
            if (targetPlant != null && targetPlant.IsGhost && !allowSwapGhost)
            {
                Debug.Log($"目标格子植物 {targetPlant.ChineseName} 是虚影，不允许换位");
                CancelSwapSelection();
                return;
            }
        }
        // 还原选中植物视觉
        ResetSelectedVisual();

        // 执行换位
        bool success = SwapPlantToCell(selectedPlant, selectedRow, selectedCol, targetRow, targetCol);

        if (success)
        {
            // The effect is centered at the raw column x and row y of the target, the same point
            // the plant is moved to.
            Vector2 cellPos = new Vector2(
                sceneConfig.columns[targetCol].x,
                sceneConfig.rows[targetRow].y
            );
            SpawnSwapSuccessEffect(cellPos);
        }
        else
        {
            Debug.LogWarning("换位失败");
        }

        // CleanupSwapState clears the cached alpha and sort order, which is why
        // ResetSelectedVisual runs before the swap above; cleanup runs whether the swap succeeded
        // or not.
        CleanupSwapState();
    }

    /// <summary>
    /// 取消换位选择
    /// </summary>
    private void CancelSwapSelection()
    {
        // With no selection this does nothing, so callers can invoke it without checking first.
        if (!isSelectingSwap) return;

        ResetSelectedVisual();

        if (selectedPlant != null && selectedPlant.transform != null)
        {
            // DOKill stops running tweens on the transform before a short punch-scale feedback,
            // which runs on unscaled time through SetUpdate(true).
            selectedPlant.transform.DOKill();
            selectedPlant.transform.DOPunchScale(Vector3.one * 0.05f, 0.2f, 1, 1f).SetUpdate(true);
        }

        CleanupSwapState();
        Debug.Log("换位已取消");
    }

    /// <summary>
    /// 还原选中植物视觉
    /// </summary>
    private void ResetSelectedVisual()
    {
        // Restores alpha and sort order from the cache; the null checks cover plants lacking a
        // sprite group or sorting group.
        if (selectedSpriteGroup != null)
        {
            selectedSpriteGroup.SetAlpha(originalAlpha, false, 0.3f);
        }
        if (selectedPlant != null && selectedPlant.SortingGroup != null)
        {
            selectedPlant.SortingGroup.sortingOrder = originalSortingOrder;
        }
    }

    /// <summary>
    /// 重置换位状态
    /// </summary>
    private void CleanupSwapState()
    {
        // Returns every swap field to its no-selection value and hides the highlight; it does not
        // restore visuals, so callers that need that call ResetSelectedVisual first.
        isSelectingSwap = false;
        selectedPlant = null;
        selectedRow = -1;
        selectedCol = -1;
        selectedSpriteGroup = null;
        originalAlpha = 1f;
        originalSortingOrder = 0;

        HideSourceHighlight();
    }

    /// <summary>
    /// 执行植物换位
    /// </summary>
    private bool SwapPlantToCell(Plant plant, int fromRow, int fromCol, int toRow, int toCol)
    {
        // Fails if the plant is gone, either index is off-grid, or the source cell no longer holds
        // this plant, for example after it was removed between the two clicks.
        if (plant == null) return false;
        if (!IsValidCell(fromRow, fromCol) || !IsValidCell(toRow, toCol)) return false;

        GridCell fromCell = gridCells[fromRow, fromCol];
        GridCell toCell = gridCells[toRow, toCol];
        if (fromCell.plantedObject != plant.gameObject) return false;

        GameObject targetObj = toCell.plantedObject;

        // An empty target means a one-way move; otherwise both plants trade cells, provided the
        // occupant has a Plant component.
        if (targetObj == null)
        {
            return MovePlantToEmptyCell(plant, fromRow, fromCol, toRow, toCol);
        }
        else
        {
            Plant targetPlant = targetObj.GetComponent<Plant>();
            if (targetPlant == null) return false;
            return SwapTwoPlants(plant, fromRow, fromCol, targetPlant, toRow, toCol);
        }
    }

    /// <summary>
    /// 移动到空格子（动画平滑移动）
    /// </summary>
    private bool MovePlantToEmptyCell(Plant plant, int fromRow, int fromCol, int toRow, int toCol)
    {
        // Grid bookkeeping changes before the animation starts, so cell queries see the new cell
        // at once while the plant is still sliding for 0.15 s.
        GridCell fromCell = gridCells[fromRow, fromCol];
        GridCell toCell = gridCells[toRow, toCol];

        fromCell.plantedObject = null;
        toCell.plantedObject = plant.gameObject;
        objectToCell[plant.gameObject] = toCell;
        // Tells the plant its new row and column.
        plant.InitializeGrid(toRow, toCol);

        Vector3 targetPos = new Vector3(
            sceneConfig.columns[toCol].x,
            sceneConfig.rows[toRow].y,
            0f
        );

        // 更新偏移系统坐标
        CustomPosition plantPos = plant.OffsetSystem();
        // The offset-system position is set to the target as well as tweening the transform toward
        // it.
        if (plantPos != null)
        {
            plantPos.Position = targetPos;
        }

        // 平滑移动动画
        plant.transform.DOKill();
        // DOKill first so an earlier move tween does not fight this one; SetUpdate(true) lets the
        // tween run even when Time.timeScale is zero.
        plant.transform.DOMove(targetPos, 0.15f).SetEase(Ease.OutQuad).SetUpdate(true);

        Debug.Log($"植物 {plant.ChineseName} 移动到空格子 ({toRow},{toCol})");
        return true;
    }

    /// <summary>
    /// 两个植物互相交换位置
    /// </summary>
    private bool SwapTwoPlants(Plant plant1, int row1, int col1, Plant plant2, int row2, int col2)
    {
        // Both cells and both map entries are rewritten before animating; for plants A at (1,2)
        // and B at (3,4), cell (1,2) ends up holding B, (3,4) holds A, and each plant gets its new
        // indices.
        GridCell cell1 = gridCells[row1, col1];
        GridCell cell2 = gridCells[row2, col2];

        cell1.plantedObject = plant2.gameObject;
        cell2.plantedObject = plant1.gameObject;
        objectToCell[plant1.gameObject] = cell2;
        objectToCell[plant2.gameObject] = cell1;
        plant1.InitializeGrid(row2, col2);
        plant2.InitializeGrid(row1, col1);

        // pos1 is the source cell's center and pos2 the target's; plant1 travels to pos2 and
        // plant2 to pos1.
        Vector3 pos1 = new Vector3(sceneConfig.columns[col1].x, sceneConfig.rows[row1].y, 0f);
        Vector3 pos2 = new Vector3(sceneConfig.columns[col2].x, sceneConfig.rows[row2].y, 0f);

        // 更新偏移系统坐标
        CustomPosition pos1Obj = plant1.OffsetSystem();
        CustomPosition pos2Obj = plant2.OffsetSystem();
        if (pos1Obj != null) pos1Obj.Position = pos2;
        if (pos2Obj != null) pos2Obj.Position = pos1;

        // 平滑交换动画
        plant1.transform.DOKill();
        plant1.transform.DOMove(pos2, 0.15f).SetEase(Ease.OutQuad).SetUpdate(true);
        plant2.transform.DOKill();
        plant2.transform.DOMove(pos1, 0.15f).SetEase(Ease.OutQuad).SetUpdate(true);

        Debug.Log($"交换植物: {plant1.ChineseName} ({row1},{col1}) <-> {plant2.ChineseName} ({row2},{col2})");
        return true;
    }

    #endregion

    #region 换位预览与动画

    /// <summary>
    /// 初始化预览对象（源格子高亮）
    /// </summary>
    private void InitializePreviewObjects()
    {
        // 源格子高亮 Quad
        sourceHighlightObject = new GameObject("SourceHighlight");
        // Parented to the manager and kept hidden until a swap selection shows it.
        sourceHighlightObject.transform.SetParent(transform); 
        sourceHighlightRenderer = sourceHighlightObject.AddComponent<SpriteRenderer>();
        // The 1x1 sprite at one pixel per unit is one world unit square, so setting localScale to
        // cellSize later makes it exactly one cell in size.
        sourceHighlightRenderer.sprite = CreateSquareSprite();
        sourceHighlightRenderer.sortingOrder = 99;
        sourceHighlightRenderer.color = new Color(1f, 1f, 1f, 0.2f);
        sourceHighlightObject.SetActive(false);
    }

    /// <summary>
    /// 创建纯白方块Sprite，支持染色
    /// </summary>
    private Sprite CreateSquareSprite()
    {
        // Builds a new 1x1 white texture on every call; a white sprite lets the SpriteRenderer
        // color tint it to any color.
        Texture2D texture = new Texture2D(1, 1);
        texture.SetPixel(0, 0, Color.white);
        texture.Apply();
        // Pivot (0.5, 0.5) centers the square on the transform position, and 1 pixel per unit
        // makes it 1 by 1 world units.
        return Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
    }

    /// <summary>
    /// 显示源格子高亮
    /// </summary>
    private void ShowSourceHighlight(int row, int col)
    {
        // Skipped when the highlight was not built or the cell is off-grid.
        if (sourceHighlightObject == null || !IsValidCell(row, col)) return;

        // An earlier fade loop is killed so repeated selections do not stack pulse tweens.
        sourceHighlightRenderer.DOKill();

        Vector2 cellPos = sceneConfig.GetCellPosition(row, col);
        sourceHighlightObject.transform.position = new Vector3(cellPos.x, cellPos.y, 0f);
        // With the one-unit sprite, scaling by cellSize covers exactly one cell.
        sourceHighlightObject.transform.localScale = new Vector3(
            sceneConfig.cellSize.x,
            sceneConfig.cellSize.y,
            1f
        );
        // 源格子=青色
        sourceHighlightRenderer.color = new Color(0f, 1f, 1f, 0.25f); 
        // Alpha starts at 0.25 and the fade loops without end, going back and forth between 0.25
        // and 0.5 every 0.4 s, until HideSourceHighlight kills it.
        sourceHighlightObject.SetActive(true);

        // 呼吸脉冲（低 alpha）
        sourceHighlightRenderer.DOFade(0.5f, 0.4f).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
    }

    /// <summary>
    /// 隐藏源格子高亮
    /// </summary>
    private void HideSourceHighlight()
    {
        if (sourceHighlightObject != null)
        {
            // The endless pulse is killed before hiding so it does not keep running on the
            // inactive object.
            sourceHighlightRenderer.DOKill();
            sourceHighlightObject.SetActive(false);
        }
    }

    /// <summary>
    /// 生成换位成功特效（闪光爆炸）
    /// </summary>
    private void SpawnSwapSuccessEffect(Vector2 position)
    {
        // A throwaway object, not pooled: it grows from zero to twice the cell size while fading
        // out over 0.5 s, then destroys itself.
        GameObject effectObj = new GameObject("SwapEffect");
        effectObj.transform.position = new Vector3(position.x, position.y, 0f);

        SpriteRenderer sr = effectObj.AddComponent<SpriteRenderer>();
        sr.sprite = CreateSquareSprite();
        sr.color = new Color(1f, 1f, 1f, 0.8f);
        sr.sortingOrder = 200;

        effectObj.transform.localScale = Vector3.zero;

        effectObj.transform.DOScale(
            new Vector3(sceneConfig.cellSize.x * 2f, sceneConfig.cellSize.y * 2f, 1f),
            0.5f
        ).SetEase(Ease.OutQuad).SetUpdate(true);

        // Both tweens last 0.5 s, so the object is destroyed as the scale finishes; the null check
        // covers the object already being gone.
        sr.DOFade(0f, 0.5f).OnComplete(() =>
        {
            if (effectObj != null) Destroy(effectObj);
        }).SetUpdate(true);
    }

    #endregion


    /// <summary>
    /// 处理卡片点击选择
    /// </summary>
    public void CardClicked(SeedCard card)
    {
        // 如果正在换位选择中，选卡则先取消换位
        if (isSelectingSwap)
        {
            // Choosing a card abandons a pending swap and restores the selected plant's look.
            CancelSwapSelection();
        }

        // Clicking the card that is already selected toggles it off and hides both cursor sprites.
        if (card.IsCardSelected)
        {
            card.Deselect();
            _selectedCardSeed = null;
            nowPlantData = null;
            if (plantOnMouseDisplay != null)
                plantOnMouseDisplay.gameObject.SetActive(false);
            if (plantPreviewRenderer != null)
                plantPreviewRenderer.gameObject.SetActive(false);
            return;
        }

        // Only one card stays selected; a previously selected card is deselected before the new
        // one takes over.
        if (_selectedCardSeed == null)
        {
            _selectedCardSeed = card;
            _selectedCardSeed.OnSelected();
        }
        else
        {
            _selectedCardSeed.Deselect();
            _selectedCardSeed = card;
            _selectedCardSeed.OnSelected();
        }

        // If the card has no plant data, it stays selected but no cursor sprite is shown, and
        // TryPlant returns without planting.
        nowPlantData = _selectedCardSeed.plantData;
        if (nowPlantData != null)
        {
            plantOnMouseDisplay.sprite = nowPlantData.Icon;
            plantOnMouseDisplay.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 尝试种植
    /// </summary>
    void TryPlant(int row, int column)
    {
        // Plant data is read from the card rather than from nowPlantData.
        if (_selectedCardSeed == null || _selectedCardSeed.plantData == null) return;

        PlantSO plantSO = _selectedCardSeed.plantData;

        if (!IsCellOccupied(row, column))
        {
            // Only a successful placement consumes the card and leaves planting mode; a failed one
            // keeps the card selected for another try.
            if (PlantAtCell(row, column, plantSO))
            {
                _selectedCardSeed.OnPlantingConfirmed();
                _selectedCardSeed = null;
                nowPlantData = null;

                if (plantOnMouseDisplay != null)
                    plantOnMouseDisplay.gameObject.SetActive(false);
                if (plantPreviewRenderer != null)
                    plantPreviewRenderer.gameObject.SetActive(false);
            }
        }
    }

    #region 网格与种植

    void InitializeGrid()
    {
        // Without a config the grid is left null.
        if (sceneConfig == null)
        {
            Debug.LogError("PVZSceneConfig is null!");
            return;
        }

        int totalRows = sceneConfig.rows.Count;
        int totalColumns = sceneConfig.columns.Count;

        // Grid size follows the config lists; for example 5 rows and 9 columns give 45 cells, each
        // created with its own indices.
        gridCells = new GridCell[totalRows, totalColumns];
        for (int i = 0; i < totalRows; i++)
        {
            for (int j = 0; j < totalColumns; j++)
            {
                gridCells[i, j] = new GridCell(i, j);
            }
        }
        Debug.Log($"Grid initialized: {totalRows} rows × {totalColumns} columns");
    }

    /// <summary>
    /// Places a pooled plant into an empty valid cell; returns false for an off-grid cell, an
    /// occupied cell or an empty pool, and true after the object is registered and activated.
    /// </summary>
    public bool PlantAtCell(int row, int column, PlantSO plantSO)
    {
        if (!IsValidCell(row, column))
        {
            Debug.LogWarning($"Invalid cell: ({row},{column})");
            return false;
        }

        GridCell cell = gridCells[row, column];
        if (cell.isOccupied)
        {
            Debug.LogWarning($"Cell ({row},{column}) already occupied!");
            return false;
        }
        
        AudioManager.Instance.PlaySoundByClip(plantingAudio,Vector3.zero,null);

        Vector2 cellPos = new Vector2(
            sceneConfig.columns[column].x,
            sceneConfig.rows[row].y
        );

        // The pooled object is looked up by the plant data's pool name.
        GameObject plantObject = PoolHelper.Get(plantSO.PoolName);

        if (plantObject == null)
        {
            Debug.LogError($"植物对象池报空: {plantSO.PoolName}");
            return false;
        }

        Vector3 plantPos = new Vector3(cellPos.x, cellPos.y, 0f);
        // Position and grid indices are set before SetActive(true) below, so the object is placed
        // and knows its cell when it becomes active.
        plantObject.OffsetSystem().Position = plantPos;

        plantObject.transform.rotation = Quaternion.identity;

        var initializable = plantObject.GetComponent<IGridInitializable>();
        initializable?.InitializeGrid(row, column);

        // Cell and reverse map are updated together so GetPlantAtCell and objectToCell agree.
        cell.plantedObject = plantObject;
        objectToCell[plantObject] = cell;

        // 统一追踪活跃植物
        Plant plantComp = plantObject.GetComponent<Plant>();
        if (plantComp != null)
        {
            activePlants.Add(plantComp);
            // The death subscription lets a selected plant's swap state be cleared when it dies;
            // RemoveFromCell unsubscribes it.
            plantComp.OnEntityDeath += OnPlantDestroyed;
        }

        plantObject.SetActive(true);

        Debug.Log($"Planted {plantSO.Name} at ({row},{column})");
        return true;
    }

    /// <summary>
    /// 在指定格子放置僵尸（从对象池获取，不加入 activePlants）
    /// </summary>
    public bool PlantZombieAtCell(int row, int column, ZombieSO zombieSO)
    {
        // Places a zombie at a cell center without recording it in the grid, objectToCell or
        // activePlants and without subscribing to its events, so the cell stays free for planting.
        if (!IsValidCell(row, column)) return false;

        Vector2 cellPos = new Vector2(
            sceneConfig.columns[column].x,
            sceneConfig.rows[row].y
        );

        GameObject zombieObject = PoolHelper.Get(zombieSO.PoolName);

        if (zombieObject == null)
        {
            Debug.LogError($"僵尸对象池报空: {zombieSO.PoolName}");
            return false;
        }

        Vector3 zombiePos = new Vector3(cellPos.x, cellPos.y, 0f);
        zombieObject.OffsetSystem().Position = zombiePos;
        zombieObject.transform.rotation = Quaternion.identity;
        zombieObject.SetActive(true);
        
        // Switches the zombie to walking through its Zombie component.
        zombieObject.GetComponent<Zombie>()?.SetWalkState(true);
        return true;
    }

    /// <summary>
    /// Spawns at the row's spawn point from the scene config rather than at a cell; returns the
    /// Zombie component, or null when the data or pool is missing.
    /// </summary>
    public Zombie SpawnZombieAtRow(int row, ZombieSO zombieSO)
    {
        if (zombieSO == null)
        {
            Debug.LogError("[PlantingManager] ZombieSO为空");
            return null;
        }

        // 计算行出生位置（画面外起点：敌方透视基点）
        Vector2 spawnPos = sceneConfig.GetZombieSpawnPosition(row);

        GameObject zombieObject = PoolHelper.Get(zombieSO.PoolName);

        if (zombieObject == null)
        {
            Debug.LogError($"[PlantingManager] 僵尸对象池报空: {zombieSO.PoolName}");
            return null;
        }

        Vector3 zombiePos = new Vector3(spawnPos.x, spawnPos.y, 0f);
        zombieObject.OffsetSystem().Position = zombiePos;

        // 行号初始化（列号填-1表示非网格种植）
        var gridInit = zombieObject.GetComponent<IGridInitializable>();
        // Column -1 marks a zombie spawned at a row and not inside a grid cell.
        gridInit?.InitializeGrid(row, -1);

        zombieObject.SetActive(true);

        var zombie = zombieObject.GetComponent<Zombie>();
        if (zombie != null)
        {
            zombie.SetWalkState(true);
            // Paired with OnZombieDefeated, which removes this subscription on death.
            zombie.OnEntityDeath += OnZombieDefeated;
        }

        return zombie;
    }

    /// <summary>
    /// Only unsubscribes itself, so a pooled zombie spawned again carries one handler instead of
    /// one per earlier spawn.
    /// </summary>
    private void OnZombieDefeated(Entity zombie)
    {
        zombie.OnEntityDeath -= OnZombieDefeated;
    }

    /// <summary>
    /// Clears swap state only when the dying plant is the selected one, so a later click does not
    /// refer to it; the plant is not removed from its cell here.
    /// </summary>
    private void OnPlantDestroyed(Entity entity)
    {
        if (entity is Plant plant && plant == selectedPlant)
        {
            CleanupSwapState();
        }
    }

    /// <summary>
    /// Returns false for an off-grid or empty cell; otherwise detaches the death handler, drops the
    /// plant from activePlants and objectToCell, clears the cell and returns the object to its
    /// pool.
    /// </summary>
    public bool RemoveFromCell(int row, int column)
    {
        if (!IsValidCell(row, column)) return false;

        GridCell cell = gridCells[row, column];
        if (!cell.isOccupied)
        {
            Debug.LogWarning($"Cell ({row},{column}) is empty!");
            return false;
        }

        GameObject plant = cell.plantedObject;
        Plant plantComp = plant.GetComponent<Plant>();
        if (plantComp != null)
        {
            plantComp.OnEntityDeath -= OnPlantDestroyed;
            activePlants.Remove(plantComp);
        }
        objectToCell.Remove(plant);
        cell.plantedObject = null;

        // The object goes back to the pool only after every reference here is cleared.
        PoolHelper.Return(plant);

        Debug.Log($"Removed plant from cell ({row},{column})");
        return true;
    }

    public bool IsValidCell(int row, int column)
    {
        return row >= 0 && row < sceneConfig.rows.Count &&
               column >= 0 && column < sceneConfig.columns.Count;
    }

    public bool IsCellOccupied(int row, int column)
    {
        // Off-grid indices count as occupied so preview and planting treat them as unavailable.
        if (!IsValidCell(row, column)) return true;
        return gridCells[row, column].isOccupied;
    }

    public GameObject GetPlantAtCell(int row, int column)
    {
        // Null for off-grid or empty cells.
        if (!IsValidCell(row, column)) return null;
        return gridCells[row, column].plantedObject;
    }

    public void ClearAllCells()
    {
        if (gridCells == null) return;
        // A pending swap is cancelled first so the selected plant's alpha and sorting order are
        // restored before it goes back to the pool.
        if (isSelectingSwap)
        {
            CancelSwapSelection();
        }
        for (int i = 0; i < gridCells.GetLength(0); i++)
        {
            for (int j = 0; j < gridCells.GetLength(1); j++)
            {
                if (gridCells[i, j].isOccupied)
                {
                    RemoveFromCell(i, j);
                }
            }
        }

        // Clearing both collections after the loop also drops entries for any tracked plant not
        // found in an occupied cell.
        objectToCell.Clear();
        activePlants.Clear();
        Debug.Log("All cells cleared!");
    }

    /// <summary>
    /// Does the same work as ClearAllCells as a coroutine, yielding one frame at the end, or
    /// yielding one frame and stopping when there is no grid.
    /// </summary>
    public System.Collections.IEnumerator ClearAllCellsIEnumerator()
    {
        if (gridCells == null)
        {
            yield return null;
            yield break;
        }
        if (isSelectingSwap)
        {
            CancelSwapSelection();
        }
        for (int i = 0; i < gridCells.GetLength(0); i++)
        {
            for (int j = 0; j < gridCells.GetLength(1); j++)
            {
                if (gridCells[i, j].isOccupied)
                {
                    RemoveFromCell(i, j);
                }
            }
        }

        objectToCell.Clear();
        activePlants.Clear();
        Debug.Log("All cells cleared!");
        yield return null;
    }

    /// <summary>
    /// Binary-searches row y values and column x values for the point, then requires it to lie
    /// inside the found cell's rectangle; row and column stay -1 on failure.
    /// </summary>
    public bool TryGetCellFromWorldPosition(Vector3 worldPos, out int row, out int column)
    {
        row = -1;
        column = -1;
        if (sceneConfig == null) return false;

        int rowIndex = FindIndexInSortedList(sceneConfig.rows, worldPos.y);
        if (rowIndex == -1) return false;

        int colIndex = FindIndexInSortedList(sceneConfig.columns, worldPos.x);
        if (colIndex == -1) return false;

        // The final check uses the rectangle around GetCellPosition, so a point matched on both
        // axes is still rejected if it falls outside that rectangle.
        Vector2 cellPos = sceneConfig.GetCellPosition(rowIndex, colIndex);
        Rect cellRect = new Rect(
            cellPos.x - sceneConfig.cellSize.x / 2f,
            cellPos.y - sceneConfig.cellSize.y / 2f,
            sceneConfig.cellSize.x,
            sceneConfig.cellSize.y
        );

        if (!cellRect.Contains(worldPos)) return false;

        row = rowIndex;
        column = colIndex;
        return true;
    }

    /// <summary>
    /// Assumes row y values ascend with index; returns the first probed row whose offset center
    /// lies within half a cell height of targetY, or -1 when none does.
    /// </summary>
    private int FindIndexInSortedList(List<PVZSceneConfig.RowInfo> list, float targetY)
    {
        int low = 0;
        int high = list.Count - 1;
        int result = -1;

        while (low <= high)
        {
            int mid = low + (high - low) / 2;
            float pos = list[mid].y + sceneConfig.cellOffset.y;

            if (Mathf.Abs(targetY - pos) <= sceneConfig.cellSize.y / 2f)
            {
                result = mid;
                break;
            }

            if (targetY < pos)
            {
                high = mid - 1;
            }
            else
            {
                low = mid + 1;
            }
        }

        return result;
    }

    /// <summary>
    /// Same search over column x values with cellOffset.x and cellSize.x; with columns at x
    /// 0,1,2,3,4, no offset and width 1, targetX 3.8 probes index 2 (distance 1.8), then 3 (0.8),
    /// then 4 (0.2) and returns 4.
    /// </summary>
    private int FindIndexInSortedList(List<PVZSceneConfig.ColumnInfo> list, float targetX)
    {
        int low = 0;
        int high = list.Count - 1;
        int result = -1;

        while (low <= high)
        {
            int mid = low + (high - low) / 2;
            float pos = list[mid].x + sceneConfig.cellOffset.x;

            if (Mathf.Abs(targetX - pos) <= sceneConfig.cellSize.x / 2f)
            {
                result = mid;
                break;
            }

            if (targetX < pos)
            {
                high = mid - 1;
            }
            else
            {
                low = mid + 1;
            }
        }

        return result;
    }

    /// <summary>
    /// Collects plants in the square of side 2*radius+1 around the center, center included,
    /// skipping off-grid cells; radius 1 checks up to 9 cells.
    /// </summary>
    public List<Plant> GetPlantsAround(int centerRow, int centerCol, int radius = 1)
    {
        List<Plant> neighbors = new List<Plant>();
        if (gridCells == null) return neighbors;

        for (int r = centerRow - radius; r <= centerRow + radius; r++)
        {
            for (int c = centerCol - radius; c <= centerCol + radius; c++)
            {
                if (IsValidCell(r, c))
                {
                    Plant neighbor = gridCells[r, c].plantedObject?.GetComponent<Plant>();
                    if (neighbor != null)
                    {
                        neighbors.Add(neighbor);
                    }
                }
            }
        }
        return neighbors;
    }

    /// <summary>
    /// Same as GetPlantsAround but skips the center cell, so radius 1 yields at most 8 plants and
    /// radius 0 yields none.
    /// </summary>
    public List<Plant> GetNeighborPlants(int centerRow, int centerCol, int radius = 1)
    {
        List<Plant> neighbors = new List<Plant>();
        if (gridCells == null) return neighbors;

        for (int r = centerRow - radius; r <= centerRow + radius; r++)
        {
            for (int c = centerCol - radius; c <= centerCol + radius; c++)
            {
                if (r == centerRow && c == centerCol) continue;

                if (IsValidCell(r, c))
                {
                    Plant neighbor = gridCells[r, c].plantedObject?.GetComponent<Plant>();
                    if (neighbor != null)
                    {
                        neighbors.Add(neighbor);
                    }
                }
            }
        }
        return neighbors;
    }

    /// <summary>
    /// Returns a copy so callers can change it without altering activePlants.
    /// </summary>
    public List<Plant> GetAllActivePlants()
    {
        return new List<Plant>(activePlants);
    }

    #endregion
}
