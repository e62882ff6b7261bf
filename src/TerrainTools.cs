using System;
using System.Collections.Generic;
using UnityEngine;
public static class TerrainTools {
  public static int RandomSeed=0;
  /// <summary>
  /// Generates a series of points, placing first and last points on min/max ranges,
  /// interpolating between the rest of them by random.
  /// </summary>
  /// <param name="pointCount">How many points to generate</param>
  /// <param name="width">Width the points can be generated in. Will be spaced evenly.</param>
  /// <param name="height">The base Y height of points</param>
  /// <param name="exp">The exponent to use to generate higher-valued points on the left side of the generated graph</param>
  /// <param name="minHeight">The minimum Y values that points can take</param>
  /// <param name="maxHeight">The maximum Y values that points can take</param>
  /// <param name="smoothingSteps">Perform this many steps of averaging between points for smooth terrain</param>
  /// <returns>The points</returns>
  public static Vector2[] Generate(int pointCount, Vector2 start, float width, float height, float exp, float minHeight, float maxHeight, int smoothingSteps) {
    // Same RandomSeed gives the same terrain every call.
    var rnd=new System.Random(RandomSeed);
    var points = new float[pointCount];
    var temp = new float[pointCount];
    // First point is forced to maxHeight and last to minHeight; needs pointCount of at least 2.
    points[0]=temp[0]=maxHeight;
    points[points.Length-1]=temp[points.Length-1]=minHeight;
    for(var i=1; i<points.Length-1; i++) {
      var f=(float)i/pointCount;
      // Weight falls from near 1 at the left to near 0 at the right, so random heights shrink
      // rightwards, e.g. i/pointCount=0.5 gives 0.875.
      f=1-f*f*f;
      points[i]=temp[i]=(float)(minHeight+(maxHeight-minHeight)*f*rnd.NextDouble());
    }

    for(var i=0; i < smoothingSteps; i++) {
      for(var y=1; y < points.Length - 1; y++) {
        // Ends are never averaged, so first and last keep their fixed heights across all steps.
        temp[y]=(points[y-1]+points[y]+points[y+1])/3;
      }
      for(var y=0;y<points.Length; y++) {
        points[y]=temp[y];
      }
    }

    Debug.Log("Generated points: "+PrintLists.Print(points));

    var pts = new Vector2[pointCount];
    for(var i=0; i<points.Length;i++) {
      // Adds a downward slope shaped by exp: the offset is height*(1-x)^exp, with
      // x=(i+1)/pointCount, so the last point gets exactly 0 offset. X spacing is
      // width/pointCount, so the last x stops one step short of start+width.
      pts[i]=new Vector2(start.x+i*width/pointCount, points[i]+height-height*(1-Mathf.Pow(1-(i+1f)/pointCount, exp)));
    }
    return pts;
  }

  /// <summary>
  /// Takes a set of points and removes points that are too close together
  /// </summary>
  /// <param name="pts">Input points</param>
  /// <param name="distance">Remove all points that have neighbors less than this many units away</param>
  /// <returns>The optimized points</returns>
  public static Vector2[] Optimize(Vector2[] pts, float distance) {
    var newPoints=new List<Vector2>();
    if (pts.Length>0) {
      var lastPoint=pts[0];
      newPoints.Add(lastPoint);
      for(var i=1;i<pts.Length;i++) {
        var dist=Vector2.Distance(lastPoint, pts[i]);
        // Distance is to the last kept point, not the original neighbour, so runs of small steps
        // get thinned until the gap reaches distance.
        if (dist>=distance) {
          lastPoint=pts[i];
          newPoints.Add(lastPoint);
        }
      }
    }
    Debug.Log("Optimize removed "+(pts.Length-newPoints.Count)+" points");
    return newPoints.ToArray();
  }

  /// <summary>
  /// Takes a set of points and adds points when they are too far apart
  /// </summary>
  /// <param name="pts">Input points</param>
  /// <param name="distance">Interpolate between outliers to have neighbors no more than this many units away</param>
  /// <returns>The expanded set of points</returns>
  public static Vector2[] Interpolate(Vector2[] pts, float distance) {
    var newPoints=new List<Vector2>();
    if (pts.Length>0) {
      var lastPoint=pts[0];
      newPoints.Add(lastPoint);
      var pi=1;
      while(pi<pts.Length) {
        var dist=Vector2.Distance(lastPoint, pts[pi]);
        // Long gaps get points stepped every distance units toward the target without advancing
        // pi; distance must be above zero or this never ends.
        if (dist>=distance) {
          var dv = pts[pi]-lastPoint;
          dv.Normalize();
          lastPoint+=dv*distance;
          newPoints.Add(lastPoint);
        } else {
          lastPoint=pts[pi];
          newPoints.Add(lastPoint);
          pi++;
        }
      }
    }

    Debug.Log("Interpolate changed "+pts.Length+" points into "+newPoints.Count+" points");
    return newPoints.ToArray();
  }

