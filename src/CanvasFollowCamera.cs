/*
 * Each LateUpdate, copies the x and y of a camera's world position onto this object while keeping
 * its own z, so a canvas stays centered on a moving camera. The camera is the assigned one or else
 * Camera.main; if neither exists, the component disables itself.
 */
using UnityEngine;

public class CanvasFollowCamera : MonoBehaviour
{
    [Header("跟随设置")]
    [SerializeField] private Camera targetCamera;

    private void Start()
    {
        if (targetCamera == null)
        {
            targetCamera = Camera.main;

            if (targetCamera == null)
            {
                Debug.LogError("CanvasFollowCamera: 未找到目标摄像机！");
                enabled = false;
                return;
            }
        }

        SyncPosition();
    }

    private void LateUpdate()
    {
        SyncPosition();
    }

    private void SyncPosition()
    {
        if (targetCamera == null) return;

        Vector3 canvasPos = transform.position;
        canvasPos.x = targetCamera.transform.position.x;
        canvasPos.y = targetCamera.transform.position.y;
        transform.position = canvasPos;
    }

    public void SetTargetCamera(Camera newCamera)
    {
        targetCamera = newCamera;
    }
}
