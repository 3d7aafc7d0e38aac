/*
 * Static event hub for save and load progress. Callers use the Call methods, which raise the
 * matching event with a data ID or slot index and do nothing when no handler is subscribed. The
 * completed events also carry a success flag.
 */
using System;

public static class SaveEventHandler
{
    public static event Action<string> OnSaveStarted;
    public static event Action<string, bool> OnSaveCompleted;
    public static event Action<string> OnLoadStarted;
    public static event Action<string, bool> OnLoadCompleted;
    public static event Action<int> OnSlotChanged;
    public static event Action<int> OnSlotDeleted;

    public static void CallSaveStarted(string dataID) => OnSaveStarted?.Invoke(dataID);
    public static void CallSaveCompleted(string dataID, bool success) => OnSaveCompleted?.Invoke(dataID, success);
    public static void CallLoadStarted(string dataID) => OnLoadStarted?.Invoke(dataID);
    public static void CallLoadCompleted(string dataID, bool success) => OnLoadCompleted?.Invoke(dataID, success);
    public static void CallSlotChanged(int slotIndex) => OnSlotChanged?.Invoke(slotIndex);
    public static void CallSlotDeleted(int slotIndex) => OnSlotDeleted?.Invoke(slotIndex);
}
