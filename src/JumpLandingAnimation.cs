/*
 * Plays a popup on the UI Text on this object: it scales up from zero, holds, then fades out while
 * growing to double size. Awake hides the text by zeroing its alpha. A second Animate call stops
 * the running coroutine and restarts from zero scale.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays a jump's landing animation text.
/// </summary>
public class JumpLandingAnimation : MonoBehaviour
{
    public Camera SceneCamera;
    /// <summary>
    /// The total amount of time the animation should take.
    /// </summary>
    public float AnimationTime;
    private Text displayText;
    private Coroutine currentAnim;


    /// <summary>
    /// Triggers the animation of the component's current score.
    /// </summary>
    public void Animate()
    {
        // Stopping first keeps two coroutines from writing scale and alpha at once.
        if (currentAnim != null)
        {
            StopCoroutine(currentAnim);
        }
        currentAnim = StartCoroutine(animate());
    }


    private void Awake()
    {
        displayText = GetComponent<Text>();
        var c = displayText.color;
        c.a = 0;
        displayText.color = c;
    }

    private System.Collections.IEnumerator animate()
    {
        // With AnimationTime 2, the growth takes 0.6 s, the fade takes 0.2 s, and the hold fills
        // the remaining 1.2 s.
        float scaleTime = AnimationTime * .3f,
            fadeTime = AnimationTime * .1f;

        transform.localScale = Vector3.zero;
        var c = displayText.color;
        c.a = 1;
        displayText.color = c;

        for (float t = 0; t <= scaleTime; )
        {
            t += Time.deltaTime;
            transform.localScale = Vector3.one * Mathf.Clamp01(t / scaleTime);
            yield return null;
        }
        for (float t = 0; t <= AnimationTime - scaleTime - fadeTime; )
        {
            t += Time.deltaTime;
            yield return null;
        }
        for (float t = 0; t <= fadeTime; )
        {
            t += Time.deltaTime;
            float p = Mathf.Clamp01(t / fadeTime);
            c.a = 1 - p;
            displayText.color = c;
            transform.localScale = Vector3.one * (1 + p);
            yield return null;
        }

        // Cleared so the next Animate does not stop a finished coroutine.
        currentAnim = null;
    }
}
