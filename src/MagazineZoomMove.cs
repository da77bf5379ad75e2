/*
 * Moves an item with one finger and pinch-scales it with two, then pulls it back inside the camera
 * view every frame. OnDrag and OnEndDrag are called from outside and set isDragging and the static
 * currItemId, which all instances share. Only the item whose MagazineItemId matches currItemId
 * reacts to a pinch. Update chooses between drag and zoom by the number of touches.
 */
using UnityEngine;
using UnityEngine.UI;

public class MagazineZoomMove : MonoBehaviour
{
    private Touch oldTouch1;
    private Touch oldTouch2;

    private Vector3 orgLocalScale;

    private int currFingerId;
    private Vector3 fp;
    private Vector3 lp;

    private bool isDragging;

    [SerializeField]
    private Camera mainCamera;

    public Camera MainCamera
    {
        get
        {
            return mainCamera;
        }
        set
        {
            mainCamera = value;
        }
    }

    [SerializeField]
    private GameObject bgSelectedImg;

    [SerializeField]
    private int magazineItemId;
    /// <summary>
    /// Shared by every instance, with -1 meaning no item is selected; each instance's Start also
    /// resets it to -1.
    /// </summary>
    public static int currItemId;

    public int MagazineItemId
    {
        get
        {
            return magazineItemId;
        }

        set
        {
            magazineItemId = value;
        }
    }

    [SerializeField]
    private float speed = 0.01f;
    [SerializeField]
    private int zoomLimit = 3;

    // Use this for initialization
    void Start()
    {
        orgLocalScale = transform.localScale;
        isDragging = false;
        currItemId = -1;
    }

    // Update is called once per frame
    void Update()
    {
        // Zero touches, or three or more, are ignored, and one finger moves the item only while it
        // is being dragged.
        if (Input.touchCount <= 0 || Input.touchCount >= 3)
        {
            return;
        }
        if (Input.touchCount == 1 && isDragging)
        {
            OnTouchMove();
        }
        else if (Input.touchCount == 2 && magazineItemId == currItemId)
        {
            OnTouchZoom();
        }
    }

    private void OnTouchZoom()
    {
        Touch tempTouch1 = Input.GetTouch(0);
        Touch tempTouch2 = Input.GetTouch(1);
        // On the frame the second finger lands, only the baseline pair is stored, so the first
        // distance compared is a real one.
        if (tempTouch2.phase == TouchPhase.Began)
        {
            oldTouch2 = tempTouch2;
            oldTouch1 = tempTouch1;
            return;
        }
        float offsetX = Mathf.Abs(tempTouch2.position.x - tempTouch1.position.x);
        float offsetY = Mathf.Abs(tempTouch2.position.y - tempTouch1.position.y);
        if (offsetX < offsetY) //x轴距离小于y轴距离，表示缩小或者放大
        {
            float oldDistance = Vector2.Distance(oldTouch1.position, oldTouch2.position);//获取上一次两点之间的距离
            float currentDistance = Vector2.Distance(tempTouch1.position, tempTouch2.position); //获取最新两点之间的距离
            float offset = currentDistance - oldDistance;
            // The change in finger distance in pixels is divided by 100, so spreading from 200 to
            // 300 pixels adds 1 to the x and y scale, while z is forced to 1.
            float scaleFactor = offset / 100f;
            Vector3 localScale = transform.localScale;
            Vector3 scale = new Vector3(localScale.x + scaleFactor, localScale.y + scaleFactor, 1);
            // A step that would take the scale outside the range from the original scale to
            // zoomLimit is dropped entirely rather than clamped.
            if (scale.x >= orgLocalScale.x && scale.y >= orgLocalScale.y && scale.x <= zoomLimit && scale.y <= zoomLimit)
            {
                transform.localScale = scale;
            }
            // The baseline advances only on frames treated as a pinch; frames with a wider
            // horizontal spread keep the earlier pair.
            oldTouch1 = tempTouch1;
            oldTouch2 = tempTouch2;
        }
    }

    private void OnTouchMove()
    {
        Touch t = Input.GetTouch(0);
        switch (t.phase)
        {
            case TouchPhase.Began:
                currFingerId = t.fingerId;
                fp = t.position;
                break;

            case TouchPhase.Moved:
                // Only the finger recorded at Began moves the item.
                if (currFingerId == t.fingerId)
                {
                    TranslateGameObject(t.deltaPosition);
                }
                break;
            case TouchPhase.Stationary:
                break;

            case TouchPhase.Ended:
                break;
        }
    }

    /// <summary>
    /// 缓动效果
    /// </summary>
    /// <param name="touchDeltaPosition"></param>
    private void TranslateGameObject(Vector2 touchDeltaPosition)
    {
        //从触摸屏获得输入的两个触摸之间差异
        float y = touchDeltaPosition.y * speed;
        // deltaPosition is this frame's movement in pixels, so with speed 0.01 a 50 pixel move
        // shifts the item 0.5 units along its local axes.
        float x = touchDeltaPosition.x * speed;
        //根据触摸变化移动物体
        transform.Translate(x, y, 0);
    }

    /// <summary>
    /// 限制拖拽范围
    /// </summary>
    void LateUpdate()
    {
        // Runs every frame, whether dragging or not; clamping viewport x and y to 0-1 keeps the
        // item's pivot on screen, while z keeps its depth.
        Vector3 pos = mainCamera.WorldToViewportPoint(transform.position);//世界坐标系转换到窗口坐标系
        pos.y = Mathf.Clamp01(pos.y);//限制值在0-1之内，
        pos.x = Mathf.Clamp01(pos.x);
        transform.position = mainCamera.ViewportToWorldPoint(pos);
    }

    public void OnDrag()
    {
        isDragging = true;
        currItemId = magazineItemId;
        if (bgSelectedImg != null)
        {
            bgSelectedImg.SetActive(true);
        }
    }

    public void OnEndDrag()
    {
        isDragging = false;
        currItemId = -1;
        if (bgSelectedImg != null)
        {
            bgSelectedImg.SetActive(false);
        }
    }
}
