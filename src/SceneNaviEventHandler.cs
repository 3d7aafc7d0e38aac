/*
 * Static event hub that decouples grid cells, the manager and other listeners. Each Call method
 * raises its event only when something is subscribed. Two hooks return values instead of only
 * notifying: the omni-move check succeeds as soon as any handler returns true, and the
 * cell-selection intercept lets the first handler that returns a different cell replace the
 * original.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class SceneNaviEventHandler
{
    public static event Action<SceneNaviGridCell> OnCellClicked;
    public static void CallCellClicked(SceneNaviGridCell cell)
    {
        OnCellClicked?.Invoke(cell);
    }

    public static event Action<SceneNaviGridCell> OnCellReached;
    public static void CallCellReached(SceneNaviGridCell cell)
    {
        OnCellReached?.Invoke(cell);
    }

    public static event Action<SceneNaviGridCell> OnCellReady;
    public static void CallCellReady(SceneNaviGridCell cell)
    {
        OnCellReady?.Invoke(cell);
    }

    public static event Action OnUpdateAllCellStates;
    public static void CallUpdateAllCellStates()
    {
        OnUpdateAllCellStates?.Invoke();
    }

    public static event Action OnSceneNaviEquipmentConfirm;
    public static void CallSceneNaviEquipmentConfirm()
    {
        OnSceneNaviEquipmentConfirm?.Invoke();
    }

    public static event Func<bool> OnCheckOmniMoveIntercept;

    public static bool CallCheckOmniMoveIntercept()
    {
        if (OnCheckOmniMoveIntercept == null) return false;
        // Handlers run in subscription order, and once one returns true the later ones are not
        // invoked.
        foreach (var handler in OnCheckOmniMoveIntercept.GetInvocationList())
        {
            var fn = (Func<bool>)handler;
            if (fn()) return true;
        }
        return false;
    }
    
    public static event Func<SceneNaviGridCell, SceneNaviGridCell> OnCellSelectionIntercept;

    public static SceneNaviGridCell CallCellSelectionIntercept(SceneNaviGridCell originalCell)
    {
        if (OnCellSelectionIntercept == null)
            return originalCell;

        SceneNaviGridCell result = originalCell;

        foreach (var handler in OnCellSelectionIntercept.GetInvocationList())
        {
            var fn = (Func<SceneNaviGridCell, SceneNaviGridCell>)handler;

            // Every handler receives the original cell rather than an earlier handler's result, so
            // replacements never chain.
            SceneNaviGridCell newCell = fn(originalCell);

            // Returning null or the same cell counts as no change; for example, if A returns the
            // original and B returns cell X, then C is never called and X is returned.
            if (newCell != null && newCell != originalCell)
            {
                result = newCell;
                break; // 第一个返回改动的订阅者胜出
            }
        }

        return result;
    }
}
