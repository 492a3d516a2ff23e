namespace BrisaTec.Util
{
	/// <summary>
	/// A panel of the main menu's band, one of each kind: the live one is T.Instance from its Awake to its OnDestroy.
	/// Show takes the parameters the panel is opened with (each kind reads its own).
	/// </summary>
	public class XBandPanel<T> : XPanel where T : XBandPanel<T>
	{
		private static T instance;

		public static T Instance
		{
			get { return instance; }
		}

		public static bool IsInstantiated
		{
			get { return instance != null; }
		}

		protected override void Awake()
		{
			base.Awake();
			XDebug.Verify(instance == null || instance == this, "XBandPanel<{0}>: a second instance", typeof(T).Name);
			instance = (T)this;
		}

		protected override void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
			base.OnDestroy();
		}

		public override void Show(bool immediate = false)
		{
			Show(immediate, null);
		}

		public virtual void Show(bool immediate = false, object param = null)
		{
			base.Show(immediate);
		}
	}
}
