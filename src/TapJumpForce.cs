/*
 * Implements a charge-and-release jump. While mouse button 0 is held, Update raises power from 0
 * to 1 over SecsToFullPow seconds, squashes DisplayTransform by up to half and shows power on the
 * slider, and FixedUpdate pushes the body down. On release, FixedUpdate applies one upward impulse
 * scaled by power and then resets power.
 */
using UnityEngine;

public class TapJumpForce : MonoBehaviour {

    public Rigidbody2D ForceBody;
    public float ForceStrengthDown, ForceStrengthJump;
    public UnityEngine.UI.Slider PowDisplay;
    public Transform DisplayTransform;
    public float SecsToFullPow;

    bool crouching = false;
    bool jumping = false;
    float power = 0f;

    void Update() {
        crouching = Input.GetMouseButton(0);
        if (crouching) {
            // For example, with SecsToFullPow at 2, one second of holding gives power 0.5 and a y
            // scale of 0.75.
            power = Mathf.Clamp01(power + Time.deltaTime / SecsToFullPow);
            DisplayTransform.localScale = new Vector3(1, 1 - power /2, 1);
        } else {
            DisplayTransform.localScale = Vector3.one;
            jumping = power > 0;
        }
        PowDisplay.value = power;
    }

    void FixedUpdate() {
        if (crouching) {
            ForceBody.AddForce(Vector2.down * ForceStrengthDown);
        }

        if (jumping) {
            ForceBody.AddForce(Vector2.up * power * ForceStrengthJump, ForceMode2D.Impulse);
            power = 0;
            jumping = false;
        }
    }

}
