// Stand-in for Frankfort.Threading (Loom): real threads; calls dispatched to the main thread run in the next frame,
// from a dispatcher object in the scene that outlives level loads.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Frankfort.Threading
{
	public delegate void ThreadDispatchDelegate();

	public static class Loom
	{
		private static readonly List<Dispatch> queue = new List<Dispatch>();
		private static LoomDispatcher dispatcher;
		private static Thread mainThread;

		private class Dispatch
		{
			public ThreadDispatchDelegate call;
			public bool safeMode;
			public ManualResetEvent done;
		}

		// A thread interrupted while it waits ends quietly.
		public static Thread StartSingleThread(ThreadStart targetMethod, System.Threading.ThreadPriority priority = System.Threading.ThreadPriority.Normal, bool autoStartThread = true)
		{
			EnsureDispatcher();
			Thread thread = new Thread(() =>
			{
				try
				{
					targetMethod();
				}
				catch (ThreadInterruptedException)
				{
				}
			});
			thread.IsBackground = true;
			thread.Priority = priority;
			if (autoStartThread)
			{
				thread.Start();
			}
			return thread;
		}

		// On the main thread the call runs at once.
		public static void DispatchToMainThread(ThreadDispatchDelegate dispatchCall, bool waitForExecution = false, bool safeMode = true)
		{
			if (Thread.CurrentThread == mainThread)
			{
				dispatchCall();
				return;
			}
			Dispatch dispatch = new Dispatch { call = dispatchCall, safeMode = safeMode, done = waitForExecution ? new ManualResetEvent(false) : null };
			lock (queue)
			{
				queue.Add(dispatch);
			}
			if (dispatch.done != null)
			{
				dispatch.done.WaitOne();
			}
		}

		public static void WaitForSeconds(float seconds)
		{
			Thread.Sleep(TimeSpan.FromSeconds(seconds));
		}

		private static void EnsureDispatcher()
		{
			mainThread = Thread.CurrentThread;
			if (dispatcher == null)
			{
				GameObject holder = new GameObject("Loom");
				UnityEngine.Object.DontDestroyOnLoad(holder);
				dispatcher = holder.AddComponent<LoomDispatcher>();
			}
		}

		internal static void RunDispatched()
		{
			Dispatch[] pending;
			lock (queue)
			{
				pending = queue.ToArray();
				queue.Clear();
			}
			foreach (Dispatch dispatch in pending)
			{
				try
				{
					dispatch.call();
				}
				catch (Exception e)
				{
					if (!dispatch.safeMode)
					{
						throw;
					}
					Debug.LogException(e);
				}
				finally
				{
					if (dispatch.done != null)
					{
						dispatch.done.Set();
					}
				}
			}
		}
	}

	internal class LoomDispatcher : MonoBehaviour
	{
		private void Update()
		{
			Loom.RunDispatched();
		}
	}
}
