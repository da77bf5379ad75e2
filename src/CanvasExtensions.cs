using UnityEngine;
using UnityEngine.UI;

internal static class CanvasExtensions
{
	public static void ChangeIamgeSize(this RawImage image, Texture2D t, float tarWidth, float tarHeight)
	{
		Player.Instance.ChangeIamgeSize(t, image, tarWidth, tarHeight);
	}

	/// <summary>
	/// Size the image's size to parent's size area.
	/// </summary>
	/// <param name="image"></param>
	/// <param name="padding">Padding of the image area in percent</param>
	/// <returns></returns>
	public static Vector2 SizeToParent(this RawImage image, float padding = 0f)
	{
		// Starts from the parent's transform so the image's own RectTransform is skipped.
		var parent = image.transform.parent.GetComponentInParent<RectTransform>();
		var imageTransform = image.GetComponent<RectTransform>();
		if (!parent)
		{
			return imageTransform.sizeDelta;
		}

		padding = 1 - padding;
		float w = 0, h = 0;
		// Texture is required; a null texture or zero height makes this fail or divide by zero.
		var ratio = (float)image.texture.width / (float)image.texture.height;
		var bounds = new Rect(0f, 0f, parent.rect.width, parent.rect.height);
		// At 90 or 270 degrees the width and height swap, so bounds are swapped to match.
		if (Mathf.RoundToInt(imageTransform.eulerAngles.z) % 180 == 90)
		{
			//Invert the bounds if the image is rotated
			bounds.size = new Vector2(bounds.height, bounds.width);
		}

		//Size by height first
		h = bounds.height * padding;
		w = h * ratio;
		// Example: bounds 400x300, ratio 2 gives h 300, w 600 too wide, so w 400 and h 200.
		if (w > bounds.width * padding)
		{ //If it doesn't fit, fallback to width;
			w = bounds.width * padding;
			h = w / ratio;
		}

		imageTransform.sizeDelta = new Vector2(w, h);
		return imageTransform.sizeDelta;
	}
}
