/*
 * Wraps a System.Threading.Timer that raises the given EventHandler, with this wrapper as sender,
 * after dueTime milliseconds and then every period milliseconds, until IncreaseResource or Dispose
 * stops it.
 */
namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    using System;
    using System.Threading;

    internal sealed class ReferenceSettings : IDisposable
    {
        private TimerCallback namesSet;
        private EventHandler optionsHandle;
        internal DateTime userDataPosition;
        private Timer lastQuery;

        internal ReferenceSettings(uint dueTime, uint period, EventHandler callback)
        {

            optionsHandle = callback;
            // The TimerCallback delegate is held in a field so it lives as long as this object.
            namesSet = new TimerCallback(this.BuildStore);
            lastQuery = new Timer(namesSet, null, dueTime, period);
            // Records the local time of construction.
            userDataPosition = DateTime.Now;

        }

        private void BuildStore(object state)
        {

            // A null callback turns each tick into a no-op.
            if (optionsHandle != null)
                optionsHandle(this, EventArgs.Empty);

        }

        void IDisposable.Dispose()
        {

            this.IncreaseResource();

        }

        internal void IncreaseResource()
        {

            if (lastQuery != null)
            {
                lastQuery.Dispose();
                // Clearing the field makes later calls to IncreaseResource or Dispose do nothing.
                lastQuery = null;
            }

        }

    }
}
