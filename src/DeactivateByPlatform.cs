/*
 * On each enable, deactivates its game object by platform: on TV platforms when DeactivateTV is
 * set, and elsewhere when DeactivateMobile is set.
 */
using UnityEngine;
public class DeactivateByPlatform : MonoBehaviour {
  public bool DeactivateWebGL=false;
  public bool DeactivateTV=false;
  public bool DeactivateMobile=false;
  public bool DeactivateTVOS=false;

  private void OnEnable() {
    var isTV = PlatformDetectionHelpers.IsTvPlatform();
    bool deactivate = false;

    if (!isTV) {
      deactivate=DeactivateMobile;
    }

    if (DeactivateTV && isTV) {
      deactivate = true;
    }

    if (deactivate) {
      gameObject.SetActive(false);
    }
  }
}
