using UnityEngine;

/// <summary>
/// keeps the last moves of a swipe (one axis) to give the inertia when the finger is released; see DelayCounter2D.
/// </summary>
public class DelayCounter
{
	private const float ignore = 5.0f;
	private float[] history;
	private int resetCount;
	private readonly int resetMAX;
	private int pos;

	public DelayCounter(int keepMAX, int reset)
	{
		resetMAX = reset;
		history = new float[keepMAX];
	}

	public void Save(float v)
	{
		history[pos] = v;
		pos++;
		pos %= history.Length;
		// when it hardly moves for a while, the history is dropped.
		if (Mathf.Abs(v) < ignore) {
			this.resetCount++;
			if (this.resetCount >= resetMAX) {
				this.Reset();
			}
		} else {
			this.resetCount = 0;
		}
	}

	public void Reset()
	{
		this.pos = 0;
		this.resetCount = 0;
		for (var i = 0; i < this.history.Length; i++) {
			this.history[i] = 0;
		}
	}

	public float MaxAbsValue {
		get {
			float max = 0;
			foreach (var v in this.history) {
				if (Mathf.Abs(max) < Mathf.Abs(v)) {
					max = v;
				}
			}
			return max;
		}
	}
}
