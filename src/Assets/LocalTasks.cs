/*
 * Runs a queue of coroutine tasks one after another inside a single Unity coroutine, feeding each
 * task's result in as the next task's input. Each LocalTaskCore wraps a factory that builds an
 * enumerator from an input and a callback that stores the result. proc sets the input and calls
 * init before stepping each task. An exception thrown while stepping is logged and sets HasError,
 * and the task then ends as if it had finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LocalTaskCore : IEnumerator
{
	/// <summary>
	/// Factory taking the task input and a setter for Result; it is invoked afresh by each init
	/// call.
	/// </summary>
	protected Func<object, Action<object>, IEnumerator> source;
	protected IEnumerator main;
	public object Result;
	public object input;
	public bool HasError;
	public LocalTaskCore(Func<object, Action<object>, IEnumerator> proc)
	{
		source = proc;
	}
	public void init()
	{
		// Must run after input is set. If MoveNext runs before it, main is null, and the catch
		// turns that into HasError and false.
		main = source(input, delegate(object r)
		{
			Result = r;
		});
	}

	public object Current
	{
		get
		{
			try
			{
				return main.Current;
			}
			catch(Exception e)
			{
				HasError = true;
				Debug.LogError(e.Message);
				return null;
			}
		}
	}

	public bool MoveNext()
	{
		try
		{
			return main.MoveNext();
		}
		catch(Exception e)
		{
			HasError = true;
			Debug.LogError(e.Message);
			return false;
		}
	}
	public void Reset()
	{
		main.Reset();
	}
}
public class LocalTaskCore<InputType, OutputType> : LocalTaskCore
{
	public LocalTaskCore(Func<InputType, Action<OutputType>, IEnumerator> proc)
		: base(delegate(object i, Action<object>o )
		{
			Action<OutputType> oo = delegate(OutputType obj)
			{
				o(obj);
			};
			// Input that is null or of the wrong type becomes default(InputType) instead of
			// throwing.
			InputType ii = (i is InputType) ? (InputType)i : default(InputType);
			return proc(ii, oo);
		})
	{
	}
}
public class LocalTasks
{
	/// <summary>
	/// proc consumes this list from the front, removing each task as it starts, so the queue runs
	/// once.
	/// </summary>
	private List<LocalTaskCore> tasks;
	public object Result;
	public LocalTasks()
	{
		tasks = new List<LocalTaskCore>();
	}
	public static void test(MonoBehaviour m)
	{
		LocalTasks lt = new LocalTasks();
		lt.AddIOTask<string, string>(cors.Proc1)
			.AddIOTask<string, string>(cors.Proc1)
			.AddIOTask<string, string>(cors.Proc2)
			.AddIOTask<string, string>(cors.Proc1)
			.AddIOTask<string, string>(cors.Proc1);
		m.StartCoroutine(lt.proc());
	}
	public static void test2(MonoBehaviour m, GameObject target)
	{
		LocalTasks lt = new LocalTasks();
		lt.SetInitialInput(target);
		lt.AddTask<GameObject, cors.MovingClass>();
		lt.StartCoRoutine(m);
	}
	public void StartCoRoutine(MonoBehaviour forCoRoutine)
	{
		forCoRoutine.StartCoroutine(proc());
	}
	public void SetInitialInput(object input)
	{
		// Result is the pipe between tasks; this seeds the first task's input.
		Result = input;
	}
	public LocalTasks AddOneShotTask(Action oneShot)
	{
		OneShotTask fired = new OneShotTask(oneShot);
		return AddTask<object>(fired);
	}
	public LocalTasks AddTask(Func<IEnumerator> proc)
	{
		// These untyped tasks never call the callback, so their Result stays null and the next
		// task receives null.
		tasks.Add(new LocalTaskCore(delegate(object i, Action<object> o)
		{
			return proc();
		}));
		return this;
	}
	public LocalTasks AddTask(IEnumerator proc)
	{
		tasks.Add(new LocalTaskCore(delegate(object i, Action<object> o)
		{
			return proc;
		}));
		return this;
	}

	public LocalTasks AddOTask<O>(Func<Action<O>, IEnumerator> proc)
	{
		tasks.Add(new LocalTaskCore<object, O>(delegate(object i, Action<O> o)
		{
			return proc(o);
		}));
		return this;
	}
	public LocalTasks AddITask<I>(Func<I, Action<object>, IEnumerator> proc)
	{
		tasks.Add(new LocalTaskCore<I, object>(proc));
		return this;
	}
	public LocalTasks AddIOTask<I, O>(Func<I, Action<O>, IEnumerator> proc)
	{
		tasks.Add(new LocalTaskCore<I, O>(proc));
		return this;
	}
	public LocalTasks AddTask<IOType>(Func<IOType, IEnumerator> proc)
	{
		tasks.Add(new LocalTaskCore<IOType, IOType>(delegate(IOType i, Action<IOType> o)
		{
			// Calling o(i) first passes the input through unchanged to the next task, whatever the
			// enumerator does.
			o(i);
			return proc(i);
		}));
		return this;
	}

	public LocalTasks AddTask<IOType>(TaskClass<IOType> task)
	{
		tasks.Add(new LocalTaskCore<IOType, IOType>(delegate(IOType i, Action<IOType> o)
		{
			o(i);
			return task.Process(i);
		}));
		return this;
	}

	public LocalTasks AddTask<IOType, TaskType>()
		where TaskType : TaskClass<IOType>, new()
	{
		tasks.Add(new LocalTaskCore<IOType, IOType>(processNewTask<IOType, TaskType>));
		return this;
	}
	public IEnumerator proc()
	{
		// Unity resumes after this first yield on a later frame, so no task starts in the call
		// that begins the coroutine.
		yield return null;

		while(tasks.Count > 0)
		{
			LocalTaskCore task = tasks[0];
			tasks.RemoveAt(0);
			task.input = Result;
			task.init();
			while(task.MoveNext())
			{
				// Each yielded value goes to Unity, so waits such as nested coroutines inside a
				// task take effect.
				yield return task.Current;
			}
			// Example: if Proc1 reports "a", Result becomes "a" and the following task receives
			// "a". If a task ends without reporting, null is passed on.
			Result = task.Result;
		}
		yield break;
	}
	static IEnumerator processNewTask<IOType, TaskType>(IOType i, Action<IOType> o)
		where TaskType : TaskClass<IOType>, new()
	{
		TaskType task = new TaskType();
		o(i);
		return task.Process(i);
	}
}
