/*
 * Each time this component is enabled, selects ObjectToSelect if one is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class SelectOnEnable : MonoBehaviour {
  public Selectable ObjectToSelect;

  void OnEnable() {
    if (ObjectToSelect) {
      ObjectToSelect.Select();
    }
  }
}
