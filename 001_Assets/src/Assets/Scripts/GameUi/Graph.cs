using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>A line graph of samples (the performance tracker's frame rates), scaled between a minimum and a maximum.</summary>
	public class Graph : MonoBehaviour
	{
		private float[] data = new float[0];
		private float min;
		private float max;

		/// <summary>Takes a copy of the samples and the range the graph spans.</summary>
		public void UpdateData(float[] samples, float minValue, float maxValue)
		{
			data = samples != null ? (float[])samples.Clone() : new float[0];
			min = minValue;
			max = maxValue;
		}
	}
}
