/*
 * Keeps a rolling frame-rate average: each Update stores timeScale divided by deltaTime in a
 * 100-slot ring buffer, skipping zero-delta frames, and recomputes the integer average that
 * Framerate returns.
 */
using UnityEngine;

public class FPS
{
    public void Update()
    {
        CalculateFrameRate();
    }

    private const int NUM_STORED_FRAME_RATE_VALUES = 100;
    private float[] lastFrameRateValues = new float[NUM_STORED_FRAME_RATE_VALUES];
    private int nextStoredFrameRateValueIndex = 0;
    private float averageFrameRate;
    public int Framerate
    {
        get { return (int) averageFrameRate; }
    }

    public void CalculateFrameRate()
    {
        if (Time.deltaTime > 0)
        {
            lastFrameRateValues[nextStoredFrameRateValueIndex] = Time.timeScale / Time.deltaTime;
            nextStoredFrameRateValueIndex = (nextStoredFrameRateValueIndex + 1) % NUM_STORED_FRAME_RATE_VALUES;

            int total = 0;

            for (int index = 0; index < NUM_STORED_FRAME_RATE_VALUES; index++)
            {
                total += (int)lastFrameRateValues[index];
            }
            // Each slot is truncated and divided over all 100 slots, so unfilled zero slots pull
            // it down at first: 50 frames at 60 give 3000/100 = 30.
            averageFrameRate = total / NUM_STORED_FRAME_RATE_VALUES;
        }
    }
}
