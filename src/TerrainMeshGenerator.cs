/*
 * Extrudes a 2D terrain path into three meshes: a surface strip from in front of the path to
 * behind it, a side face down to Bottom, and a front cap whose texture follows path length. Every
 * path point adds two vertices to each mesh being built, so point i owns vertices 2i and 2i+1. The
 * constructor builds surface and side first, then seeds distOffset and builds the cap.
 */
using System.Collections.Generic;
using UnityEngine;
public partial class TerrainMeshGenerator {
  /// <summary>
  /// Parallel vertex lists: index k in Points, Normals and UVs describes the same vertex.
  /// </summary>
  private class MeshGenData {
    public readonly List<Vector3> Points = new List<Vector3>();
    public readonly List<Vector3> Normals = new List<Vector3>();
    public readonly List<Vector2> UVs = new List<Vector2>();
    public readonly List<int> Triangles = new List<int>();

    public Mesh CreateMeshFromData() {
      var newMesh = new Mesh();
      newMesh.SetVertices(Points);
      newMesh.SetNormals(Normals);
      newMesh.SetUVs(0, UVs);
      newMesh.SetTriangles(Triangles, 0);
      return newMesh;
    }
  }

  internal const float Bottom=-20;
  internal const float SurfaceFrontWidth=3f;
  internal const float SurfaceBackWidth=12f;
  const float SideScale=10f;
  const float CapScale=4f;
  const float CapHeight=6;
  const float CapOffsetY=0.05f;
  const float CapOffsetZ=-0.1f;
  const float FrontEdgeOffsetX=0.25f;
  const float FrontEdgeOffsetY=-0.3f;
  const float UvCapRepeatDistance=15f;

  /// <summary>
  /// Running path length for cap UVs; it starts at distFromStart and grows only in the cap pass.
  /// </summary>
  float distOffset;
  MeshGenData surface = new MeshGenData();
  MeshGenData side = new MeshGenData();
  MeshGenData edge = new MeshGenData();
  Vector2 terrainMin;
  Vector2 terrainMax;
  float capUv;

  public TerrainMeshGenerator(Vector2[] points, float distFromStart=0) {
    buildMeshes(points, true, true, false);
    distOffset=distFromStart;
    buildMeshes(points, false, false, true);
  }

  public Mesh SurfaceMesh {get;private set;}
  public Mesh SideMesh {get;private set;}
  public Mesh EdgeMesh {get;private set;}

  void buildMeshes(Vector2[] terrainPathPoints, bool makeSurface, bool makeSide, bool makeEdgeCap) {
    capUv = 0;

    findMinMax(terrainPathPoints, out terrainMin, out terrainMax);

    // from x=0, we should be going to x=-1;
    appendOnePoint(terrainPathPoints[0], terrainPathPoints[0] + Vector2.left, makeSurface, makeSide, makeEdgeCap);

    // The first point was paired with a fake predecessor one unit to its left, which gives a flat
    // start an up normal and adds 1 to the cap distance; each later point pairs with its real
    // predecessor and closes a quad.
    for(var i=1; i < terrainPathPoints.Length; i++) {
      // Equal neighbours make a zero-length segment, so its normal comes out as a zero vector; the
      // point is still appended.
      if (terrainPathPoints[i-1]==terrainPathPoints[i]) {
        Debug.LogWarning("Duplicate points detected at index "+i+", point="+terrainPathPoints[i]);
      }
      appendOnePoint(terrainPathPoints[i], terrainPathPoints[i-1], makeSurface, makeSide, makeEdgeCap);

      if(makeSurface) {appendTrianglePair(surface, i, true);}
      if(makeSide) {appendTrianglePair(side, i, false);}
      if(makeEdgeCap) {appendTrianglePair(edge, i, false);}
    }

    // Triangle indices assume vertex 0 is the first path point, which is why the builders are
    // replaced afterwards rather than reused.
    if(makeSurface) {SurfaceMesh = surface.CreateMeshFromData();}
    if(makeSide) {SideMesh = side.CreateMeshFromData();}
    if(makeEdgeCap) {EdgeMesh = edge.CreateMeshFromData();}

    // reset everything; we are completely done:
    edge = new MeshGenData();
    side = new MeshGenData();
    surface = new MeshGenData();
  }