  public static Vector2[] GenerateLine(int pointCount, Vector2 start, Vector2 finish) {
    // allocate the points list (incomplete):
    var pts = new Vector2[pointCount];
    pts[0] = start; // copy out the start
    // pointCount under 1 throws here; with 1, start is overwritten by finish.
    pts[pointCount-1] = finish; // copy out the end
    if(pointCount > 2) {
      var step = finish-start;
      step /= pointCount-1;

      for(var i=1; i<pointCount-1;i++) {
        var p = start+step*i;
        pts[i] = p;
      }
    }
    Debug.Log("Generated points: "+PrintLists.Print(pts));
    return pts;
  }

  public static Vector2[] GeneratePipe(int totalPoints, Vector2 start, float radius, float r1, float r2) {
    var pts = new Vector2[totalPoints];

    if(totalPoints > 1) {
      var center = start;
      // Centre sits radius away from start opposite angle r1, so angle r1 on the circle lands back
      // on start.
      center.x+=Mathf.Cos(r1+Mathf.PI)*radius; // imagine r1 = Pi/2 ; r1+Pi = 3Pi/2 => cos(r1+Pi)=0
      center.y+=Mathf.Sin(r1+Mathf.PI)*radius; // imagine r1 = Pi/2 ; r1+Pi = 3Pi/2 => sin(r1+Pi)=-1; // bottom
      var step = (r2-r1)/(totalPoints-1);

      for(var i=1; i<totalPoints;i++) {
        var px = center.x+Mathf.Cos(r1+step*i)*radius;
        var py = center.y+Mathf.Sin(r1+step*i)*radius;
        pts[i] = new Vector2(px, py);
      }
    }

    // Set after the loop so index 0 is exactly start rather than a recomputed, rounded circle
    // point.
    pts[0] = start; // copy out the start
    Debug.Log("Generated points: "+PrintLists.Print(pts));
    return pts;
  }

  public static Vector2[] GenerateLeftQuarterPipe(int totalPoints, Vector2 start, float radius) {
    return GeneratePipe(totalPoints, start, radius, Mathf.PI, Mathf.PI*1.5f);
  }
  public static Vector2[] GenerateRightQuarterPipe(int totalPoints, Vector2 start, float radius) {
    return GeneratePipe(totalPoints, start, radius, Mathf.PI*1.5f, Mathf.PI*2);
  }
  public static Vector2[] GenerateHalfPipe(int totalPoints, Vector2 start, float radius) {
    return GeneratePipe(totalPoints, start, radius, Mathf.PI, Mathf.PI*2);
  }

  public static Vector2[] GenerateWave(int totalPoints, Vector2 start, Vector2 finish, float amplitude, float cycles, bool fadeAmplitude) {
    // allocate the points list (incomplete):
    var pts = new Vector2[totalPoints];
    pts[0] = start; // copy out the start

    if(totalPoints > 1) {
      var step = finish-start;
      // Steps divide by totalPoints, so the last point stops one step before finish.
      var pointStep = step/totalPoints;
      var angleStep = Mathf.PI*cycles/totalPoints;
      var amplitudeStep = cycles/totalPoints;
      var startAngle = Mathf.PI/2; // start at 90 degrees

      for(var i=1; i<totalPoints;i++) {
        var pt = start+pointStep*i;
        var y = Mathf.Sin(startAngle+angleStep*i);
        // Starting at sin=1 keeps the first sample level with start; the wave only dips below the
        // line, by up to 2*amplitude.
        pt.y-=(1-y)*amplitude;

        if(fadeAmplitude) {
          // Amplitude drops by cycles/totalPoints per point and stops at zero.
          amplitude-=amplitudeStep;
          if(amplitude<0) {
            amplitude=0;
          }
        }
        pts[i] = pt;
      }
    }
    return pts;
  }
}
