using System;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.Helpers
{
    /// <summary>
    /// Paces a polling loop: each tick lasts at least tickLengthMs.
    /// </summary>
    public class SimTickUtil
    {
        private readonly int tickLengthMs;
        private int lastTick = Environment.TickCount;

        public SimTickUtil(int tickLengthMs = 1)
        {
            this.tickLengthMs = tickLengthMs;
        }

        public void NewTickSleep()
        {
            int elapsed = Environment.TickCount - lastTick;
            // A negative elapsed skips the sleep. Example: with a tick of 10 ms and 4 ms already
            // spent, it sleeps 6 ms.
            if (elapsed >= 0 && elapsed < tickLengthMs)
            {
                Thread.Sleep(tickLengthMs - elapsed);
            }
            // Taken after the sleep, so the next tick is measured from here.
            lastTick = Environment.TickCount;
        }
    }
}
