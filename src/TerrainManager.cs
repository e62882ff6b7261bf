/*
 * Keeps an endlessly extending terrain, built by a TerrainBuilder, in step with its edge collider,
 * meshes and pooled trees. Reset starts a new world. The height and slope queries call
 * EnsureMaximumX first, which appends random wave chunks ahead of the query point, or flat ground
 * once SetEnding has run, and then rebuilds the collider and meshes in setupPhysics. Update copies
 * the builder's full point list into terrainPoints, which every query searches. SetMinimumX trims
 * the collider and culls trees behind the given x at the next rebuild.
 */
using UnityEngine;
using System.Collections.Generic;

public class TerrainManager : MonoBehaviour {

    public MeshFilter SlopeSurfaceMesh;
    public MeshFilter SideWallMesh;
    public MeshFilter EdgeCapMesh;

    public InstanceMgr<Transform> treesInstanceMgr;
    public TerrainBuilder Terrain { get; private set; }

    private EdgeCollider2D physics;
    private bool ending;

    public GameObject treeSample;

    private List<Vector2> terrainPoints = new List<Vector2>();
    private List<Vector2> pointsTemp = new List<Vector2>();

    /// <summary>
    /// Points left of this x are excluded from the collider and meshes, and set the limit for tree
    /// culling in setupPhysics.
    /// </summary>
    private float minPosX = float.NegativeInfinity;

    /// <summary>
    /// Multiplies the length of each generated chunk.
    /// </summary>
    internal float HillScale = 1;

    public Vector2 GetPoint(int index) {
        if (index < 0 || index >= terrainPoints.Count) {
            Debug.LogWarning("couldnt get point at index=" + index);
            return Vector2.zero;
        }
        return terrainPoints[index];
    }

    public void SetMinimumX(float posX) {
        minPosX = posX;
    }

    /// <summary>
    /// The 5 of padding is applied twice, so generation starts when the builder ends within 10 of
    /// the request: for a request at 100, nothing happens while its max x is above 110.
    /// </summary>
    public void EnsureMaximumX(float posX) {
        posX += 5.0f;
        // create level chunk if getting to end
        float backLimit = Terrain.GetMaxPoint().x;
        if (backLimit > posX + 5.0f) {
            return;
        }

        // this is the end of the road...
        if (ending) {
            Terrain.AddFlat(100);
        } else {
            // Appends chunks until x passes posX + 5. Each chunk is 50 to 80 long times HillScale,
            // and x starts at the builder's old end so that trees land on the new chunk.
            for (float x = backLimit; x < posX + 5.0f;) {
                // generate the level
                float chunkLength = ((UnityEngine.Random.value * 30) + 50) * HillScale;

                // The amplitude is the chunk length divided by 7 to 11; for example, a 70-long
                // chunk with a divisor of 10 gets amplitude 7, across 2 cycles.
                float cyclesRand = (UnityEngine.Random.value * 4) + 7;
                Terrain.AddWave(chunkLength, 2, chunkLength / cyclesRand);
                // randomly add trees
                for (int i = 0, count = UnityEngine.Random.Range(3, 5); i < count; i++) {
                    addTree(x + UnityEngine.Random.value * chunkLength, UnityEngine.Random.value < .2);
                }

                x += chunkLength;
            }
        }
        // reset the physics
        setupPhysics();
        // Refreshes terrainPoints at once, so the caller's search already sees the new points.
        Update();
    }

    /// <summary>
    /// Builds a fresh builder with the start section plus a 100-long wave, so queries have points
    /// to search right after a reset.
    /// </summary>
    public void Reset() {
        // Trees placed for the old terrain go back to the pool.
        foreach (Transform tree in treesInstanceMgr.GetAllInstances())
            tree.gameObject.SetActive(false);
        ending = false;
        Terrain = new TerrainBuilder();
        minPosX = float.NegativeInfinity;
        Terrain.createInfiniteWorldStart();

        Terrain.AddWave(100, 4, 4);
        setupPhysics();
        Update();
    }

    /// <summary>
    /// Appends a short wave, 100 of flat and a ramp 25 high. The ending flag makes any later
    /// extension add only flat ground.
    /// </summary>
    public void SetEnding() {
        ending = true;

        Terrain.AddWave(40f, 1, 5);
        Terrain.AddFlat(100);
        Terrain.AddRamp(25);
        setupPhysics();
    }

    /*
     *  Get the direction vector of terrain from given point
     * */
    public Vector2 GetVectorAtPoint(float xPosition) {
        return GetVectorAtPoint(xPosition, true);
    }

    /// <summary>
    /// Throws left of the first point. Otherwise the backward scan finds the last point left of x
    /// and returns the segment to the next point.
    /// </summary>
    public Vector2 GetVectorAtPoint(float xPosition, bool normalize) {
        if (xPosition < terrainPoints[0].x) {
            throw new UnityException("Cannot get slope outside of terrain range.");
        }
        EnsureMaximumX(xPosition);

        for (int i = (terrainPoints.Count-1); i >= 0; --i) {
            if (terrainPoints[i].x < xPosition) {
                // EnsureMaximumX has refreshed terrainPoints past xPosition, so i + 1 is in range.
                Vector2 vec = terrainPoints[i + 1] - terrainPoints[i];
                return normalize ? vec.normalized : vec;
            }
        }

        throw new UnityException("This shouldn't happen.");
    }

    /*
     * Get the angle of the given point
     */
    public float GetSlopeAtPoint(float xPosition) {
        if (xPosition < terrainPoints[0].x) {
            throw new UnityException("Cannot get slope outside of terrain range.");
        }

        // Also extends the terrain through GetVectorAtPoint. A segment of (1,-1) gives -45
        // degrees.
        Vector2 vec = GetVectorAtPoint(xPosition, false);
        return Mathf.Atan2(vec.y, vec.x) * Mathf.Rad2Deg;
    }

