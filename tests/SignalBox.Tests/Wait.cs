using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SignalBox.Tests
{
    internal static class Wait
    {
        /// <summary>
        /// Handles the messages of this thread until the condition holds, for 10 seconds at most.
        /// </summary>
        public static void For(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condition(), "waited 10 seconds");
        }
    }
}
