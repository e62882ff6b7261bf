/*
 * Turns cancel into a click on ClickOnCancel: an event-system cancel while this object is
 * selected, or Escape polled each frame when EscKeyCancels, sends a pointer click to its game
 * object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class DoClickOnCancel : MonoBehaviour, ICancelHandler {
  public Selectable ClickOnCancel;
  public bool EscKeyCancels;
  public void OnCancel(BaseEventData eventData) {
    Debug.Log("Cancel pressed on "+eventData.selectedObject.GetFullName());
    clickButton();
  }

  void Update() {
    if(EscKeyCancels) {
      if(Input.GetKeyDown(KeyCode.Escape)) {
        clickButton();
      }
    }
  }

  void clickButton() {
    ExecuteEvents.Execute(ClickOnCancel.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
  }
}
