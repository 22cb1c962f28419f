/*
 * Tilts a photo toward the mouse while the cursor is over its collider and straightens it when the
 * cursor leaves.
 */
using Framework;
using UnityEngine;
using MoreMountains.Feedbacks;
using Unity.Services.Lobbies.Models;
using Unity.Services.Multiplayer;
using Unity.Collections;

public class Photo : MonoBehaviour
{
	[SerializeField] private Transform _rotationWrapper;
	[SerializeField] private bool _shouldRespondToMouse = true;
	[SerializeField] private float _rotationAmount = 1f;

	private void OnMouseOver()
	{
		if (!_shouldRespondToMouse) { return; }

		var worldMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition.WithZ(10f));

		Vector3 directionToMouse = transform.position - worldMousePosition;

		float xRotationAmount = (directionToMouse.y * -_rotationAmount);
		// With the mouse one unit above the photo, directionToMouse.y is -1, so the x tilt is one
		// _rotationAmount; the z term is offset by 10 before scaling.
		float zRotationAmount = (directionToMouse.x - 10f) * _rotationAmount;

		_rotationWrapper.localRotation = Quaternion.Euler(xRotationAmount, 0f, zRotationAmount);
	}

	private void OnMouseExit()
	{
		if (!_shouldRespondToMouse) { return; }

		_rotationWrapper.localRotation = Quaternion.Euler(0f, 0f, 0f);
	}
}
