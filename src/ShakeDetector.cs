/*
 * Watches the accelerometer through a low-pass filter and raises shakeEvent on every frame where
 * the reading departs from the filtered value by at least the threshold.
 */
using UnityEngine;
using UnityEngine.Events;

public class ShakeDetector : MonoBehaviour
{
	private float accelerometerUpdateInterval = 1.0f / 60.0f;
	private float lowPassKernelWidthInSeconds = 1.0f;

	private float shakeDetectionThreshold = 3.5f;

	private float lowPassFilterFactor;
 
	private Vector3 lowPassValue;
 
	[HideInInspector] public UnityEvent shakeEvent;

	void Start()
	{
		if (shakeEvent == null)
		{
			shakeEvent = new UnityEvent();
		}
		// 1/60 divided by 1 second gives about 0.0167, the fraction of each new reading blended in
		// per frame.
		lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;
		// Squared (3.5 becomes 12.25) to compare with sqrMagnitude without a square root.
		shakeDetectionThreshold *= shakeDetectionThreshold;
		lowPassValue = Input.acceleration;
	}
 
	void Update()
	{
		Vector3 acceleration = Input.acceleration;
		lowPassValue = Vector3.Lerp(lowPassValue, acceleration, lowPassFilterFactor);
		var deltaAcceleration = acceleration-lowPassValue;
 
		if (deltaAcceleration.sqrMagnitude >= shakeDetectionThreshold)
		{
			shakeEvent.Invoke();
		}
	}
}
