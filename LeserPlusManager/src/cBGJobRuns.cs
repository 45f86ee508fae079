/*
 * Tracks running background jobs with an atomic counter and reports whether any are running. After
 * each change it raises property notifications for WPF bindings on the application dispatcher
 * thread.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Threading;

namespace LeserPlusManager
{
    public class cBGJobRuns : INotifyPropertyChanged
    {
        private long _BGJobCnt = 0;
        /// <summary>
        /// True while the count is above zero, e.g. two increments and one decrement leave 1, still
        /// true.
        /// </summary>
        public bool BGJobRuns { get { return Interlocked.Read(ref _BGJobCnt) > 0; } }

        public bool BGJobRunsNeg { get { return !BGJobRuns; } }

        public void BGJob_Inc()
        {
            Interlocked.Increment(ref _BGJobCnt);
            NotifyPropertyChanged("BGJobRuns");
            NotifyPropertyChanged("BGJobRunsNeg");
        }

        public void BGJob_Dec()
        {
            // Not clamped: an unmatched decrement pushes the count below zero, and BGJobRuns stays
            // false until increments raise it above zero.
            Interlocked.Decrement(ref _BGJobCnt);
            NotifyPropertyChanged("BGJobRuns");
            NotifyPropertyChanged("BGJobRunsNeg");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                // From other threads, Invoke blocks the caller until the handlers have run on the
                // dispatcher thread.
                if (Application.Current.Dispatcher.CheckAccess())
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                else
                    Application.Current.Dispatcher.Invoke(new Action(() => PropertyChanged(this, new PropertyChangedEventArgs(info))));
            }
        }
    }
}
