using System;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Watches the cards chosen in a card wheel: valid while their count is between the minimum and the maximum,
	/// CanAdd while one more may be chosen. IsValidChanged is raised when validity changes; Dispose stops watching.
	/// </summary>
	public class SelectionCountValidator : IDisposable
	{
		private readonly CardWheel wheel;
		private readonly int minCount;
		private readonly int maxCount;
		private bool isValid;

		public event EventHandler IsValidChanged;

		public SelectionCountValidator(CardWheel wheel, int minCount, int maxCount)
		{
			XDebug.Verify(wheel != null && minCount <= maxCount, "SelectionCountValidator: bad wheel or counts {0}..{1}", minCount, maxCount);
			this.wheel = wheel;
			this.minCount = minCount;
			this.maxCount = maxCount;
			isValid = computeIsValid();
			if (wheel != null)
			{
				wheel.SelectionChanged += onSelectionChanged;
			}
		}

		public bool IsValid
		{
			get { return isValid; }
		}

		public bool CanAdd
		{
			get { return count < maxCount; }
		}

		private int count
		{
			get { return wheel != null ? wheel.InternalSelectedCardCount : 0; }
		}

		private bool computeIsValid()
		{
			int n = count;
			return n >= minCount && n <= maxCount;
		}

		private void onSelectionChanged(object sender, CardWheelSelectionChangedArgs args)
		{
			bool valid = computeIsValid();
			if (valid != isValid)
			{
				isValid = valid;
				if (IsValidChanged != null)
				{
					IsValidChanged(this, EventArgs.Empty);
				}
			}
		}

		public void Dispose()
		{
			if (wheel != null)
			{
				wheel.SelectionChanged -= onSelectionChanged;
			}
			IsValidChanged = null;
		}
	}
}
