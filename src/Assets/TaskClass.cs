using System.Collections;

/// <summary>
/// a step of LocalTasks: takes the result of the step before and runs as a coroutine.
/// </summary>
public interface TaskClass<IOType>
{
	IEnumerator Process(IOType input);
}
