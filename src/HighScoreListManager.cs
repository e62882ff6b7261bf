/*
 * Keeps one set of four high-score tables for each map, built by Init and fetched by map index.
 * AddResult records one run's stats into every table of a map, and all four entries share the
 * run's path string.
 */
using UnityEngine;

public class HighScoreListManager:MonoBehaviour
{
	MapScoreLists[] mapScoreLists;

	public void Init(int mapCount)
	{
		mapScoreLists = new MapScoreLists[mapCount];
		for(int i=0;i<mapCount;i++)
		{
			// Each map's id is "map" plus its index, so map 2 gets tables keyed "map2-speed",
			// "map2-height" and so on, each given a limit of 10.
			mapScoreLists[i] = new MapScoreLists("map"+i, 10);
		}
	}

	public MapScoreLists GetScoresForMap(int mapIndex)
	{
		return mapScoreLists[mapIndex];
	}

	public class MapScoreLists
	{
		public HighScores Height,Distance,Speed,CrashSize;

		public MapScoreLists(string mapId, int limit)
		{
			Speed = new HighScores(mapId+"-speed", limit);
			Height = new HighScores(mapId+"-height", limit);
			Distance = new HighScores(mapId+"-distance", limit);
			CrashSize = new HighScores(mapId+"-crash", limit);
		}

		public void AddResult(PlayerStatTracker stats, string playerName = "")
		{
			string path = stats.GetPathPointsList();
			Speed.AddScore(new Score(playerName, (long)stats.MaxSpeed, path));
			Height.AddScore(new Score(playerName, (long)stats.GetMaxHeight(), path));
			Distance.AddScore(new Score(playerName, (long)stats.CrashPos, path));
			CrashSize.AddScore(new Score(playerName, (long)stats.CrashDistance, path));
		}
	}
}
