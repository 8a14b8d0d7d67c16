using System;

namespace Tortador.Library.Utility
{
    /// <summary>
    /// Creates the value with the factory on the first Get and keeps it. Not thread-safe; a
    /// factory that throws is tried again on the next Get.
    /// </summary>
    public class LazyInit<T>
    {
        private readonly Func<T> _factory;
        private T _value;

        public LazyInit(Func<T> factory)
        {
            _factory = factory;
        }

        public bool IsInitialized { get; private set; }

        public T Get()
        {
            if (!IsInitialized)
            {
                _value = _factory();
                IsInitialized = true;
            }
            return _value;
        }
    }
}
