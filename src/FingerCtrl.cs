/*
 * Turns touch gestures over a UI area into texture notifications. A one-finger drag posts
 * "ChangeDirection" offsets scaled to the area's size. A two-finger pinch adjusts a clamped scale
 * value and posts it as "ChangeSizeForFinger". The scale starts from the current material's
 * "_FabTex" scale when enabled and is overwritten whenever a "ChangeDistance" notification
 * arrives. m_IsSingleFinger links the two paths: once a pinch starts, drags stop posting until
 * every finger lifts.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FingerCtrl : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	[SerializeField] RectTransform rect;
	Vector2 lastPos;
	Vector2 oldPosition1;
	Vector2 oldPosition2;
	bool m_IsSingleFinger = true;
	/// <summary>
	/// Current texture scale, clamped to between 0.5 and 100 after each pinch step.
	/// </summary>
	float distance = 1;
	float scaleFactor = 0.02f;
	float maxDistance = 100;
	float minDistance = 0.5f;

	public void OnBeginDrag(PointerEventData eventData)
	{
		lastPos = eventData.position; ;
	}
	public void OnDrag(PointerEventData eventData)
	{
		if (m_IsSingleFinger)
		{
            var pos = lastPos - eventData.position;
			lastPos = eventData.position;
			// Movement is taken as last minus current and divided by the area's size. So dragging
			// 100 px right across a 500 px wide area posts x = -0.2.
			float x = pos.x * 1 / rect.rect.width;
			float y = pos.y * 1 / rect.rect.height;
			ObserverNotificationCenter.Instance.PostNotify("ChangeDirection", x, y);
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
	}
	void Start()
	{
		ObserverNotificationCenter.Instance.AddObserver(this, "ChangeDistance", ChangeDistance);
	}

	void OnDestroy()
	{
		ObserverNotificationCenter.Instance.RemoveObserver(this, "ChangeDistance");
	}

	// Keeps the pinch starting from the scale the slider set.
	void ChangeDistance(object[] obj)
	{
		distance = (float)obj[0];
	}

	void OnEnable()
	{
		distance = Player.Instance.curMaterial.GetTextureScale("_FabTex").x;
	}

	void Update()
	{
		if (Input.touchCount == 1)
		{
			Debug.LogError("one finger");
		}
		else if (Input.touchCount > 1)
		{
			Debug.LogError(" two finger");
			// On the first frame with two fingers, or when a finger comes down again, the start
			// positions are captured so the first scale delta is zero.
			if (m_IsSingleFinger || Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began)
			{
				oldPosition1 = Input.GetTouch(0).position;
				oldPosition2 = Input.GetTouch(1).position;
			}

			if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved)
			{
				ScaleTexture();
			}
			m_IsSingleFinger = false;
		}
		else
		{
			// Reset only when no finger is down. With one finger left after a pinch, the flag
			// stays false.
			if (m_IsSingleFinger == false)
			{
				m_IsSingleFinger = true;
			}
		}
	}
	private void ScaleTexture()
	{
		Vector2 tempPosition1 = Input.GetTouch(0).position;
		Vector2 tempPosition2 = Input.GetTouch(1).position;
		var newDis = Vector3.Distance(tempPosition1, tempPosition2);
		var oldDis = Vector3.Distance(oldPosition1, oldPosition2);
		var offsetDis = newDis - oldDis;
		// Spreading the fingers lowers the value. A gap 50 px wider in a frame of 0.02 s subtracts
		// 50 × 0.02 × 0.02 = 0.02.
		distance -= offsetDis * scaleFactor * Time.deltaTime;
		Debug.LogError(distance);
		distance = Mathf.Clamp(distance, minDistance, maxDistance);
		Debug.LogError(distance);
		oldPosition1 = tempPosition1;
		oldPosition2 = tempPosition2;
		ObserverNotificationCenter.Instance.PostNotify("ChangeSizeForFinger", distance);
		
	}
}
