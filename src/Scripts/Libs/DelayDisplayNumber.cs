using System.Collections.Generic;

/// <summary>
/// 指定時間分前の値を返すnumber: shows the real number as it was the given count of frames before.
/// </summary>
public class DelayDisplayNumber
{
	private readonly int delayFrames;
	private readonly Queue<int> history = new Queue<int>();
	private int realNumber;

	public DelayDisplayNumber(int delayFrames)
	{
		this.delayFrames = delayFrames < 0 ? 0 : delayFrames;
	}

	public void SetRealNumber(int n)
	{
		if (history.Count == 0) {
			// nothing to lag behind yet
			for (int i = 0; i <= delayFrames; i++) {
				history.Enqueue(n);
			}
		}
		realNumber = n;
	}

	public void UpdateFrame()
	{
		history.Enqueue(realNumber);
		while (history.Count > delayFrames + 1) {
			history.Dequeue();
		}
	}

	public int GetCurrentNumber()
	{
		return history.Count == 0 ? realNumber : history.Peek();
	}
}
