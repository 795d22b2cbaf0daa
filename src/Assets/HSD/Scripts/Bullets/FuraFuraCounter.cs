/*
 * Produces a sine wobble, one value per frame. OnFrame sets Current to BaseValue plus Radius times
 * sin(2π·counter/Freq). MoveCurrent adds Current into TotalMoved and returns it, so a caller reads
 * the value first and then calls OnFrame to advance.
 */
using UnityEngine;

public class FuraFuraCounter {

	public float Radius;
	public float Freq;
	public float BaseValue;

	public float Current = 0;

	public int counter = 0;

	public float TotalMoved = 0;

	public FuraFuraCounter()
	{
		SetParams();
	}

	public FuraFuraCounter(float rad, float freq, float bval)
	{
		SetParams(rad, freq, bval);
	}

	public void SetParams()
    {
        // Picks a random radius from 2.5 to 4 and a period of 75 to 114 frames, because the
        // integer Random.Range excludes its upper bound.
        SetParams(UnityEngine.Random.Range(2.5f, 4f), (float)UnityEngine.Random.Range(75, 115), 0.0f);
    }

    public void SetParams(float rad, float freq, float bval)
	{
		counter = 0;
		Radius = rad;
		Freq = freq;
		BaseValue = bval;

		// A zero Freq would make OnFrame divide by zero, so it is replaced with 1.
		if(Freq == 0)	Freq = 1;

		TotalMoved = 0;
	}

	public void Reset()
	{
		SetParams(0f, 1, 0.0f);
	}

	public void OnFrame()
	{
		float x = Mathf.Sin(6.2831855f * counter / Freq) * Radius;
		Current = x + BaseValue;

		counter++;
	}

	public float MoveCurrent()
	{
		TotalMoved += Current;
		return Current;
	}
}
