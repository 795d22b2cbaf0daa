using System;
using System.Collections.Generic;

/// <summary>
/// One state of a BaseManager: acts on the manager's Target (the owner) and asks the manager to change state.
/// OnEnter when the state is entered, OnFrame on each Process while IsPlaying, OnLeave when it is left.
/// </summary>
public class StateBase<T, S>
{
	BaseManager<T, S> manager;

	/// <summary>The owner the states act on.</summary>
	public T Target
	{
		get { return manager.Target; }
	}

	/// <summary>What GoSub passed to this state when it entered it.</summary>
	public object Arguments { get; internal set; }

	/// <summary>While false, Process skips this state's OnFrame (the state waits for a callback). True on entering.</summary>
	public bool IsPlaying { get; set; }

	/// <summary>Called once when a sub state that this state went to returns to it.</summary>
	public Action OnPopedCallback { get; set; }

	internal void AttachManager(BaseManager<T, S> m)
	{
		manager = m;
	}

	public virtual void OnEnter()
	{
	}

	public virtual void OnFrame()
	{
	}

	public virtual void OnLeave()
	{
	}

	/// <summary>Leaves this state for s at the next Process.</summary>
	protected void Next(S s)
	{
		manager.Next(s);
	}

	/// <summary>Enters s at the next Process keeping this state to return to (ReturnSub).</summary>
	protected void GoSub(S s)
	{
		manager.GoSub(s, null);
	}

	protected void GoSub(S s, object args)
	{
		manager.GoSub(s, args);
	}

	/// <summary>Leaves this sub state and resumes the state that went to it.</summary>
	protected void ReturnSub()
	{
		manager.ReturnSub();
	}
}

/// <summary>
/// A state machine for an owner T with states keyed by S. Derived managers register their states in SetupStates;
/// a state change asked during a frame takes effect at the start of the next Process (the last asked wins).
/// A key with no registered state (e.g. None) is a state that does nothing.
/// </summary>
public class BaseManager<T, S>
{
	enum Change
	{
		None,
		Next,
		GoSub,
		ReturnSub,
	}

	readonly Dictionary<S, StateBase<T, S>> states = new Dictionary<S, StateBase<T, S>>();
	readonly Stack<S> subReturns = new Stack<S>();

	S current;
	bool hasCurrent;

	Change pending;
	S pendingState;
	object pendingArgs;

	public T Target { get; private set; }

	public BaseManager()
	{
	}

	public BaseManager(T target, S first)
	{
		Setup(target, first);
	}

	/// <summary>The state now running (valid after the first Process).</summary>
	public S CurrentState
	{
		get { return current; }
	}

	/// <summary>Sets the owner, registers the states and makes first the state that the next Process enters.</summary>
	public void Setup(T target, S first)
	{
		Target = target;
		states.Clear();
		subReturns.Clear();
		hasCurrent = false;
		SetupStates();
		Next(first);
	}

	protected virtual void SetupStates()
	{
	}

	protected void RegisterState(S s, StateBase<T, S> state)
	{
		state.AttachManager(this);
		states[s] = state;
	}

	public void Next(S s)
	{
		pending = Change.Next;
		pendingState = s;
		pendingArgs = null;
	}

	public void GoSub(S s, object args)
	{
		pending = Change.GoSub;
		pendingState = s;
		pendingArgs = args;
	}

	public void ReturnSub()
	{
		pending = Change.ReturnSub;
	}

	/// <summary>One frame: applies the asked state change, then runs the current state's OnFrame.</summary>
	public void Process()
	{
		ApplyChange();

		StateBase<T, S> state;
		if (hasCurrent && states.TryGetValue(current, out state) && state.IsPlaying)
		{
			state.OnFrame();
		}
	}

	void ApplyChange()
	{
		var change = pending;
		pending = Change.None;
		StateBase<T, S> state;

		switch (change)
		{
		case Change.Next:
			if (hasCurrent && states.TryGetValue(current, out state))
			{
				state.OnLeave();
			}
			// the states a sub was called from are not returned to any more
			while (subReturns.Count > 0)
			{
				var s = subReturns.Pop();
				if (states.TryGetValue(s, out state))
				{
					state.OnLeave();
				}
			}
			Enter(pendingState, null);
			break;

		case Change.GoSub:
			if (hasCurrent)
			{
				subReturns.Push(current);
			}
			Enter(pendingState, pendingArgs);
			break;

		case Change.ReturnSub:
			if (subReturns.Count == 0)
			{
				return;
			}
			if (hasCurrent && states.TryGetValue(current, out state))
			{
				state.OnLeave();
			}
			current = subReturns.Pop();
			hasCurrent = true;
			if (states.TryGetValue(current, out state))
			{
				var popped = state.OnPopedCallback;
				state.OnPopedCallback = null;
				if (popped != null)
				{
					popped();
				}
			}
			break;
		}
	}

	void Enter(S s, object args)
	{
		current = s;
		hasCurrent = true;
		StateBase<T, S> state;
		if (states.TryGetValue(s, out state))
		{
			state.Arguments = args;
			state.IsPlaying = true;
			state.OnEnter();
		}
	}
}
