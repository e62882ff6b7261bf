/*
 * Reads the vertical axis each frame and, each physics step, pushes ForceBody up or down with
 * ForceStrength while scaling DisplayTransform's y to 1.5 or 0.5, or 1 when idle.
 */
using UnityEngine;
public class UpDownForce : MonoBehaviour {
	public Rigidbody2D ForceBody;
	public float ForceStrength;
	public ForceMode2D ForceMode;
	public Transform DisplayTransform;

  float inp;
  void Update() {
    inp=Input.GetAxis("Vertical");
  }

	void FixedUpdate () {
    if (inp>0) {
      ForceBody.AddForce(Vector2.up*ForceStrength, ForceMode);
      DisplayTransform.localScale=new Vector3(1, 1.5f, 1);

    }
    else if (inp<0) {
      ForceBody.AddForce(Vector2.down*ForceStrength, ForceMode);
      DisplayTransform.localScale=new Vector3(1, 0.5f, 1);
    }
    else {
      DisplayTransform.localScale=Vector3.one;
    }
	}
}
