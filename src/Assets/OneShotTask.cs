using System;
using System.Collections;

/// <summary>
/// a LocalTasks step that calls an action once and hands its input on.
/// </summary>
public class OneShotTask : TaskClass<object>
{
	private readonly Action oneShot;

	public OneShotTask(Action oneShot)
	{
		this.oneShot = oneShot;
	}

	public IEnumerator Process(object input)
	{
		oneShot();
		yield break;
	}
}