  void appendOnePoint(Vector2 pathPoint, Vector2 lastPathPoint, bool makeSurface, bool makeSide, bool makeEdgeCap) {
    var edgeOffset=new Vector3(FrontEdgeOffsetX, FrontEdgeOffsetY, 0);// front edge offset
    // Front vertex: the path point shifted 0.25 right, 0.3 down and 3 toward -z.
    var pfront = (Vector3)pathPoint+edgeOffset+Vector3.back*SurfaceFrontWidth;
    // The segment normal lies in the XY plane: for a rightward segment, forward × right gives
    // (0,1,0), straight up.
    var n = Vector3.Cross(Vector3.forward, pathPoint - lastPathPoint).normalized;
    if(makeSurface) {
      surface.Points.Add(pfront);
      surface.Normals.Add(n);
      // U spans 0..1 over the path's x range; V is 0 at the front vertex and 1 at the back one, 12
      // units toward +z.
      surface.UVs.Add(new Vector2(Mathf.InverseLerp(terrainMin.x, terrainMax.x, pathPoint.x), 0));

      surface.Points.Add((Vector3)pathPoint+Vector3.forward*SurfaceBackWidth);
      surface.Normals.Add(n);
      surface.UVs.Add(new Vector2(Mathf.InverseLerp(terrainMin.x, terrainMax.x, pathPoint.x), 1));
    }
    if(makeSide) {
      var pbot = new Vector3(pathPoint.x, Bottom, -SurfaceFrontWidth);
      // Worked at y=0: pbot−path is (0,−20,−3), and right × that is (0,3,−20), so the side faces
      // −z, tilted slightly up.
      var normalSide = Vector3.Cross(Vector3.right, pbot-(Vector3)pathPoint).normalized;

      side.Points.Add(pfront);
      side.Normals.Add(normalSide);
      // Side UVs are raw world x and y, so the texture tiles per world unit.
      side.UVs.Add(pathPoint);

      side.Points.Add(pbot);
      side.Normals.Add(normalSide);
      side.UVs.Add(pbot);
    }
    if(makeEdgeCap) {
      distOffset += (pathPoint-lastPathPoint).magnitude;
      // The cap texture repeats every 15 units of path length; 30 units along gives u=2.
      capUv = distOffset/UvCapRepeatDistance;
      edge.Points.Add(pfront+new Vector3(0, CapOffsetY, CapOffsetZ));
      edge.Normals.Add(Vector3.back);
      edge.UVs.Add(new Vector2(capUv, 1));

      // The lower cap vertex sits 6 units against the segment normal, so the cap hangs below the
      // front edge.
      edge.Points.Add(pfront-n*CapHeight+new Vector3(0, CapOffsetY, CapOffsetZ));
      edge.Normals.Add(Vector3.back);
      edge.UVs.Add(new Vector2(capUv, 0));
    }
  }

  /// <summary>
  /// Joins points pathIndex−1 and pathIndex into two triangles; for pathIndex=1 the unflipped order
  /// is 2,3,0 and 0,3,1, and flipClockwise reverses the winding.
  /// </summary>
  void appendTrianglePair(MeshGenData dataSet, int pathIndex, bool flipClockwise) {
    // point index 0 and 1 are the first triangle, clockwise
    // there are len*2 vertexes already
    if(!flipClockwise) {
      dataSet.Triangles.Add(pathIndex*2);
      dataSet.Triangles.Add(pathIndex*2+1);
      dataSet.Triangles.Add((pathIndex-1)*2);

      dataSet.Triangles.Add((pathIndex-1)*2);
      dataSet.Triangles.Add(pathIndex*2+1);
      dataSet.Triangles.Add((pathIndex-1)*2+1);
    } else {
      dataSet.Triangles.Add(pathIndex*2); // this point
      dataSet.Triangles.Add((pathIndex-1)*2); // last point
      dataSet.Triangles.Add(pathIndex*2+1); // this point, back

      dataSet.Triangles.Add((pathIndex-1)*2); // last point
      dataSet.Triangles.Add((pathIndex-1)*2+1); // last point, back
      dataSet.Triangles.Add(pathIndex*2+1); // this point, back
    }
  }

  /// <summary>
  /// The smallest and largest x and y over the points.
  /// </summary>
  static void findMinMax(Vector2[] points, out Vector2 min, out Vector2 max) {
    min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
    max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
    for(var i=0; i < points.Length; i++) {
      min = Vector2.Min(min, points[i]);
      max = Vector2.Max(max, points[i]);
    }
  }

  Vector2 inverseLerpUV(Vector2 pointPosition, Vector2 min, Vector2 max) {
    var xp=Mathf.InverseLerp(min.x, max.x, pointPosition.x);
    var yp=Mathf.InverseLerp(min.y, max.y, pointPosition.y);
    return new Vector2(xp, yp);
  }
}
