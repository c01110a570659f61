/*
 * Adds up scaled game time in fixed steps until Reset sets it back to zero.
 */
using UnityEngine;
using UnityEngine.UI;


public class TimeKeeperScript : MonoBehaviour
{
	public float secondsFromStart { get; set; }

	void FixedUpdate()
	{
		// Inside FixedUpdate, deltaTime gives the fixed timestep.
		secondsFromStart += Time.deltaTime;
	}

	public void Reset()
	{
		secondsFromStart = 0;
	}
}
