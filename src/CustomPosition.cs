/*
 * Separates a logical position from the transform's real one by a cached offset, where real =
 * logical + offset. The offset is either a custom vector or a value looked up from the sorting
 * type through Settings.SortingOffset, and RefreshOffset chooses between them. Setters raise
 * OnPositionChanged with the logical position. LateUpdate raises it as well when the transform was
 * moved directly, by comparing against the last recorded real position.
 */
using System;
using UnityEngine;

public class CustomPosition : MonoBehaviour
{
    [Header("排序设置")]
    [SerializeField] private SortingType sortingType = SortingType.Default;

    [Header("自定义偏移（可选）")]
    [SerializeField] private bool useCustomOffset = false;
    [SerializeField] private Vector3 customOffset = Vector3.zero;

    private Vector3 cachedOffset;
    private Vector3 lastRealPosition;

    /// <summary>
    /// Setting the offset switches to custom mode without moving the transform. Example: with the
    /// transform at (0,1,0), changing the offset from zero to (0,1,0) moves Position from (0,1,0)
    /// to (0,0,0).
    /// </summary>
    public Vector3 Offset
    {
        get => cachedOffset;
        set
        {
            useCustomOffset = true;
            customOffset = value;
            cachedOffset = value;
            OnPositionChanged?.Invoke(Position);
        }
    }

    /// <summary>
    /// Assigning a sorting type drops any custom offset in favour of the type's offset.
    /// </summary>
    public SortingType SortingType
    {
        get => sortingType;
        set
        {
            sortingType = value;
            useCustomOffset = false;
            cachedOffset = Settings.SortingOffset.GetOffset(sortingType);
            OnPositionChanged?.Invoke(Position);
        }
    }

    public Vector3 Position
    {
        get => transform.position - cachedOffset;
        set
        {
            // Example: with an offset of (0,0.5,0), setting Position to (2,0,0) puts the transform
            // at (2,0.5,0).
            transform.position = value + cachedOffset;
            // Recording the real position here keeps LateUpdate from raising the event a second
            // time for this move.
            lastRealPosition = transform.position;
            OnPositionChanged?.Invoke(value);
        }
    }

    public Vector3 LocalPosition
    {
        get => transform.localPosition - cachedOffset;
        set
        {
            transform.localPosition = value + cachedOffset;
            lastRealPosition = transform.position;
            OnPositionChanged?.Invoke(transform.position - cachedOffset);
        }
    }

    public event Action<Vector3> OnPositionChanged;

    public void MoveTo(Vector3 targetPosition)
    {
        Position = targetPosition;
    }

    public void Translate(Vector3 translation)
    {
        // Reads and writes through Position, so the offset cancels out and the transform moves by
        // exactly the translation.
        Position += translation;
    }

    public Vector3 GetRealPosition()
    {
        return transform.position;
    }

    /// <summary>
    /// Skips the offset; the event still reports the logical position, which is the real position
    /// minus the offset.
    /// </summary>
    public void SetRealPositionDirect(Vector3 realPosition)
    {
        transform.position = realPosition;
        lastRealPosition = transform.position;
        OnPositionChanged?.Invoke(transform.position - cachedOffset);
    }

    public void ResetToDefaultSorting()
    {
        sortingType = global::SortingType.Default;
        useCustomOffset = false;
        cachedOffset = Settings.SortingOffset.GetOffset(sortingType);
        OnPositionChanged?.Invoke(Position);
    }

    public void RefreshOffset()
    {
        if (useCustomOffset)
        {
            cachedOffset = customOffset;
        }
        else
        {
            cachedOffset = Settings.SortingOffset.GetOffset(sortingType);
        }
        OnPositionChanged?.Invoke(Position);
    }

    private void Awake()
    {
        RefreshOffset();
        lastRealPosition = transform.position;
    }

    /// <summary>
    /// Runs on Inspector edits, so serialized changes to the sorting type or custom offset take
    /// effect in the editor.
    /// </summary>
    private void OnValidate()
    {
        RefreshOffset();
        lastRealPosition = transform.position;
    }

    private void LateUpdate()
    {
        // The squared threshold of 0.0001 ignores real moves shorter than 0.01 units.
        if ((transform.position - lastRealPosition).sqrMagnitude > 0.0001f)
        {
            lastRealPosition = transform.position;

            OnPositionChanged?.Invoke(Position);
        }
    }
}
