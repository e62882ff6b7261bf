/*
 * Shows a jump's score in a child UI Text as a popup. When the trick level is above one, it plays
 * the base score, then the multiplier as "x" plus the number, then the total, each with its own
 * pop-in, hold and grow-out. Otherwise it shows the score once across the whole time. Animate
 * restarts any running sequence, and the text is transparent between runs.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays a jump's score/earnings with an animating popup.
/// </summary>
public class JumpScoreAnimation : MonoBehaviour
{
    #region Inspector

    /// <summary>
    /// The total amount of time the animation should take.
    /// </summary>
    public float AnimationTime;

    #endregion



    private Text displayText;
    private Color textColor;

    private Coroutine currentAnim;


    /// <summary>
    /// Triggers the animation of the specified jump results.
    /// </summary>
    public void Animate(JumpStats jumpResults)
    {
        if (currentAnim != null)
        {
            StopCoroutine(currentAnim);
        }
        // Clamping the multiplier to at least 1 keeps the division defined. Integer division drops
        // the remainder: with Score 250 and TrickLevel 3, the base shows 83 and the total shows
        // 249.
        int score = jumpResults.Score,
            multiplier = Mathf.Max(jumpResults.TrickLevel, 1);
        currentAnim = StartCoroutine(animate(score / multiplier, multiplier));
    }


    private void Awake()
    {
        displayText = GetComponentInChildren<Text>();
        textColor = displayText.color;
        textColor.a = 0.0f;
        displayText.color = textColor;
    }

    private System.Collections.IEnumerator animate(int baseScore, int multiplier)
    {
        int total = baseScore * multiplier;
        // Each of the three items gets a third of AnimationTime, with 20% of that spent popping in
        // and 30% growing out. With AnimationTime 3, each item has 0.2 s in, 0.5 s shown and 0.3 s
        // out.
        float singleItemTime = AnimationTime / 3.0f;
        float inTime = singleItemTime * 0.2f,
              outTime = singleItemTime * 0.3f;

        // A lone score uses the same in and out times but holds for the rest of the full
        // AnimationTime.
        if (multiplier <= 1)
        {
            yield return animateOne(baseScore.ToString("N0"), inTime,
                                    AnimationTime - (inTime + outTime), outTime);
        }
        else
        {
            yield return animateOne(baseScore.ToString("N0"), inTime,
                                    singleItemTime - (inTime + outTime), outTime);
            yield return animateOne("x" + multiplier, inTime,
                                    singleItemTime - (inTime + outTime), outTime);

            yield return animateOne(total.ToString("N0"), inTime,
                                    singleItemTime - (inTime + outTime), outTime);
        }

        currentAnim = null;
    }
    private System.Collections.IEnumerator animateOne(string text,
                                                       float popupSecs,
                                                       float showSecs,
                                                       float fadeOutSecs)
    {
        displayText.text = text;
        displayText.transform.localScale = Vector3.zero;
        textColor.a = 1.0f;
        displayText.color = textColor;

        //Pop-in.
        for (float t = Time.deltaTime; t < popupSecs; t += Time.deltaTime)
        {
            yield return null;
            displayText.transform.localScale = Vector3.one * Mathf.Clamp01(t / popupSecs);
        }

        //Stay on-screen.
        for (float t = Time.deltaTime; t < showSecs; t += Time.deltaTime)
        {
            yield return null;
        }

        //Grow, then hide.
        for (float t = Time.deltaTime; t < fadeOutSecs; t += Time.deltaTime)
        {
            yield return null;
            var fadePercent = Mathf.Clamp01(t / fadeOutSecs);
            displayText.transform.localScale = Vector3.one * (1.0f + fadePercent);
        }
        // Alpha is zeroed only after the grow phase, so the text disappears at about double size
        // instead of fading.
        textColor.a = 0.0f;
        displayText.color = textColor;
    }
}
