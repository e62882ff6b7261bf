using UnityEngine;
using System.Collections.Generic;

/**
 * This is a class to help build our terrains.
 * 
 * */
public class TerrainBuilder {

    /// <summary>
    /// Builds a terrain polyline by appending segments at its last point, and tracks the bounds
    /// plus the player and ramp markers.
    /// </summary>
    private string name = "None";
    private List<Vector2> pts = new List<Vector2>();
    private Vector2 playerStart = Vector2.zero;
    private Vector2 rampStart = Vector2.zero;
    private Vector2 rampFinish = Vector2.zero;
    private bool rampAvailable = false;
    private float minX, minY, maxX, maxY;

    public string GetWorldName() {
        return name;
    }

    public Vector2 GetPlayerStart() {
        return playerStart;
    }

    public Vector2 GetRampStart() {
        return rampStart;
    }

    public Vector2 GetRampFinish() {
        return rampFinish;
    }

    public bool IsRampAvailable() {
        return rampAvailable;
    }

    public Vector2 GetMinPoint() {
        return new Vector2(minX, minY);
    }

    public Vector2 GetMaxPoint() {
        return new Vector2(maxX, maxY);
    }

    public Rect GetRect() {
        return new Rect(minX, minY, maxX-minX, maxY-minY);
    }

    public int Count {
        get {
            return pts.Count;
        }
    }

    private Vector2 firstVector() {
        return pts.Count==0 ? Vector2.zero : pts[0];
    }

    private Vector2 lastVector() {
        return pts.Count == 0 ? Vector2.zero : pts[pts.Count-1];
    }

    /// <summary>
    /// This returns the midpoint of the two surrounding points' heights, not an interpolation.
    /// Outside the bounds it returns the first or last height.
    /// </summary>
    public float GetHeightAtPoint(float xPosition) {
        if (xPosition <= minX) {
            return firstVector().y;
        } else if (xPosition >= maxX) {
            return lastVector().y;
        } else {
            for (int i=0; i<pts.Count-1; ++i) {
                if (pts[i].x < xPosition && pts[i+1].x >= xPosition) {
                    return (pts[i+1].y + pts[i].y)/2;
                }
            }
        }
        return 0;
    }

	/// <summary>
	/// This keeps the min and max values in step with every point added. Removing points does not
	/// shrink them.
	/// </summary>
	private void add(Vector2 pt) {
        if (pts.Count == 0) {
            minX = maxX = pt.x;
            minY = maxY = pt.y;
        } else {
            // Else-if is enough, because a point cannot set a new min and a new max on the same
            // axis once both are seeded.
            if (pt.x < minX) { minX = pt.x; }
            else if (pt.x > maxX) { maxX = pt.x; }
            if (pt.y < minY) { minY = pt.y;}
            else if (pt.y > maxY) { maxY = pt.y;}
        }
        pts.Add(pt);
    }


    private void addRange(Vector2[] range) {
        foreach (Vector2 vec in range) {
            this.add(vec);
        }
    }

    public void ResetPoints() {
        pts.Clear();
        minX = maxX = minY = maxY = 0;
    }
    public void Reset() {
        ResetPoints();
        playerStart = rampStart = rampFinish = Vector2.zero;
        rampAvailable = false;
    }

    public Vector2[] GetPointsArray() {
        return pts.ToArray();
    }

    /// <summary>
    /// Returns the index of the first point inside the range, or int.MaxValue when none match.
    /// Points are appended to the list, never replaced.
    /// </summary>
    public int GetPoints(List<Vector2> points, float xMin = float.NegativeInfinity, float xMax = float.PositiveInfinity) {
        int lastIndex = int.MaxValue;
        for (int i=0; i<pts.Count; ++i) {
            if (pts[i].x >= xMin && pts[i].x <= xMax) {
                points.Add(pts[i]);
                lastIndex = Mathf.Min(i, lastIndex);
            }
        }
        return lastIndex;
    }

    public void Optimize() {
        Debug.Log("Optimizing Terrain");
        Vector2[] b = TerrainTools.Optimize(GetPointsArray(), 1.0f);
        // Bounds are rebuilt from the optimized points, but start and ramp markers are left
        // unchanged.
        ResetPoints();
        addRange(b);
    }

    /// <summary>
    /// Returns the index of the last point at or before xPosition. When every point lies at or
    /// before it, the result is 0.
    /// </summary>
    public int FindClosestPointIndex(float xPosition) {
        for (int i=0; i<pts.Count; ++i) {
            if (pts[i].x > xPosition) {
                int index = Mathf.Max(0, i-1);
                Debug.Log("Found closest point: " + index);
                return index;
            }
        }
        return 0;
	}

    public void AddStart(float width, float height) {
        Vector2 lv = lastVector();
        add(new Vector2(lv.x, lv.y + height));
        add(new Vector2(lv.x + width, lv.y + height)); 

        // The player is placed one unit beyond and above the end of the platform.
        playerStart = new Vector2(lv.x + width + 1, lv.y + height + 1);
    }

    public void AddDownhill() {
        Vector2 lv = lastVector();
        // Seed 0 makes this segment the same on every call.
        TerrainTools.RandomSeed = 0;
        int seedType = 3;           // 3: picking the track type,	1: Function seed, 2: Point offset seed
        float distanceModifier = 1.1f;	// greater this number, the more points will come closer together in the x-axis, this will make the terrain more steeper,
        //		keep it between 0.8 to 1.5f
        float roadLength = 150f;  		// let this be the minimum length of the road
        float yMod = 450.0f;
        float xMod = 20.0f;	// keep it atleast 10 to avoid modulus devide by 0 and default is 15.
                            //		great number, the number of points generated will be less, the terain will be more flat

        int numPoints = (int)(yMod * 0.25);

        Vector2[] v = TerrainTools.Generate(numPoints, lv, yMod, roadLength, distanceModifier, 0, xMod, seedType);
        // The generated segments are assumed to start at lv, so the old end point is dropped to
        // avoid a duplicate.
        if (pts.Count > 0) pts.RemoveAt(pts.Count-1);
        addRange(v);
    }

