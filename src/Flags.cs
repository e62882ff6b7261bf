using UnityEngine;

/// <summary>
/// Places a custom-specified flag/objects at the first and final contact around the player.
/// </summary>
public class Flags : MonoBehaviour
{
    public GameObject FirstPointMarker;
    public GameObject FinalPointMarker;

    /// <summary>
    /// Resets internal tracking of marker objects.  Should usually be called at the beginning of every attempt.
    /// </summary>
    public void Reset()
    {
        // Destroy is deferred to the end of the frame, so the fields are cleared for a hit in
        // this frame to make new markers.
        if (firstPointMarker != null)
            Destroy(firstPointMarker.gameObject);
        if (finalPointMarker != null)
            Destroy(finalPointMarker.gameObject);
        firstPointMarker = finalPointMarker = null;
    }

    public void SetFirstHit(Vector3 pt, float distance)
    {
        // Markers are created once and then moved, so repeated hits update one object instead of
        // piling up copies.
        if (firstPointMarker == null)
            firstPointMarker = GameObject.Instantiate(FirstPointMarker);
        setupTracker(firstPointMarker, pt, distance);
    }
    public void SetFinalHit(Vector3 pt, float distance)
    {
        if (finalPointMarker == null)
            finalPointMarker = GameObject.Instantiate(FinalPointMarker);
        setupTracker(finalPointMarker, pt, distance);
    }
    private void setupTracker(GameObject tracker, Vector3 contactPoint, float distance)
    {
        // Parented to this object so the markers move with it.
        tracker.transform.parent = transform;
        tracker.transform.position = contactPoint;
        var t = tracker.GetComponentInChildren<TextMesh>();
        if (t != null)
        {
            // Distance is shown with one decimal place, for example 12.345 becomes 12.3.
            t.text = distance.ToString("0.0");
        }
    }


    private GameObject firstPointMarker;
    private GameObject finalPointMarker;
}
