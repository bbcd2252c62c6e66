using System;
using System.Globalization;
using System.Threading;

namespace SignalBox.Tests
{
    internal static class Culture
    {
        /// <summary>
        /// Runs the action with this thread's culture set to the named one ("" is the invariant
        /// culture), then sets the culture back.
        /// </summary>
        public static void In(string name, Action action)
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
            try
            {
                action();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }
    }
}
