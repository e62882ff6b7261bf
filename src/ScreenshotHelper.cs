/*
 * Renders a camera into an offscreen texture of the configured size, copies its pixels into a new
 * Texture2D and appends that to a growing array. Screenshot checks the size and starts a
 * coroutine, and the render texture is kept between calls.
 */
using System.Collections;
using UnityEngine;

public class ScreenshotHelper : MonoBehaviour
{
	public int ScreenshotWidth, ScreenshotHeight;

	public Texture2D[] ScreenshotsTaken { get; private set; }

	RenderTexture rt;

	public void Screenshot(Camera cam)
	{
		if (ScreenshotWidth <= 0 || ScreenshotHeight <= 0)
		{
			Debug.LogError("Cannot take screenshot with invalid width,height=" + ScreenshotWidth + "," + ScreenshotHeight);
			return;
		}

		StartCoroutine(screenshotRoutine(cam));
	}

	public void ClearScreenshots()
	{
		// An empty array rather than null lets increaseScreenshotArray read Length on the first
		// capture.
		ScreenshotsTaken = new Texture2D[0];
	}

	private void Awake()
	{
		ClearScreenshots();
	}

	private void increaseScreenshotArray()
	{
		// Grows by exactly one, copying old entries; with two shots the new array has three slots
		// and the caller fills index 2.
		Texture2D[] newArr = new Texture2D[ScreenshotsTaken.Length + 1];
		if (ScreenshotsTaken.Length > 0)
		{
			System.Array.Copy(ScreenshotsTaken, newArr, ScreenshotsTaken.Length);
		}
		ScreenshotsTaken = newArr;
	}

	private IEnumerator screenshotRoutine(Camera cam)
	{
		// A render texture lost by the graphics device, or of another size, is released and
		// rebuilt at the current size.
		if (rt == null || !rt.IsCreated() || rt.width != ScreenshotWidth || rt.height != ScreenshotHeight)
		{
			if (rt != null)
			{
				rt.Release();
			}
			rt = new RenderTexture(ScreenshotWidth, ScreenshotHeight, 24, RenderTextureFormat.ARGB32);
		}

		cam.targetTexture = rt;
		// ReadPixels copies from the active render texture, so this must be set before reading.
		RenderTexture.active = rt;

		Debug.Log("Rendering screenshot...");
		cam.Render();

		Texture2D newTex = new Texture2D(ScreenshotWidth, ScreenshotHeight, TextureFormat.ARGB32, false);
		newTex.ReadPixels(new Rect(0, 0, ScreenshotWidth, ScreenshotHeight), 0, 0, false);
		newTex.Apply();

		cam.targetTexture = null;
		RenderTexture.active = null;

		// The texture is added a frame later, so it is not yet in ScreenshotsTaken when Screenshot
		// returns.
		yield return null;

		increaseScreenshotArray();
		ScreenshotsTaken[ScreenshotsTaken.Length - 1] = newTex;

		Debug.Log("Screenshot saved. count=" + ScreenshotsTaken.Length);
	}
}
