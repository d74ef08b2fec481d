/*
 * Pans an orthographic camera with the middle mouse button, zooms it with the scroll wheel, and
 * returns it to its starting position and size after a pause in input. Awake records the start
 * pose, and returnToNormalPos restores it. Update runs an idle timer, applies zoom, then applies
 * the drag.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [SerializeField] float dragSpeed = 0.1f;
    [SerializeField] float waitForUntilReset = 2f;
    Camera thisCamera;
    [SerializeField] float sensitivity;
    float timer, originalSize;
    Vector3 cameraOriginPos, dragOrigin;
    private void Awake()
    {
        thisCamera = GetComponent<Camera>();
        cameraOriginPos = thisCamera.transform.localPosition;
        originalSize = thisCamera.orthographicSize;
    }
    private void Update()
    {
        // The timer counts down only while there is no wheel or middle-button input and the pose
        // differs from the start. For example, with waitForUntilReset at 2, the reset is scheduled
        // once the timer goes below zero after about 2 seconds, and it runs 1 second later. Any
        // input refills the timer.
        if ((Input.GetAxis("Mouse ScrollWheel") == 0 && (!Input.GetMouseButton(2))) && (thisCamera.transform.localPosition != cameraOriginPos || originalSize != thisCamera.orthographicSize)) {
            if (timer >= 0) {
                timer-=Time.deltaTime;
            }
            else {
                timer = waitForUntilReset;
                Invoke("returnToNormalPos", 1);
            }
        }
        else {
            timer = waitForUntilReset;
        }

        if (Input.GetAxis("Mouse ScrollWheel") != 0) {
            thisCamera.orthographicSize -= Input.GetAxis("Mouse ScrollWheel") * sensitivity;
        }

        if (Input.GetMouseButtonDown(2)) {
            dragOrigin = Input.mousePosition;
            return;
        }
        if (!Input.GetMouseButton(2)) return;
        // The offset is measured from the press point each frame, so the camera keeps moving while
        // the mouse is held away from it. Half a screen right gives a viewport x of 0.5, which
        // moves the camera 0.05 along world x when dragSpeed is 0.1. Screen y drives world z.
        Vector3 pos = thisCamera.ScreenToViewportPoint(Input.mousePosition - dragOrigin);
        Vector3 move = new Vector3(pos.x * dragSpeed, 0, pos.y * dragSpeed);
        thisCamera.transform.Translate(move, Space.World);

    }
    public void returnToNormalPos() {
        Debug.Log("Resetting camera settings");
        thisCamera.transform.localPosition=cameraOriginPos;
        thisCamera.orthographicSize = originalSize;
    }
}
