/// <summary>
/// a range read from a master table (e.g. the gold of a floor).
/// </summary>
public class MinMaxNumber
{
	private float minValue;
	private float maxValue;

	public void Set(float a, float b)
	{
		minValue = a < b ? a : b;
		maxValue = a < b ? b : a;
	}

	public float MinValue { get { return minValue; } }
	public float MaxValue { get { return maxValue; } }
}
