using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a row of copies of its single child renderer side by side so they always cover the
/// horizontal span CameraToFill sees at the child's depth.
/// </summary>
public class RepeatingBackground : MonoBehaviour
{
	/// <summary>
	/// If set to true, it will flip every 2nd sprite so it will look 
	/// somewhat like the background is running forward/backward.
	/// </summary>
	public bool FlipScaleX;

	/// <summary>
	/// This will be used as the clone/empty space contained in the editor
	/// It's ony requirement is that when attached, it will make the object
	/// visible. It will automatically get turned off.
	/// </summary>
	private Renderer cloneObject;

	/// <summary>
	/// This is the current set of renderers in the singleton being used
	/// to create the repeating background.
	/// </summary>
	private readonly List<Renderer> backgroundObjects = new List<Renderer>();

	public Camera CameraToFill;

	private void Start()
	{
		foreach (Transform child in transform)
		{
			if (cloneObject != null)
			{
				// Exactly one child is allowed; a second child stops Start with this exception.
				throw new UnityException("RepeatingBackground must have only one child, with a Renderer attached. found " + cloneObject.gameObject.name + " and " + child.gameObject.name);
			}
			cloneObject = child.GetComponent<Renderer>();
		}
		if (cloneObject == null)
		{
			throw new UnityException("No Renderer found as child of RepeatingBackground!");
		}

		backgroundObjects.Add(createNewBgPanel());
		// The first panel takes the template's place; the template is then hidden and used only
		// for cloning.
		backgroundObjects[0].transform.position = cloneObject.transform.position;
		cloneObject.gameObject.SetActive(false);
	}

	private void Update()
	{
		Vector3 cameraPosition = CameraToFill.transform.position;
		// Width is taken at the background's depth, so a farther layer needs a wider span of
		// panels.
		Vector2 screenSizeAtObject = CameraHelpers.GetSizeAtDistance(CameraToFill, cloneObject.transform.position.z - cameraPosition.z);
		fillBoundsWithPanels(cameraPosition.x - screenSizeAtObject.x / 2, cameraPosition.x + screenSizeAtObject.x / 2);
	}

	private void fillBoundsWithPanels(float minX, float maxX)
	{
		// Since these are always the same width from clone, bounds sorting is not required.
		float leftmostX = backgroundObjects[0].bounds.min.x;
		float rightmostX = backgroundObjects[backgroundObjects.Count - 1].bounds.max.x;

		// Panels are never removed, so the list only grows as the camera moves into new ground.
		if (leftmostX <= minX && rightmostX >= maxX)
		{
			return;
		}

		// Note that I'm not doing the super awesome mathematic equation that could directly snap
		// into line, only emulating a while loop while I look for the right answer so this is not
		// very efficient.
		while (leftmostX > minX)
		{
			Renderer newBg = createNewBgPanel();
			// Each panel is placed one full width (2 × extents) away from its neighbour, leaving
			// no gap and no overlap.
			newBg.transform.position = backgroundObjects[0].transform.position - new Vector3(newBg.bounds.extents.x * 2, 0, 0);
			leftmostX = newBg.bounds.min.x;
			if (FlipScaleX)
			{
				// With FlipScaleX each new panel mirrors its neighbour's X scale, so the sign
				// alternates along the row.
				newBg.transform.localScale = new Vector3(-backgroundObjects[0].transform.localScale.x, cloneObject.transform.localScale.y, cloneObject.transform.localScale.z);
			}
			backgroundObjects.Insert(0, newBg);
		}
		while (rightmostX < maxX)
		{
			// Note that I'm not doing the super awesome mathematic equation that could directly snap
			// into line, only emulating a while loop while I look for the right answer so this is not
			// very efficient.
			Renderer newBg = createNewBgPanel();
			newBg.transform.position = backgroundObjects[backgroundObjects.Count - 1].transform.position + new Vector3(newBg.bounds.extents.x * 2, 0, 0);
			rightmostX = newBg.bounds.max.x;
			if (FlipScaleX)
			{
				newBg.transform.localScale = new Vector3(-backgroundObjects[backgroundObjects.Count - 1].transform.localScale.x, cloneObject.transform.localScale.y, cloneObject.transform.localScale.z);
			}
			backgroundObjects.Add(newBg);
		}
	}

	private Renderer createNewBgPanel()
	{
		Renderer bg = Instantiate(cloneObject.gameObject).GetComponent<Renderer>();
		bg.gameObject.SetActive(true);
		// Clones share the template's parent so they move with it.
		bg.transform.parent = cloneObject.transform.parent;
		return bg;
	}

	private int sortByPosX(Renderer r1, Renderer r2)
	{
		Vector3 pos = r1.transform.position;
		return pos.x.CompareTo(r2.transform.position.x);
	}
}
