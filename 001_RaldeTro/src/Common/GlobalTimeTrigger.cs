using System;
using System.Windows;
using System.Windows.Threading;

namespace RaldeTro.Common
{
    /// <summary>
    /// Idle exit: once the last window is closed or hidden the trigger runs, and if nothing is
    /// opened within EXIT_WAIT_MINUTES the main window quits the program. Start and Stop may come
    /// from any thread (the IPC monitor stops it); the tick runs on the UI thread.
    /// </summary>
    internal class GlobalTimeTrigger
    {
        private const int EXIT_WAIT_MINUTES = 5;
        private static readonly object locker = new object();
        private static GlobalTimeTrigger instance = null;
        private readonly DispatcherTimer exitTimer;

        private GlobalTimeTrigger()
        {
            exitTimer = new DispatcherTimer(DispatcherPriority.Normal, Application.Current.Dispatcher);
            exitTimer.Interval = TimeSpan.FromMinutes(EXIT_WAIT_MINUTES);
            exitTimer.Tick += ExitTimerTick;
        }

        public static GlobalTimeTrigger GetInstance()
        {
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new GlobalTimeTrigger();
                }
                return instance;
            }
        }

        /// <summary>
        /// Counts the wait from now, also when the trigger was already running.
        /// </summary>
        public void StartTrigger()
        {
            exitTimer.Stop();
            exitTimer.Start();
            Logger.Debug("[GlobalTimeTrigger]exit trigger started");
        }

        public void StopTrigger()
        {
            exitTimer.Stop();
            Logger.Debug("[GlobalTimeTrigger]exit trigger stopped");
        }

        /// <summary>
        /// Called while the program quits; the trigger no longer fires afterwards.
        /// </summary>
        public void UnInitTrigger()
        {
            exitTimer.Stop();
            exitTimer.Tick -= ExitTimerTick;
        }

        private void ExitTimerTick(object sender, EventArgs e)
        {
            exitTimer.Stop();
            Logger.Warn("[GlobalTimeTrigger]no window opened for " + EXIT_WAIT_MINUTES + " min, quit");
            WindowManager.GetInstance().mainWindow.QuitProgram(sender, e);
        }
    }
}
