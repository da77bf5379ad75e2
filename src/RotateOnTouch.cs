/*
 * Turns a single-finger swipe into either rotation about the world up axis or vertical movement of
 * the object. It keeps the object within the screen's height when the camera's field of view is
 * wide. Update calls CheckForInput each frame, and the touch start stored on Began decides which
 * of the two actions runs on every later Moved frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class RotateOnTouch : MonoBehaviour
{
    [Range(0, 720)]
    public float angle = 720;
    public float speed = 0.1f;
    private float tempAngle;
    private int Direction;
    Vector3 fp;//第一次触摸的坐标
    Vector3 lp;//最后一次触摸的坐标
    int currFingerID;//触摸对应的手指ID
    private Camera mainCamera;

    // Use this for initialization
    void Start()
    {
        mainCamera = Camera.main;
    }

    private void CheckForInput()
    {
        if (Input.touchCount != 1)
        {
            return;
        }

        Touch t = Input.GetTouch(0);
        // While ModelsManager.IsBumpColor is false, touches over any UI raycast target are
        // ignored.
        if (!ModelsManager.IsBumpColor)
        {
            if (IsPointerOverUIObject(t.position.x, t.position.y))
            {
                return;
            }
        }

        if (t.phase == TouchPhase.Began)
        {
            currFingerID = t.fingerId;
            fp = t.position;
            tempAngle = 0f;
        }

        if (t.phase == TouchPhase.Moved)
        {
            if (currFingerID == t.fingerId)
            {
                lp = t.position;
                // Compares the total travel since Began, not this frame's step, so the dominant
                // axis of the whole swipe wins; a swipe to the right gives Direction -1.
                if (Mathf.Abs(lp.x - fp.x) > Mathf.Abs(lp.y - fp.y)) //水平旋转
                {
                    Direction = lp.x > fp.x ? -1 : 1;
                    HorizontalRotation();
                }
                else
                {
                    Direction = lp.y > fp.y ? 1 : -1;
                    VerticalTranslate(t.deltaPosition);
                }
            }
        }
        if (t.phase == TouchPhase.Stationary)
        {
            tempAngle = 0f;
        }

        if (t.phase == TouchPhase.Ended)
        {
            tempAngle = 0f;
        }
    }

    /// <summary>
    /// 水平360度旋转
    /// </summary>
    void HorizontalRotation()
    {
        // Turns at angle degrees per second: at 720 and a 0.02 second frame, that is 14.4 degrees
        // per Moved frame.
        transform.Rotate(Vector3.up * angle * Time.deltaTime * Direction, Space.World);
        // tempAngle sums the turn and wraps to 0 on reaching angle; it is also zeroed on Began,
        // Stationary and Ended.
        tempAngle += angle * Time.deltaTime;
        if (tempAngle >= angle)
        {
            tempAngle = 0f;
        }
    }

    private void VerticalTranslate(Vector2 touchDeltaPosition)
    {
        float yMove = touchDeltaPosition.y * speed;
        transform.Translate(0, yMove, 0);
    }

    // Update is called once per frame
    void Update()
    {
        CheckForInput();
    }

    /// <summary>
    /// 限制拖拽范围
    /// </summary>
    void LateUpdate()
    {
        // Viewport y is clamped to 0-1 only when the field of view is above 55 degrees, and x is
        // left free.
        if (mainCamera.fieldOfView > 55)
        {
            Vector3 pos = Camera.main.WorldToViewportPoint(transform.position);//世界坐标系转换到窗口坐标系
            pos.y = Mathf.Clamp01(pos.y);//限制值在0-1之内，
            transform.position = Camera.main.ViewportToWorldPoint(pos);
        }
    }

    private bool IsPointerOverUIObject(float touchx, float touchy)
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(touchx, touchy);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        // Any hit from any raycaster registered with the current EventSystem counts as being over
        // UI.
        return results.Count > 0;
    }
}
