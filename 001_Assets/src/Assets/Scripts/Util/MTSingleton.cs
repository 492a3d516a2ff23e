namespace BrisaTec.Util
{
    /// <summary>
    /// A thread-safe singleton of a plain class. The first use of Instance (or Instantiate) creates it: a new T, then its
    /// ISingleton.Init, whose result is the instance. While Init runs, an instance that it hands to setPendingInstance is
    /// already returned by Instance on the loading thread, so that its post-processing can look itself up.
    /// </summary>
    public class MTSingleton<T> where T : class, new()
    {
        private static readonly object padlock = new object();
        private static volatile T instance;
        [System.ThreadStatic]
        private static T pending;

        public static T Instance
        {
            get
            {
                return instance ?? pending ?? Instantiate();
            }
        }

        /// <summary>Whether the instance has been created (Instance would not create it).</summary>
        public static bool IsInstantiated
        {
            get { return instance != null; }
        }

        public static T Instantiate()
        {
            lock (padlock)
            {
                if (instance == null)
                {
                    var created = new T();
                    var singleton = created as ISingleton;
                    var result = singleton != null ? singleton.Init() as T : created;
                    XDebug.Verify(result != null, "MTSingleton<{0}>: Init returned no instance", typeof(T).Name);
                    instance = result;
                    pending = null;
                }
                return instance;
            }
        }

        protected static void setPendingInstance(T value)
        {
            pending = value;
        }
    }
}
