/*
 * Before any scene loads, sets DOTween capacity to 2000 tweeners and 200 sequences, then
 * initializes DOTween.
 */
using DG.Tweening;
using UnityEngine;

public static class DOTweenCapacityInitializer
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Init()
    {
        DOTween.SetTweensCapacity(2000, 200);
        DOTween.Init();
    }
}
