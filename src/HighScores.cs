using System.Collections.Generic;
public class HighScores {
  readonly List<Score> scores;
  int limit;
	public HighScores(string name, int limit) {
    this.Name=name;
    this.limit=limit;
    scores = new List<Score>(limit);
	}
  public string Name {get; private set;}
  public Score LastRecentScore {get; private set;}

  /// <summary>
  /// Adds the new score, sorts, then trims to limit by dropping the last entries, which are the
  /// lowest; a new score lower than a full table's others is dropped.
  /// </summary>
  public void AddScore(Score score) {
    for(var i=0;i<scores.Count;i++) {
      scores[i].Recent=false;
    }
    LastRecentScore = score;
    scores.Add(score);
    scores.Sort(); // sorts the entire table, should be fine for now
    while (scores.Count>limit) {
      scores.RemoveAt(scores.Count-1);
    }
  }
  public Score[] GetScores() {
    return scores.ToArray();
  }
  /// <summary>
  /// Reads the scores Save wrote under Name back into the table, in their saved order.
  /// </summary>
  public void Load() {
    scores.Clear();
    var saved = MiniJSON.Json.Deserialize(UnityEngine.PlayerPrefs.GetString(Name, "[]")) as List<object>;
    if (saved != null) {
      foreach (var score in saved) {
        scores.Add(new Score((Dictionary<string, object>)score));
      }
    }
  }
  /// <summary>
  /// Writes the scores to PlayerPrefs under Name as a JSON array of their ToJSON texts.
  /// </summary>
  public void Save() {
    var json = new List<string>();
    foreach (var score in scores) {
      json.Add(score.ToJSON());
    }
    UnityEngine.PlayerPrefs.SetString(Name, "[" + string.Join(",", json) + "]");
  }
}
