namespace BrisaTec.Ccg
{
	/// <summary>A daily mission is rolled each day; a breadcrumb mission is given once and may be followed by others.</summary>
	public enum DailyMissionType
	{
		Daily,
		Breadcrumb,
	}
}
