using UnityEngine;

/// <summary>
/// Continuously changes a transform's angular rotation.
/// </summary>
public class Rotate : MonoBehaviour
{
    /// <summary>
    /// How many degrees to rotate around X/Y/Z per second.
    /// </summary>
    public Vector3 AngularRotation;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Multiplying on the right applies the rotation in local axes, and deltaTime makes the
        // rate per second.
        transform.localRotation *= Quaternion.Euler(AngularRotation * Time.deltaTime);
    }
}
