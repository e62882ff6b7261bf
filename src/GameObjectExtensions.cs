/*
 * Names an object with up to maxAncestors parent names before it, joined by →, e.g. "Menu→Play" by
 * default; one shared StringBuilder is cleared each call.
 */
using System.Text;
using UnityEngine;
public static class GameObjectExtensions {
  static readonly StringBuilder SB = new StringBuilder();
  public static string GetFullName(this GameObject gob, int maxAncestors=1) {
    SB.Length=0;
    SB.Append(gob.name);
    while (maxAncestors-->0) {
      if (gob.transform.parent == null) {
        break;
      }
      SB.Insert(0, "→");
      SB.Insert(0, (gob=gob.transform.parent.gameObject).name);
    }
    return SB.ToString();
  }
}
