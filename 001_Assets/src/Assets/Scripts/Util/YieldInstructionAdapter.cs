using System;
using System.Collections;
using System.Threading;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>Makes other things that end (a cancellation, an async operation) into yield instructions.</summary>
	public class YieldInstructionAdapter : IYieldInstruction, IEnumerator
	{
		private readonly Func<bool> isDone;

		private YieldInstructionAdapter(Func<bool> isDone)
		{
			this.isDone = isDone;
		}

		/// <summary>Waits until the token is cancelled.</summary>
		public static IYieldInstruction Create(CancellationToken cancel)
		{
			return new YieldInstructionAdapter(() => cancel.IsCancellationRequested);
		}

		/// <summary>Waits until the operation is done.</summary>
		public static IYieldInstruction Create(AsyncOperation operation)
		{
			return new YieldInstructionAdapter(() => operation.isDone);
		}

		public bool keepWaiting
		{
			get { return !isDone(); }
		}

		object IEnumerator.Current { get { return null; } }
		bool IEnumerator.MoveNext() { return keepWaiting; }
		void IEnumerator.Reset() { }
	}
}
