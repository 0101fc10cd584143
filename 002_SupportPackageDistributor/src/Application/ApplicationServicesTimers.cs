/*
 * Hands out two process-wide System.Timers timers, one ticking every 60 seconds and one every 15,
 * each created and started on its first read and reused after that. Callers attach their own
 * Elapsed handlers to the shared instance, and one lock guards the creation of both.
 */
using System.Timers;
using Timer = System.Timers.Timer;

namespace SupportPackageDistributor.Application;

public static class ApplicationServicesTimers
{
    #region Constants
    const int LazyIntervalInSeconds = 60;
    const int ShortIntervalInSeconds = 15;
    #endregion

    #region Fields
    private static Timer _lazyIntervalTimer;
    private static Timer _shortIntervalTimer;
    /// <summary>
    /// Both getters share this lock, so creating one timer briefly blocks the first read of the
    /// other.
    /// </summary>
    private static readonly object TimerLock = new();
    #endregion

    #region Properties
    /// <summary>
    /// Lazy creation here runs under a lock, so two threads that access it first at the same
    /// moment get the same timer.
    /// </summary>
    public static Timer LazyIntervalTimerInstance
    {
        get
        {
            lock (TimerLock)
            {
                if (_lazyIntervalTimer != null)
                {
                    return _lazyIntervalTimer;
                }

                _lazyIntervalTimer = new Timer
                {
                    Interval = LazyIntervalInSeconds * 1000d
                };

                // The timer starts before any caller has subscribed, so ticks before a handler is
                // attached reach no one; AutoReset keeps its default, so it keeps firing.
                _lazyIntervalTimer.Start();

                return _lazyIntervalTimer;
            }
        }
    }

    public static Timer ShortIntervalTimerInstance
    {
        get
        {
            lock (TimerLock)
            {
                if (_shortIntervalTimer != null)
                {
                    return _shortIntervalTimer;
                }

                _shortIntervalTimer = new Timer
                {
                    Interval = ShortIntervalInSeconds * 1000d
                };

                _shortIntervalTimer.Start();

                return _shortIntervalTimer;
            }
        }
    }
    #endregion
}
