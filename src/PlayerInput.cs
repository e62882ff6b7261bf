/*
 * Each frame a held left mouse button, Space, Down arrow or joystick button 0 sets the player's
 * crouch, and while held adds 5 to its downward force, which Player.FixedUpdate applies only in
 * the air.
 */
using UnityEngine;

public class PlayerInput:MonoBehaviour
{
	private const float MaxDownwardForceDistance = 0.25f;

	public Player Player;
	private bool isMouseDown = false;

	public bool IsMouseDown()
	{
		return isMouseDown;
	}

	public void Reset()
	{
		isMouseDown = false;
	}

	void Update()
	{
		isMouseDown = Input.GetMouseButton(0) || Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.JoystickButton0);

		Player.SetCrouch(isMouseDown);

		if(isMouseDown)
			Player.SetDownwardForce(5f);
	}

	private Vector3 normalizeScreenPosition(Vector3 pixelCoordinates)
	{
		return new Vector3(pixelCoordinates.x/Screen.width, pixelCoordinates.y/Screen.height, pixelCoordinates.z);
	}
}
