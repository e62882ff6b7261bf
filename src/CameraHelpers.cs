/*
 * Converts between camera distance and visible frustum size for a perspective camera: height is
 * 2·distance·tan(fov/2), width is aspect times height; the inverse uses whichever dimension needs
 * more distance.
 */
using UnityEngine;
public static class CameraHelpers {
  public static Vector2 GetSizeAtDistance(this Camera cam, float distance) {
    var frustrumHeight = 2.0f * distance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
    return new Vector2(cam.aspect*frustrumHeight, frustrumHeight);
  }

  public static float GetDistanceForSize(this Camera cam, Vector2 frustrumSize) {
    if (frustrumSize.x/cam.aspect > frustrumSize.y) {
      return frustrumSize.x/cam.aspect * 0.5f / Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
    }
    else {
      return frustrumSize.y * 0.5f / Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
    }
  }
}
