using System;
using System.Windows.Threading;

namespace DigitalMicrophoneManager.Thread
{
    /// <summary>
    /// DispatcherClass
    /// </summary>
    public class DmmDispatcher : IDmmDispatcher
    {
        /// <summary>
        /// Dispatcher
        /// </summary>
        private Dispatcher _dmmDispatcher;
        
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="dispatcher">Dispatcher</param>
        /// <exception cref="ArgumentNullException">The value of 'dispatcher' cannot be null.</exception>
        public DmmDispatcher(Dispatcher dispatcher)
        {
            // Check input value
            if (dispatcher == null)
            {
                throw new ArgumentNullException(@"dispatcher");
            }
            _dmmDispatcher = dispatcher;
        }
        ///<inheritdoc/>
        public void Invoke(Action callback)
        {
            _dmmDispatcher.Invoke(callback);
        }

  }
}
