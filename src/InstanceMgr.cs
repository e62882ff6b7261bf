using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A pool of copies of a sample object, made under one parent. Inactive copies are handed out again
/// before a new one is made.
/// </summary>
public class InstanceMgr<T> where T : Component
{
	private readonly GameObject sample;
	private readonly Transform parent;
	private readonly List<T> instances = new List<T>();

	public InstanceMgr(GameObject sample, Transform parent)
	{
		this.sample = sample;
		this.parent = parent;
	}

	public T GetNewInstance()
	{
		for (int i = 0; i < instances.Count; i++)
		{
			if (!instances[i].gameObject.activeSelf)
			{
				instances[i].gameObject.SetActive(true);
				return instances[i];
			}
		}

		GameObject instance = Object.Instantiate(sample);
		instance.transform.parent = parent;
		instance.SetActive(true);
		T component = instance.GetComponent<T>();
		instances.Add(component);
		return component;
	}

	public List<T> GetAllInstances()
	{
		return instances;
	}
}
