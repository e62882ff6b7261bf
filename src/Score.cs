/*
 * Holds one high-score entry that sorts highest value first and round-trips through MiniJSON text;
 * new entries start as Recent.
 */
using System;
using System.Collections.Generic;
public class Score : IComparable {
  public bool Recent;
  /// <summary>
  /// Stamps the entry with the current UTC time in ticks.
  /// </summary>
  public Score(string name, long score, string extraData) : this(name, score, extraData, DateTime.UtcNow.Ticks) {
  }
  public Score(string name, long score, string extraData, long timestamp) {
    Name=name;
    ScoreValue=score;
    Extra=extraData;
    Timestamp=timestamp;
    Recent=true;
  }
  /// <summary>
  /// Expects keys name, score, extra, timestamp and recent with boxed long values, as MiniJSON reads
  /// whole numbers; other types throw on the cast.
  /// </summary>
  public Score(Dictionary<string, object> loadedData) : this(loadedData["name"].ToString(), (long)loadedData["score"], loadedData["extra"].ToString(), (long)loadedData["timestamp"]) {
    // ToJSON stores Recent as 1 or 0, so only a saved 1 restores it as true.
    Recent=(long)loadedData["recent"]==1;
  }

  public long ScoreValue {get; private set;}
  public string Name {get; private set;}
  public long Timestamp {get; private set;}
  public string Extra {get; private set;}

  /// <summary>
  /// Negating the ascending comparison makes List.Sort put larger scores first; a non-Score
  /// argument throws InvalidCastException at the cast.
  /// </summary>
  public int CompareTo(object obj) {
    var another = (Score)obj;
    if (another == null) {
      throw new ArgumentNullException("obj");
    }
    // sort descending:
    return -this.ScoreValue.CompareTo(another.ScoreValue);
  }
  /// <summary>
  /// One dictionary is shared by every entry; ToJSON overwrites all five keys before each
  /// serialize, so no values carry over between entries.
  /// </summary>
  static readonly Dictionary<string, object> JsonHelperTemp = new Dictionary<string, object>();
  public string ToJSON() {
    JsonHelperTemp["score"] = ScoreValue;
    JsonHelperTemp["name"] = Name;
    JsonHelperTemp["timestamp"] = Timestamp;
    JsonHelperTemp["extra"] = Extra;
    JsonHelperTemp["recent"] = Recent ? 1 : 0;

    return MiniJSON.Json.Serialize(JsonHelperTemp);
  }
  public override string ToString() {
    return ToJSON();
  }
}
