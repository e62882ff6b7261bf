// Small helpers the scene builders use to make objects, UI and prefabs in code, as a scene file would hold them.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class SceneKit
{
    public static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        return Obj(name, parent).AddComponent<T>();
    }

    public static Text Text(string name, Transform parent, string text = "")
    {
        Text t = Add<Text>(name, parent);
        t.text = text;
        return t;
    }

    public static Button Button(string name, Transform parent, UnityAction onClick = null)
    {
        Button b = Add<Button>(name, parent);
        b.gameObject.AddComponent<Image>();
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    public static Toggle Toggle(string name, Transform parent, UnityAction<bool> onChange)
    {
        Toggle t = Add<Toggle>(name, parent);
        t.onValueChanged.AddListener(onChange);
        return t;
    }

    public static Slider Slider(string name, Transform parent, UnityAction<float> onChange = null)
    {
        Slider s = Add<Slider>(name, parent);
        if (onChange != null) s.onValueChanged.AddListener(onChange);
        return s;
    }

    public static EventSystem EventSystem()
    {
        return Add<EventSystem>("EventSystem");
    }

    /// <summary>A prefab: an asset the scene refers to, copied by Instantiate and never run itself.</summary>
    public static GameObject Prefab(GameObject go)
    {
        Host.MakePrefab(go);
        return go;
    }

    /// <summary>A blank placeholder for art: a mesh renderer with its own material.</summary>
    public static MeshRenderer Art(string name, Transform parent, float x = 0, float y = 0, float z = 0)
    {
        MeshRenderer r = Obj(name, parent, x, y, z).AddComponent<MeshRenderer>();
        r.material = new Material { name = name };
        return r;
    }

    /// <summary>The scene's SaveData, unless one is already kept from an earlier scene.</summary>
    public static void SaveData()
    {
        if (UnityEngine.Object.FindObjectOfType<global::SaveData>() == null) Add<global::SaveData>("SaveData");
    }

    public static T[] Array<T>(int count, Func<int, T> make)
    {
        T[] items = new T[count];
        for (int i = 0; i < count; i++) items[i] = make(i);
        return items;
    }
}