    public void AddDownhillRandom(int seed, float height, float length) {
        Vector2 lv = lastVector();
        TerrainTools.RandomSeed = seed;
        int seedType = 3;           // 3: picking the track type,	1: Function seed, 2: Point offset seed
        float distanceModifier = 1.1f;	// greater this number, the more points will come closer together in the x-axis, this will make the terrain more steeper,
        //		keep it between 0.8 to 1.5f
        float xMod = 20.0f;	// keep it atleast 10 to avoid modulus devide by 0 and default is 15.
                            //		greater number, the number of points generated will be less, the terain will be more flat
        int numPoints = (int)(length * 0.25);
        Vector2[] v = TerrainTools.Generate(numPoints, lv, length, height, distanceModifier, 0, xMod, seedType);
        if (pts.Count > 0) pts.RemoveAt(pts.Count - 1);
        addRange(v);
    }

	public void AddDownhillWave(float length, float cycles) {
		Vector2 start = lastVector();
		Vector2 end = start;
		end.x += length;
		// The wave descends 200 units over its length.
		end.y -= 200;
		// About one division per unit of length. Lengths under 1 give zero divisions.
		int divs = (int)length;
		Vector2[] v = TerrainTools.GenerateWave(divs, start, end, 20f, cycles, true);
		if (pts.Count > 0) pts.RemoveAt(pts.Count-1);
		addRange(v);
	}

    public void AddWave(float length, float cycles, float amplitude = 20) {
        Vector2 start = lastVector();
        Vector2 end = start;
        end.x += length;
        int divs = (int)length;
        Vector2[] v = TerrainTools.GenerateWave(divs, start, end, amplitude, cycles, false);
        if (pts.Count > 0) pts.RemoveAt(pts.Count - 1);
        addRange(v);

    }


    public void AddQuarterPipe(float height, bool left) {
        // gen per 1 meter up
        int divs = (int)(height);
        Vector2 start = lastVector();
        Vector2[] qpipe;
        if (left) {
            qpipe = TerrainTools.GenerateLeftQuarterPipe(divs, start, height);
        } else {
            qpipe = TerrainTools.GenerateRightQuarterPipe(divs, start, height);
        }
        if (pts.Count > 0) pts.RemoveAt(pts.Count-1);
        addRange(qpipe);
    }

    public void AddHalfPipe(float height) {
        // gen per 1 meter up
        int divs = (int)(height);
        Vector2 start = lastVector();
        Vector2[] pipe = TerrainTools.GenerateHalfPipe(divs, start, height);
        if (pts.Count > 0) pts.RemoveAt(pts.Count - 1);
        addRange(pipe);
    }

    public void AddFlat(float length) {
        Vector2 lv = lastVector();
        lv.x += length;
        add(lv);
    }

	public void AddVert(float length) {
		Vector2 lv = lastVector();
		lv.y += length;
		add(lv);
	}


	public void AddRamp(float height) {
        Vector2 lv = lastVector();
		// The ramp runs height + 5 along x. For example, height 25 gives 30 one-unit steps, with y
		// following height × t^1.5.
		float end = height + 5;
		float divsPerX = 1f;
		float shapePower = 1.5f;
	
		int divs = (int)(end * divsPerX);
        float finalY = height;

        for (int x = 0; x < divs; x++) {
            float newX = (x + 1.0f) * end / divs;
            float newY = finalY * Mathf.Pow((x+1.0f)/divs, shapePower);
			Vector2 pt = new Vector2(lv.x + newX, lv.y + newY);
			add(pt);

            if (x == 0) { rampStart = pt; }
            if (x == divs-1) { rampFinish = pt; }

        }
        // After the ramp come a 1-unit lip, a drop back to the starting height over height/2, and
        // a 1-unit run-out.
        add(new Vector2(lastVector().x + 1, lastVector().y));
        add(new Vector2(lastVector().x + height/2, lv.y));
        add(new Vector2(lastVector().x + 1, lv.y));

        rampAvailable = true;
    }

    public void Normalize() {
        if (pts.Count == 0) return;

        // "shift" holds the largest x and the smallest y, so after subtracting it the terrain ends
        // at x = 0 and its lowest point is y = 0.
        Vector2 shift = pts[0];
        for (int i=1; i<pts.Count; ++i) {
            Vector2 pt = pts[i];
            if (pt.x > shift.x) {
                shift.x = pt.x;
            }
            if (pt.y < shift.y) {
                shift.y = pt.y;
            }
        }

        for (int i=0; i<pts.Count; ++i) {
            pts[i] = pts[i] - shift;
        }

        playerStart = playerStart - shift;
        rampStart = rampStart - shift;
        rampFinish = rampFinish - shift;

        minX -= shift.x;
        maxX -= shift.x;
        minY -= shift.y;
        maxY -= shift.y;

    }

	public void Expand(float width) {
        if (pts.Count >= 2) {
            // This pads both ends by width at the same height. The bounds are not updated.
            pts.Insert(0, new Vector2(pts[0].x-width, pts[0].y));
            pts.Add(new Vector2(pts[pts.Count-1].x+width, pts[pts.Count-1].y));
        }
    }

    public void createInfiniteWorldStart() {
        name = "Tap to Start!";
        Reset();
        AddStart(50, 250);
        AddQuarterPipe(20, true);
    }
}