    /*
     * Get the height of the terrain at the given position.
     * */
    public float GetHeightAtPoint(float xPosition) {
        if (xPosition < terrainPoints[0].x) {
            throw new UnityException("Cannot get height outside of terrain range.");
        }
        EnsureMaximumX(xPosition);

        for (int i = (terrainPoints.Count-1); i >= 0; --i) {
            if (terrainPoints[i].x < xPosition) {
                Vector2 pt1 = terrainPoints[i];
                Vector2 pt2 = terrainPoints[i + 1];
                // Linear interpolation: for (0,10) to (4,2) at x = 1, the height is 8.
                return Mathf.Lerp(pt1.y, pt2.y, (xPosition - pt1.x) / (pt2.x - pt1.x));
            }
        }

        throw new UnityException("This shouldn't happen.");
    }

    /*
     * Find the intersection point of the player rigidbody to the terrain.
     * */
    public bool FindIntersectionPoint(Rigidbody2D playerRigidbody, float maxTestDist, out float xPosition) {
        float testL = 0f;

        // The extrapolation loop
        Vector2 pos = playerRigidbody.position;
        Vector2 vel = playerRigidbody.velocity;
        // Steps a predicted path in 0.1 second steps, adding gravity, damping by drag and then
        // moving. The first predicted point below the terrain height is returned; the search stops
        // once the summed step lengths reach maxTestDist.
        while (testL < maxTestDist) {

            // velocity prediction
            vel += Physics2D.gravity * .1f;
            vel *= (1.0f / (1f + playerRigidbody.drag * .02f));
            pos = pos + vel * .1f;

            if (GetHeightAtPoint(pos.x) > pos.y) {
                xPosition = pos.x;
                return true; // found solution
            }

            testL += vel.magnitude * .1f;
        }

        xPosition = 0.0f;
        return false;
    }


    /// <summary>
    /// The pool must exist before Reset, because Reset disables pooled trees, and the collider must
    /// be found before Reset calls setupPhysics.
    /// </summary>
    void Awake() {
        treesInstanceMgr = new InstanceMgr<Transform>(treeSample, transform);
        physics = GetComponentInChildren<EdgeCollider2D>();
        Reset();
    }

    // Update is called once per frame
    void Update() {
        terrainPoints.Clear();
        Terrain.GetPoints(terrainPoints);
    }

    /// <summary>
    /// The collider and meshes use only points from minPosX on, and the bounds of those points set
    /// the surface texture's x scale.
    /// </summary>
    internal void setupPhysics() {
        Vector2 min = new Vector2(1e6f, 1e6f);
        Vector2 max = -min;

        pointsTemp.Clear();
        int lastIndex = Terrain.GetPoints(pointsTemp, minPosX);
        Vector2[] pts = pointsTemp.ToArray();
        physics.points = pts;
        for (int i = 0; i < pts.Length; ++i) {
            min.x = Mathf.Min(min.x, pts[i].x);
            min.y = Mathf.Min(min.y, pts[i].y);
            max.x = Mathf.Max(max.x, pts[i].x);
            max.y = Mathf.Max(max.y, pts[i].y);
        }

        // The lower bound reaches at least down to TerrainMeshGenerator.Bottom.
        min.y = Mathf.Min(min.y, TerrainMeshGenerator.Bottom);

        // generate terrain mesh
        pointsTemp.Clear();
        Terrain.GetPoints(pointsTemp);

        List<Transform> activeTrees = treesInstanceMgr.GetAllInstances();
        for (int i=0; i<activeTrees.Count; ++i) {
            // Trees left of the collider's leftmost point go back to the pool.
            if (activeTrees[i].position.x < min.x) {
                activeTrees[i].gameObject.SetActive(false);
            }
        }

        float terrainLength = 0;
        // Sums segment lengths of the full point list up to lastIndex, the first point at or past
        // minPosX; with no minimum set, lastIndex is 0 and the length is 0.
        for (int i = 1; i <= lastIndex; ++i) {
            terrainLength += (pointsTemp[i] - pointsTemp[i-1]).magnitude;
        }
        TerrainMeshGenerator tg = new TerrainMeshGenerator(pts, terrainLength);
        SlopeSurfaceMesh.mesh = tg.SurfaceMesh;
        SlopeSurfaceMesh.GetComponent<Renderer>().material.mainTextureScale = new Vector2(max.x - min.x, 1);

        SideWallMesh.mesh = tg.SideMesh;
        SideWallMesh.GetComponent<Renderer>().material.mainTextureScale = Vector2.one * .1f;
        EdgeCapMesh.mesh = tg.EdgeMesh;
	}

	/// <summary>
	/// Front trees sit at z -2.55, sunk 0.75 and scaled 2.5 to 3.5; back trees sit at z 7 to 11,
	/// scaled 4 to 6. Each gets a random rotation about y, and its height comes from the builder's
	/// GetHeightAtPoint.
	/// </summary>
	void addTree(float xPos, bool front) {
		Transform tree = treesInstanceMgr.GetNewInstance();
		float zPos = front ? -2.55f : 7 + UnityEngine.Random.value * 4;
        float yPos = Terrain.GetHeightAtPoint(xPos) + (front ? -.75f : 0);
		tree.transform.position = new Vector3(xPos, yPos, zPos);
        tree.transform.localScale = Vector3.one * (front ? 2.5f + UnityEngine.Random.value : 4.0f + 2.0f*(UnityEngine.Random.value));
        tree.transform.localRotation = Quaternion.Euler(0, UnityEngine.Random.value * 360, 0);

	}
}
