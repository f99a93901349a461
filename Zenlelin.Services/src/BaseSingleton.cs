/*
 * Gives each derived type one shared instance, created on first read of Instance under a
 * double-checked lock so that concurrent first reads build only one.
 */
namespace Zenlelin.Services
{
    public abstract class BaseSingleton<T> where T : BaseSingleton<T>, new()
    {
        private static T _instance;
        private static readonly object _lockObject = new object();

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new T();
                        }
                    }
                }

                return _instance;
            }
        }

        protected abstract void Init();

        protected BaseSingleton()
        {
            // Runs during base construction, so the derived type's field initializers have already
            // run but its constructor body has not.
            Init();
        }
    }
}
