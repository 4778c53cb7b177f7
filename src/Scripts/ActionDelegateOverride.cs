/*
 * Extension methods that call every callback in an ActionDelegate of Action with zero to four
 * arguments, or of Func returning float. Each returns early on an empty set, then wraps the loop
 * in Lock and Unlock so that callbacks may add or remove handlers without changing the set
 * mid-enumeration. Null entries are skipped. Call order follows HashSet enumeration, which is not
 * guaranteed to match registration order.
 */
using System;
using UnityEngine;

public static class ActionDelegateOverride
{
	public static void Invoke(this ActionDelegate<Action> actionDelegate)
	{
		if(actionDelegate._actions.Count == 0)
		{
			return;
		}

		actionDelegate.Lock();
		
		// The finally ensures Unlock runs when a callback throws, so pending changes still apply
		// and the counter returns to 0. The exception still stops the remaining callbacks and
		// propagates to the caller.
		try
		{
			foreach (var action in actionDelegate._actions)
			{
				if (action != null) action.Invoke();
			}
		}
		finally
		{
			actionDelegate.Unlock();
		}
	}
	
	/// <summary>
	/// Catches each callback's exception separately, so later callbacks still run. Only the stack
	/// trace is logged, not the message.
	/// </summary>
	public static void SafeInvoke(this ActionDelegate<Action> actionDelegate)
	{
		if(actionDelegate._actions.Count == 0)
		{
			return;
		}
		
		actionDelegate.Lock();
		
		foreach (var action in actionDelegate._actions)
		{
			try
			{
				if (action != null) action.Invoke();
			}
			catch (Exception e)
			{
				Debug.Log("Error in callback: " + e.StackTrace);
			}
		}
		
		actionDelegate.Unlock();
	}

	public static void Invoke<T>(this ActionDelegate<Action<T>> actionDelegate, T arg)
	{
		if(actionDelegate._actions.Count == 0)
		{
			return;
		}
		
		actionDelegate.Lock();
		
		try
		{
			foreach (var action in actionDelegate._actions)
			{
				if (action != null) action.Invoke(arg);
			}
		}
		finally
		{
			actionDelegate.Unlock();
		}
	}

	public static void Invoke<T1, T2>(this ActionDelegate<Action<T1, T2>> actionDelegate, T1 arg1, T2 arg2)
	{
		if(actionDelegate._actions.Count == 0)
		{
			return;
		}
		
		actionDelegate.Lock();

		try
		{
			foreach (var action in actionDelegate._actions)
			{
				if (action != null) action.Invoke(arg1, arg2);
			}
		}
		finally
		{
			actionDelegate.Unlock();
		}
	}

	public static void Invoke<T1, T2, T3>(this ActionDelegate<Action<T1, T2, T3>> actionDelegate, T1 arg1, T2 arg2, T3 arg3)
	{
		if(actionDelegate._actions.Count == 0)
		{
			return;
		}
		
		actionDelegate.Lock();

		try
		{
			foreach (var action in actionDelegate._actions)
			{
				if (action != null) action.Invoke(arg1, arg2, arg3);
			}
		}
		finally
		{
			actionDelegate.Unlock();
		}
	}

	public static void Invoke<T1, T2, T3, T4>(this ActionDelegate<Action<T1, T2, T3, T4>> actionDelegate, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
	{
		if(actionDelegate._actions.Count == 0)
		{
			return;
		}
		
		actionDelegate.Lock();

		try
		{
			foreach (var action in actionDelegate._actions)
			{
				if (action != null) action.Invoke(arg1, arg2, arg3, arg4);
			}
		}
		finally
		{
			actionDelegate.Unlock();
		}
	}

	/// <summary>
	/// Returns the product of all results, starting from 1, so an empty or all-null set yields 1.
	/// Handlers returning 0.5 and 2 give 1.0, and any handler returning 0 makes the total 0.
	/// </summary>
	public static float InvokeMultiply<T1>(this ActionDelegate<Func<T1, float>> actionDelegate, T1 arg1)
	{
		if(actionDelegate._actions.Count == 0)
		{
			return 1;
		}

		float total = 1;
		
		actionDelegate.Lock();

		try
		{
			foreach (var action in actionDelegate._actions)
			{
				if (action != null)
				{
					total *= action(arg1);
				}
			}
		}
		finally
		{
			actionDelegate.Unlock();
		}

		return total;
	}
}
