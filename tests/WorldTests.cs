/*
 * Play-tests drive a run through TestKit helpers, such as scripted input steps and single frames,
 * and then check the scene objects they find. One test plays to the finish and checks, after each
 * step, that the terrain reaches past the camera's right edge and that its collider, surface mesh
 * and pooled trees stay in step with it. Another restarts from the pause menu and checks where the
 * trees sit. The third samples the follow camera and the mountain background.
 */
using System;
using UnityEngine;
using Xunit;
using static TestKit;

/// <summary>The terrain ahead of the rider and the camera that follows it.</summary>
public class WorldTests
{
    [Fact]
    public void TerrainStaysAheadWithItsColliderMeshesAndPooledTreesAndEndsWithARamp()
    {
        FirstStart();
        StartRun();
        TerrainManager terrain = UnityEngine.Object.FindObjectOfType<TerrainManager>();
        CameraFollow cam = UnityEngine.Object.FindObjectOfType<CameraFollow>();
        EdgeCollider2D edge = terrain.GetComponentInChildren<EdgeCollider2D>();
        bool treeReturned = false;
        // Each pass scripts a short hold and a wait, so the rider moves on until the run reaches
        // FINISH.
        while (State != "FINISH")
        {
            Do("hold 0.2", "wait 0.8");
            // The camera moves in LateUpdate, so the terrain covers the view the game saw at the frame's start.
            float viewEnd = cam.transform.position.x + cam.CurrentCameraSize.x / 2;
            // One extra frame lets terrain generation run against the view recorded above.
            Host.Frame();
            Assert.True(terrain.Terrain.GetMaxPoint().x > viewEnd);
            // The collider's last point must equal the terrain's furthest point, so the collider
            // is rebuilt whenever the terrain extends.
            Assert.Equal(terrain.Terrain.GetMaxPoint().x, edge.points[edge.points.Length - 1].x);
            Assert.True(edge.points[0].x < Rider.transform.position.x);
            // The surface mesh holds exactly two vertices for each collider point.
            Assert.Equal(2 * edge.points.Length, terrain.SlopeSurfaceMesh.mesh.vertices.Length);
            foreach (Transform tree in terrain.treesInstanceMgr.GetAllInstances())
            {
                // Active trees must not lie behind the collider's start, and an inactive tree
                // counts as returned to the pool.
                if (tree.gameObject.activeSelf) Assert.True(tree.position.x >= edge.points[0].x);
                else treeReturned = true;
            }
        }
        Assert.True(treeReturned);
        // By the finish, the collider's start has moved past x 200, so terrain left behind has
        // been dropped.
        Assert.True(edge.points[0].x > 200);
        Assert.True(terrain.Terrain.IsRampAvailable());
        Assert.True(terrain.Terrain.GetRampFinish().y - terrain.Terrain.GetRampStart().y > 20);
        Assert.True(terrain.Terrain.GetRampStart().x > Rider.transform.position.x + 100);
        Assert.DoesNotContain(Host.Logs, line => line.StartsWith("Exception"));
    }

    [Fact]
    public void ARestartFromThePauseMenuLeavesOnlyTreesOnTheNewSlope()
    {
        FirstStart();
        StartRun();
        for (int i = 0; i < 10; i++) Do("hold 0.2", "wait 0.8");
        Do("click Pause", "click PauseRestart", "wait 1", "hold 0.3", "wait 3");
        TerrainManager terrain = UnityEngine.Object.FindObjectOfType<TerrainManager>();
        float start = terrain.GetComponentInChildren<EdgeCollider2D>().points[0].x;
        // Only active trees are kept, because pooled inactive ones may still sit on the old slope.
        Transform[] trees = terrain.treesInstanceMgr.GetAllInstances().FindAll(tree => tree.gameObject.activeSelf).ToArray();
        Assert.NotEmpty(trees);
        foreach (Transform tree in trees)
        {
            Assert.True(tree.position.x >= start);
            // Surface height minus tree y must lie in [-0.1, 0.85]. For example, a surface at 10
            // and a tree at 9.5 give 0.5, which passes.
            Assert.InRange(terrain.Terrain.GetHeightAtPoint(tree.position.x) - tree.position.y, -0.1f, 0.85f);
        }
    }

    [Fact]
    public void CameraFollowsWithinLimitsSwitchesToTheTrickCameraAndTheBackgroundCoversIt()
    {
        FirstStart();
        StartRun();
        CameraFollow cam = UnityEngine.Object.FindObjectOfType<CameraFollow>();
        Transform trickCamera = Rider.GetComponentInChildren<Camera>(true).transform;
        bool tricked = false;
        for (int i = 0; i < 60 && State != "FINISH"; i++)
        {
            Do("wait 0.25");
            // Viewport corners (0,0) and (1,1), taken at distance -z, give the bottom-left and
            // top-right of the view on the z = 0 plane.
            Vector3 low = cam.Camera.ViewportToWorldPoint(new Vector3(0, 0, -cam.transform.position.z));
            Vector3 high = cam.Camera.ViewportToWorldPoint(new Vector3(1, 1, -cam.transform.position.z));
            // The trick camera is detected by an exact position match.
            bool fixedMode = cam.transform.position == trickCamera.position;
            tricked |= fixedMode;
            if (State == "GROUNDED") Assert.False(fixedMode);
            if (!fixedMode)
            {
                // The view's bottom edge stays at or above y 150, with a 0.01 tolerance.
                Assert.True(low.y >= 150 - 0.01f);
                Assert.InRange(Rider.transform.position.x, low.x, high.x);
            }
            float left = float.MaxValue, right = float.MinValue;
            foreach (Renderer panel in UnityEngine.Object.FindObjectsOfType<Renderer>())
            {
                if (!panel.name.StartsWith("Mountains")) continue;
                left = Math.Min(left, panel.bounds.min.x);
                right = Math.Max(right, panel.bounds.max.x);
            }
            // The background fills in Update, before the camera's LateUpdate move, so it may lag a frame.
            float half = cam.Camera.GetSizeAtDistance(80 - cam.transform.position.z).x / 2 - 10;
            Assert.True(left <= cam.transform.position.x - half && right >= cam.transform.position.x + half);
        }
        Assert.True(tricked);
    }
}
