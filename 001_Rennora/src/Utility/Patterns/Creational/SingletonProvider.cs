namespace Rennora.Utility.Patterns.Creational
{
    /// <summary>
    /// Gives one shared T per closed generic type.
    /// </summary>
    public class SingletonProvider<T> where T : new()
    {
        /// <summary>
        /// Acts as a singleton creator - this prevents the need for lazy initialization and the
        /// thread safety that requires.
        /// </summary>
        private class SingletonCreator
        {
            internal static readonly T instance = new T();
        }

        private SingletonProvider()
        { }

        public static T Instance
        {
            get { return SingletonCreator.instance; }
        }

    }
}
