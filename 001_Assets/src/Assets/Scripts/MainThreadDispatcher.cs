/*
 * Defines a minimal cancellation token and source, and a singleton that runs actions on Unity's
 * main thread. Dispatch runs the action at once on the main thread and queues it from any other
 * thread. Update drains the queue each frame within a time budget. Awake must run before
 * dispatching so the main thread is known.
 */
using System.Threading;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	public struct CancellationToken
	{
		readonly CancellationTokenSource Source;

		/// <summary>
		/// The default value has a null Source, so None can never be canceled and never reports a
		/// request.
		/// </summary>
		public static CancellationToken None = default(CancellationToken);

		public bool CanBeCanceled => Source != null;

		public bool IsCancellationRequested
		{
			get
			{
				if (Source == null) { return false; }
				return Source.IsCancellationRequested;
			}
		}

		public CancellationToken(CancellationTokenSource source)
		{
			Source = source;
		}
	}

	public class CancellationTokenSource
	{
		public bool IsCancellationRequested { get; private set; }
		public CancellationToken Token => new CancellationToken(this);
		
		/// <summary>
		/// Cancel only sets a flag; nothing is notified, so holders must poll the token.
		/// </summary>
		public void Cancel()
		{
			IsCancellationRequested = true;
		}
	}

	public class MainThreadDispatcher : GlobalSingleton<MainThreadDispatcher>
	{
		public Thread MainThread { get; private set; }
		public static bool IsMainThread => GlobalSingleton<MainThreadDispatcher>.Instance.MainThread == Thread.CurrentThread;
		
		ConcurrentQueue<System.Action> PendingTasks = new ConcurrentQueue<System.Action>();
		public float DispatchPerFrameSec = 0.3f;

		/// <summary>
		/// When base.Awake returns false, MainThread stays null and Dispatch queues every action.
		/// </summary>
		public override bool Awake()
		{
			if (!base.Awake()) { return false; }
			
			MainThread = Thread.CurrentThread;
			return true;
		}

		public void Dispatch(System.Action action)
		{
			if (Thread.CurrentThread == MainThread)
			{
				action();
				return;
			}

			PendingTasks.Enqueue(action);
		}

		/// <summary>
		/// The budget is checked after each task, so at least one task runs and the frame can
		/// overrun by one task; for example, 0.2 s tasks under a 0.3 s budget let two run, and the
		/// rest wait for later frames.
		/// </summary>
		void Update()
		{
			float startTime = Time.realtimeSinceStartup;
			while (PendingTasks.TryDequeue(out var nextTask))
			{
				nextTask();
				if (Time.realtimeSinceStartup > startTime + DispatchPerFrameSec)
				{
					break;
				}
			}
		}
	}
}
