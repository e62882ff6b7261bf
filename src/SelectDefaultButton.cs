using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
/// <summary>
/// Selects SelectIfNoSelection once no active object has been selected for SelectDelay seconds; an
/// active selection rewinds the countdown.
/// </summary>
public class SelectDefaultButton : MonoBehaviour {
  public Button SelectIfNoSelection;
  public float SelectDelay;

  /// <summary>
  /// Starts at zero, so an empty initial selection is replaced at once.
  /// </summary>
  float t;
  void Update() {
    if(EventSystem.current==null) {
      return;
    }
    var selected = EventSystem.current.currentSelectedGameObject;
    if(selected!=null && selected.activeInHierarchy) {
      t = SelectDelay;
    }
    else {
      t-=Time.deltaTime;
      if(t<=0) {
        SelectIfNoSelection.Select();
      }
    }
  }
}
