using UnityEngine;
using System.Collections.Generic;


public enum UpdateTypes
{
    UPDATE, FIXED_UPDATE, LATE_UPDATE
}
/// <summary>
/// A camera that tries to keep nearby game-objects in frame, and can easily be used to create
///     a multi-player 2D game camera.
/// Can also be switched to a fixed mode that copies a target transform.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraFollow : MonoBehaviour
{
    /// <summary>
    /// Approximate time for the camera to catch up with its target.
    /// </summary>
    private const float TransitionTimeSecs = 0.08f;

    #region Public members

    /// <summary>
    /// Should the camera movement happen at Update(), LateUpdate(), or FixedUpdate()?
    /// </summary>
    public UpdateTypes UpdateType;

    /// <summary>
    /// The transform whose position and rotation the camera copies while in fixed mode.
    /// </summary>
    public Transform FixedCamTarget;

    /// <summary>
    /// Vertical distance between the camera viewport and the Transform it's following.
    /// </summary>
    public float VerticalPadding;
    /// <summary>
    /// Horizontal distance between the camera viewport and the Transform it's following.
    /// </summary>
    public float HorizontalPadding;

    /// <summary>
    /// The cam to move around to follow the player.
    /// </summary>
    public Camera Camera { get { return cam; } }

    #region Edges

    /// <summary>
    /// Turns off any edge-locking that was done.
    /// </summary>
    public void ResetLimits()
    {
        for (int i = 0; i < limiting.Length; ++i)
            limiting[i] = false;
    }

    /// <summary>
    /// Locks the camera to stay within the given bound, no matter what it's following.
    /// </summary>
    public void SetLimitLeft(float value) { limiting[0] = true; limits[0] = value; }
    /// <summary>
    /// Locks the camera to stay within the given bound, no matter what it's following.
    /// </summary>
    public void SetLimitRight(float value) { limiting[1] = true; limits[1] = value; }
    /// <summary>
    /// Locks the camera to stay within the given bound, no matter what it's following.
    /// </summary>
    public void SetLimitBottom(float value) { limiting[2] = true; limits[2] = value; }
    /// <summary>
    /// Locks the camera to stay within the given bound, no matter what it's following.
    /// </summary>
    public void SetLimitTop(float value) { limiting[3] = true; limits[3] = value; }

    #endregion

    /// <summary>
    /// Used to get the edges of the current camera viewport.
    ///     Before anything changes the camera in Update/LateUpdate/FixedUpdate, this won't be correct.
    /// </summary>
    public Vector2 CurrentCameraSize { get; private set; }

    #region Tracked objects

    /// <summary>
    /// Adds a Transform that should stay on-screen.
    /// </summary>
    public void SetTrackedObject(Transform objectInCamView)
    {
        ObjectsToDisplay.Add(objectInCamView);
    }

    /// <summary>
    /// Adds several Transforms that should stay on-screen.
    /// </summary>
    public void SetTrackedObjects(IEnumerable<Transform> objectsInCamView)
    {
        ObjectsToDisplay.AddRange(objectsInCamView);
    }

    /// <summary>
    /// Stops tracking every object.
    /// </summary>
    public void ResetTrackedObjects()
    {
        ObjectsToDisplay.Clear();
    }

    /// <summary>
    /// Describes the names and positions of every tracked object.
    /// </summary>
    public string PrintTrackedObjects()
    {
        string result = "CamFollow tracking " + ObjectsToDisplay.Count + " objects:";
        for (int i = 0; i < ObjectsToDisplay.Count; ++i)
        {
            result += "\n name=" + ObjectsToDisplay[i].name + ", pos=" + ObjectsToDisplay[i].position;
        }
        return result;
    }

    #endregion

    /// <summary>
    /// Switches between following the tracked objects and copying FixedCamTarget.
    /// </summary>
    public void ChangeMode(bool useFixedMode)
    {
        isFixedMode = useFixedMode;
    }

    /// <summary>
    /// Immediately moves the camera to its target, without interpolating.
    /// </summary>
    public void SetCamera()
    {
        updateCam(false);
    }

    #endregion


    private Camera cam;
    private bool isFixedMode;

    /// <summary>
    /// Each of these Transforms will stay on-screen.
    /// </summary>
    private readonly List<Transform> ObjectsToDisplay = new List<Transform>();

    /// <summary>
    /// Left, right, bottom, top.
    /// </summary>
    private bool[] limiting = new bool[4];
    private float[] limits = new float[4];

    /// <summary>
    /// Shared static buffer reused by every instance to avoid allocating per frame; only valid
    /// within one calculateTargetBounds call.
    /// </summary>
    private static readonly List<Renderer> displayRenderers = new List<Renderer>();


    #region Unity functions

    private void Awake()
    {
        cam = GetComponent<Camera>();
    }

    private void Update()
    {
        if (UpdateType == UpdateTypes.UPDATE)
            updateCam(true);
    }
    private void FixedUpdate()
    {
        if (UpdateType == UpdateTypes.FIXED_UPDATE)
            updateCam(true);
    }
    private void LateUpdate()
    {
        if (UpdateType == UpdateTypes.LATE_UPDATE)
            updateCam(true);
    }

    #endregion


    private void updateCam(bool interpolate)
    {
        Vector3 startPos = transform.position;
        Vector3 targetPos;
        Quaternion targetRot;

        if (isFixedMode)
        {
            // Fixed mode requires FixedCamTarget to be set.
            targetPos = FixedCamTarget.position;
            targetRot = FixedCamTarget.rotation;
            // Fixed mode always snaps, ignoring the interpolate argument.
            interpolate = false;
        }
        else
        {
            targetRot = Quaternion.identity;
            Bounds targetBounds = calculateTargetBounds();
            targetPos = getCamPositionForBounds(targetBounds);
            // The camera is moved to the unclamped pose first because ensureCameraWithinLimits
            // reads transform.position and the viewport at that spot; startPos keeps the real
            // origin for the lerp.
            transform.position = targetPos;
            targetPos = ensureCameraWithinLimits();
        }

        // With TransitionTimeSecs 0.08 and a 0.016s frame, the camera moves 20% of the remaining
        // distance each frame.
        float lerp = interpolate ? Mathf.Clamp01(Time.deltaTime / TransitionTimeSecs) : 1.0f;
        transform.rotation = Quaternion.Lerp(transform.rotation, targetRot, lerp);
        transform.position = Vector3.Lerp(startPos, targetPos, lerp);

        // Visible height at z=0 from a camera looking down +Z; for z=-10 and a 60° FOV this is
        // about 11.5.
        float height = 2.0f * -transform.position.z * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        CurrentCameraSize = new Vector2(cam.aspect * height, height);
    }

    private Vector3 limitPoint(Vector3 pt)
    {
        if (limiting[0] && pt.x < limits[0])
            pt.x = limits[0];
        if (limiting[1] && pt.x > limits[1])
            pt.x = limits[1];
        if (limiting[2] && pt.y < limits[2])
            pt.y = limits[2];
        if (limiting[3] && pt.y > limits[3])
            pt.y = limits[3];
        return pt;
    }

    private void encapsulate(ref Bounds bounds, Vector3 pt)
    {
        bounds.Encapsulate(limitPoint(pt));
    }

    private Bounds calculateTargetBounds()
    {
        // With nothing tracked, the empty bounds aims the camera at the origin with z 0.
        if (ObjectsToDisplay.Count == 0)
            return new Bounds();

        // Seeding with the first position instead of a default Bounds keeps the origin out of the
        // box.
        Bounds bounds = new Bounds(limitPoint(ObjectsToDisplay[0].position), Vector3.zero);
        for (int i = 0; i < ObjectsToDisplay.Count; ++i)
        {
            if (i > 0)
                encapsulate(ref bounds, ObjectsToDisplay[i].position);

            displayRenderers.Clear();
            ObjectsToDisplay[i].GetComponentsInChildren<Renderer>(displayRenderers);
            for (int j = 0; j < displayRenderers.Count; ++j)
            {
                // Renderers with zero extents are skipped so they can't stretch the box toward
                // their pivot.
                if (displayRenderers[j].bounds.extents == Vector3.zero)
                    continue;

                encapsulate(ref bounds, displayRenderers[j].bounds.min);
                encapsulate(ref bounds, displayRenderers[j].bounds.max);
            }
        }

        Vector3 padding = new Vector3(HorizontalPadding, VerticalPadding, 0.0f);
        // Padding is applied after all points, and limitPoint can clip it away at a locked edge.
        encapsulate(ref bounds, bounds.min - padding);
        encapsulate(ref bounds, bounds.max + padding);

        displayRenderers.Clear();
        return bounds;
    }

    private Vector3 getCamPositionForBounds(Bounds boundsToEncapsulate)
    {
        float width = boundsToEncapsulate.max.x - boundsToEncapsulate.min.x,
              height = boundsToEncapsulate.max.y - boundsToEncapsulate.min.y;
        Vector3 pos = boundsToEncapsulate.center;

        // The camera backs off far enough for whichever of width (converted via aspect) or height
        // is the binding dimension.
        if (width / cam.aspect > height)
            pos.z = -1.0f * (width / cam.aspect) * 0.5f / Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        else
            pos.z = -1.0f * height * 0.5f / Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);

        return pos;
    }

    private Vector3 ensureCameraWithinLimits()
    {
        Vector3 pos = transform.position;
        Vector3 bottomLeft = cam.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, -transform.position.z)),
                topRight = cam.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, -transform.position.z));

        // Right and top are checked before left and bottom, so when the view is wider than the
        // limits, the left/bottom edge wins.
        if (limiting[1] && topRight.x > limits[1])
            pos.x += limits[1] - topRight.x;
        if (limiting[3] && topRight.y > limits[3])
            pos.y += limits[3] - topRight.y;
        if (limiting[0] && bottomLeft.x + pos.x - transform.position.x < limits[0])
            pos.x = transform.position.x + limits[0] - bottomLeft.x;
        if (limiting[2] && bottomLeft.y + pos.y - transform.position.y < limits[2])
            pos.y = transform.position.y + limits[2] - bottomLeft.y;

        return pos;
    }
}
