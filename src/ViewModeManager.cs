/*
 * Switches the camera and player between a flat orthographic view and a tilted perspective view
 * with a DOTween sequence run inside a coroutine. Entering Semi3D switches to perspective at once,
 * using an FOV that matches the current orthographic framing, then tweens offset, rotations and
 * FOV together. The way back tweens to a matching FOV and restores orthographic projection and 2D
 * physics only when the sequence completes. While a switch runs, isTransitioning rejects new
 * requests.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class ViewModeManager : Singleton<ViewModeManager>
{
    public GameViewMode currentMode = GameViewMode.Mode2D;
    public float transitionDuration = 1.2f;

    [SerializeField] private Ease transitionEase = Ease.InOutCubic;

    [Header("模式配置")]
    [SerializeField] private Vector3 offset2D = new Vector3(0, 0, -10f);
    [SerializeField] private Vector3 offset3D = new Vector3(0, -16, -4f);
    [SerializeField] private Vector3 camRot3D = new Vector3(-80f, 0, 0);
    [SerializeField] private float orthoSize2D = 5f;
    [SerializeField] private float targetFOV = 60f;
    [SerializeField] private Vector3 playerRot3D = new Vector3(-90f, 0, 0);

    private bool isTransitioning = false;

    public void ToggleMode()
    {
        if (currentMode == GameViewMode.Mode2D)
        {
            SwitchToMode(GameViewMode.ModeSemi3D);
        }
        else
        {
            SwitchToMode(GameViewMode.Mode2D);
        }
    }

    public void SwitchToMode(GameViewMode targetMode)
    {
        // Requests made during a transition are dropped, not queued.
        if (isTransitioning) return;
        StartCoroutine(SmoothTransition(targetMode));
    }

    private IEnumerator SmoothTransition(GameViewMode targetMode)
    {
        isTransitioning = true;
        // The mode is set at the start, so ToggleMode already sees the target mode while the tween
        // is still running.
        currentMode = targetMode;

        CameraFollowPlayer camFollow = CameraFollowPlayer.Instance;
        PlayerMovement playerMove = PlayerMovement.Instance;
        Camera cam = camFollow.mainCamera;

        // Updating independently of Time.timeScale lets the switch finish even while the game is
        // paused.
        Sequence seq = DOTween.Sequence().SetUpdate(true);

        if (targetMode == GameViewMode.ModeSemi3D)
        {
            // 1. 切换物理模式至 3D
            playerMove.SwitchPhysicsMode(true);

            // 2. 计算透视校正 FOV
            float distance = Mathf.Abs(camFollow.offset.z);
            // This gives the FOV whose visible height at the follow distance equals the
            // orthographic height. For example, size 5 at distance 10 gives 2·atan(0.5) ≈ 53.13°,
            // showing 10 units, so the switch causes no visible jump.
            float fovCorrection = 2.0f * Mathf.Atan(cam.orthographicSize / distance) * Mathf.Rad2Deg;

            cam.orthographic = false;
            cam.fieldOfView = fovCorrection;

            // 3. 构建并行动画序列
            seq.Join(DOTween.To(() => camFollow.offset, x => camFollow.offset = x, offset3D, transitionDuration));
            seq.Join(camFollow.transform.DORotate(camRot3D, transitionDuration));
            seq.Join(cam.DOFieldOfView(targetFOV, transitionDuration));
            seq.Join(playerMove.playerObject.transform.DORotate(playerRot3D, transitionDuration));
        }
        else 
        {
            // 逆向计算返回 2D 所需的 FOV
            float distance = Mathf.Abs(offset2D.z);
            // The FOV is computed from the configured 2D offset and size rather than the current
            // ones, so it matches the view that orthographic mode will restore.
            float fovCorrection = 2.0f * Mathf.Atan(orthoSize2D / distance) * Mathf.Rad2Deg;

            seq.Join(DOTween.To(() => camFollow.offset, x => camFollow.offset = x, offset2D, transitionDuration));
            seq.Join(camFollow.transform.DORotate(Vector3.zero, transitionDuration));
            seq.Join(cam.DOFieldOfView(fovCorrection, transitionDuration));
            seq.Join(playerMove.playerObject.transform.DORotate(Vector3.zero, transitionDuration));

            // Projection and physics switch back only after the tween, so the FOV animation stays
            // visible throughout.
            seq.OnComplete(() =>
            {
                cam.orthographic = true;
                cam.orthographicSize = orthoSize2D;
                playerMove.SwitchPhysicsMode(false);
            });
        }

        seq.SetEase(transitionEase);
        yield return seq.WaitForCompletion();
        isTransitioning = false;
    }
}
