namespace BrisaTec.Ccg {
	public enum ManaType {
		Blue,
		Yellow,
		Red,
		Green,
		Orange,
		Purple,
		Clear,
		/// <summary>
		/// Count is the number of distinct colors. The aliases below share existing values and add
		/// no new ones.
		/// </summary>
		Count,
		Mental = Clear,
		Colorless = Clear,
		Black = Clear,
		cnt = Count
	}

	public enum CardReleaseState {
		Alpha,
		Beta1,
		Beta2,
		Beta3,
		Beta4,
		Beta5,
		Beta6,
		Beta7,

		Production // must be last in list so default is greatest value
	}
}
