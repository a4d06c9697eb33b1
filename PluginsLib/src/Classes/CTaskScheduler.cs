using System;
using System.Collections.Generic;
using System.Threading;

namespace PluginsLib.Classes
{
    /// <summary>
    /// Keeps every scheduled timer in one list so StopTask can dispose all of them together.
    /// </summary>
    public class CTaskScheduler
    {
        // Singleton instance
        private static CTaskScheduler _instance;
        private List<Timer> timers = new List<Timer>();

        // Private constructor to prevent instantiation outside the class
        private CTaskScheduler() { }

        // Public property to access the singleton instance
        public static CTaskScheduler Instance => _instance ?? (_instance = new CTaskScheduler());

        // Method to schedule a task to run at a specific time and interval in hours
        public void ScheduleTask(int hour, int min, double intervalInHour, Action task)
        {
            // Calculate the initial delay until the first execution
            DateTime now = DateTime.Now;
            // The seconds and milliseconds are zeroed, so 14:30 scheduled at 14:30:20 counts as
            // already passed and moves to tomorrow.
            DateTime firstRun = new DateTime(now.Year, now.Month, now.Day, hour, min, 0, 0);

            // If the specified time has already passed today, move to the next day
            if (now > firstRun)
            {
                firstRun = firstRun.AddDays(1);
            }

            // Example: scheduling 08:00 at 22:00 gives a first run tomorrow and a delay of 10
            // hours.
            TimeSpan initialDelay = firstRun - now;

            // Ensure the initialDelay is not negative
            if (initialDelay <= TimeSpan.Zero)
            {
                initialDelay = TimeSpan.Zero; // Run immediately if the time has already passed
            }

            // Create a timer that will execute the task at the specified interval
            Timer timer = new Timer(
                _ =>
                {
                    // This runs on a thread-pool thread, so the task must not rely on the caller's
                    // thread.
                    task(); // Run the task
                },
                null,
                initialDelay,
                TimeSpan.FromHours(intervalInHour) // Use hours as the timer interval
            );

            // The reference stays in the list so the timer can be disposed later by StopTask.
            timers.Add(timer); // Add the timer to the list to manage it
        }

        // Method to stop the timers
        public void StopTask()
        {
            foreach (Timer timer in timers)
            {
                timer.Dispose();
            }
            timers.Clear();
            // Clearing the instance means the next use of Instance builds a fresh scheduler with
            // an empty timer list.
            _instance = null;
        }
    }
}
