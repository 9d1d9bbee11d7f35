/*
 * Slides an arrow object from its start to its target over and over, at a fixed depth of -18.
 */
using UnityEngine;

public class AttackArrow
{
	public GameObject arrow;
	
	public Vector3 startPosition;
	
	public Vector3 targetPosition;
	
	private float timer;
	
	private float speed = 0.25f;
	
	public AttackArrow(GameObject arrow, Vector3 startPosition, Vector3 targetPosition)
	{
		this.arrow = arrow;
		this.startPosition = startPosition;
		this.targetPosition = targetPosition;
	}
	
	public void Update()
	{
		// At speed 0.25 one pass takes about four seconds of frame time.
		this.timer += Time.deltaTime * this.speed;
		Vector3 position = Vector3.Lerp(this.startPosition, this.targetPosition, this.timer);
		position.z = -18f;
		this.arrow.transform.position = position;
		if (this.timer > 1f)
		{
			// Wrapping to 0 snaps the arrow back to the start.
			this.timer = 0f;
		}
	}
}
