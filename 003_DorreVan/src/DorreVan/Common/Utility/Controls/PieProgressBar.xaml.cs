/*
 * Shows a pie-style ProgressBar in a window and advances it from 1 to 100 by one step every 100
 * ms. The window closes once the bar reaches 100, about ten seconds later. Three independent ways
 * of driving the bar are offered, and each must be ended by its own partner. StartProgressBar with
 * StopProgressBar uses a DispatcherTimer on the UI thread. SetPieProgressBar with
 * ReleaseProgressBar loops on an asynchronous delegate until OnClosed sets blnClosed.
 * SetThreadPorgressBar with ReleaseThreadProgressBar uses a dedicated thread that stops once
 * objThreadProgressBar is null. The background loops only post the increment to the dispatcher,
 * since the bar must be changed on the UI thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DorreVan.Common.Utility.Controls
{
    public partial class PieProgressBar : Window
    {
        public delegate void ApplicationInvoke();
        public delegate void AsyncReciver();

        private DispatcherTimer objTimerCtrl;
        private DispatcherOperation objBarRoutine;
        private Thread objThreadProgressBar;
        private object thisLock = new object();
        private ProgressBar progressBar;
        /// <summary>
        /// Marked volatile so the loop in BarRoutine sees the value that OnClosed sets on the UI
        /// thread.
        /// </summary>
        private volatile bool blnClosed;

        public PieProgressBar()
        {
            InitializeComponent();
        }

        private void CreateProgressBar()
        {
            progressBar = new ProgressBar();
            progressBar.Style = this.Resources["pieStyle"] as Style;
            progressBar.Visibility = Visibility.Visible;
            progressBar.Height = 100;
            progressBar.Width = 100;
            progressBar.Minimum = 1;
            progressBar.Maximum = 100;
            progressBar.Value = 1;
        }

        public void StartProgressBar()
        {
            CreateProgressBar();
            MainGrid.Children.Add(progressBar);
            objTimerCtrl = new DispatcherTimer();
            objTimerCtrl.Interval = TimeSpan.FromMilliseconds(100);
            objTimerCtrl.Tick += new EventHandler(OnTimerTick);
            objTimerCtrl.Start();
        }

        public void StopProgressBar()
        {
            // Requires StartProgressBar to have run first, since the timer is only created there.
            objTimerCtrl.Stop();
            this.Hide();
            this.Close();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            if (progressBar.Value < 100)
            {
                progressBar.Value += 1;
            }
            else
            {
                objTimerCtrl.Stop();
                Close();
            }
        }

        private void BarRoutineSwitcher()
        {
            if (progressBar.Value < 100)
            {
                progressBar.Value += 1;
            }
            else
            {
                Close();
            }
        }

        private void BarRoutine()
        {
            while (!blnClosed)
            {
                Thread.Sleep(100);
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new ApplicationInvoke (BarRoutineSwitcher));
            }
        }

        public void SetPieProgressBar()
        {
            CreateProgressBar();
            MainGrid.Children.Add(progressBar);
            AsyncReciver rv = new AsyncReciver(this.BarRoutine);
            // The delegate's BeginInvoke runs BarRoutine off the UI thread, with no completion
            // callback.
            rv.BeginInvoke(null,null);
        }

        public void ReleaseProgressBar()
        {
            Close();
        }

        private void BarThreadSwitcher()
        {
            if (progressBar.Value < 100)
            {
                progressBar.Value += 1;
            }
            else
            {
                // Clearing the field under the lock ends the thread's loop and stops it from
                // posting again once the window closes.
                lock (thisLock)
                {
                    objThreadProgressBar = null;
                    Close();
                }
            }
        }

        private void ThreadProcProgressBar()
        {
            while (objThreadProgressBar != null)
            {
                Thread.Sleep(100);
                // The field is checked again under the lock because a release may have cleared it
                // during the sleep.
                lock (thisLock)
                {
                    if (objThreadProgressBar != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke( DispatcherPriority.Normal,
                            new ApplicationInvoke (BarThreadSwitcher));
                    }
                }
            }
        }

        public void SetThreadPorgressBar()
        {
            CreateProgressBar();
            MainGrid.Children.Add(progressBar);
            objThreadProgressBar = new Thread(new ThreadStart(ThreadProcProgressBar));

            objThreadProgressBar.Start();
        }

        public void ReleaseThreadProgressBar()
        {
            lock (thisLock)
            {
                if (objThreadProgressBar != null)
                {
                    objThreadProgressBar = null;
                    Close();
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Ends BarRoutine's loop when the window closes, whatever route closed it.
            blnClosed = true;
            base.OnClosed(e);
        }

    }
}
