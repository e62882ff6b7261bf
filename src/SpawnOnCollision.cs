/*
 * On a 2D collision, spawns a copy of SpawnObject at the average contact point and sets its child
 * TextMesh to that point's x with one decimal. A 0.8 second cooldown, counted down in Update,
 * ignores collisions in between.
 */
using UnityEngine;

public class SpawnOnCollision : MonoBehaviour {

    public GameObject SpawnObject;
    float delay;

    void Update () {
        delay -= Time.deltaTime;
    }

    void OnCollisionEnter2D(Collision2D coll) {
        if (delay > 0) {
            return;
        }

        delay = .8f;

        Vector2 average = Vector2.zero;
        int count = coll.contacts.Length;
        for (int i=0; i<count; ++i) {
            average += coll.contacts[i].point;
        }
        // For example, contacts at (1,2) and (3,4) average to (2,3).
        average = new Vector2(average.x / count, average.y/count);

        GameObject spawned = Instantiate(SpawnObject);
        spawned.transform.position = average;
        TextMesh text = spawned.GetComponentInChildren<TextMesh>();
        text.text = average.x.ToString("0.0");
    }
}
