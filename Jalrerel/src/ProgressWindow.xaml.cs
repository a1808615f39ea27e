/*
 * Shows a progress dialog for an IProgressOperation. Its events may arrive on any thread and are
 * queued onto the window's dispatcher, which updates the bar, status line and info tip. The
 * finished flag makes closing the window cancel only an operation that has not ended.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NETXPF.Library;
using System.Windows.Media.Imaging;
using Jalrerel.PluginSDK;

namespace Jalrerel {
    /// <summary>
    /// Interaktionslogik für ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window {
        private IProgressOperation operation;
        /// <summary>
        /// Set only by Finish, before it calls Close, so the Closing handler does not cancel an
        /// operation that already completed or failed.
        /// </summary>
        private bool finished;

        public ProgressWindow() {
            // This loads the icon from the pack URI itself instead of using App.AppIcon.
            Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Resources;component/Images/Application/ApplicationMenu.png"));
            InitializeComponent();
        }

        /// <summary>
        /// Starts the operation once shown, follows its progress, status and info tip, cancels it
        /// from the Cancel button or on closing, and closes when it completes or fails.
        /// </summary>
        public ProgressWindow(IProgressOperation operation) : this() {
            this.operation = operation;
            cProgress.IsIndeterminate = false;
            cCancel.Visibility = Visibility.Visible;
            // BeginInvoke queues each update on the window's UI thread, since the operation may
            // raise its events from another thread.
            operation.ProgressChanged += (s, e) => Dispatcher.BeginInvoke(new Action(ShowProgress));
            operation.StatusChanged += (s, e) => Dispatcher.BeginInvoke(new Action(ShowStatus));
            operation.Complete += (s, e) => Dispatcher.BeginInvoke(new Action(Finish));
            operation.Error += (s, e) => Dispatcher.BeginInvoke(new Action(delegate {
                MessageBox.Show(this, e.ExceptionObject.ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Error);
                Finish();
            }));
            Loaded += (s, e) => operation.Start();
            Closing += (s, e) => { if (!finished) operation.CancelAsync(); };
        }

        private void ShowProgress() {
            // Maximum is at least 1 and Value is clamped to it; for example, Total 0 and Current 5
            // give Maximum 1 and Value 1.
            cProgress.Maximum = Math.Max(operation.Total, 1);
            cProgress.Value = Math.Min(operation.Current, cProgress.Maximum);
        }

        private void ShowStatus() {
            // With Status "Copying" and SubStatus "a.txt" this shows "Copying - a.txt"; a null or
            // empty SubStatus drops the suffix.
            cStatus.Text = operation.Status + (string.IsNullOrEmpty(operation.SubStatus) ? "" : " - " + operation.SubStatus);
            object tip = operation.InfoTip;
            cInfoTip.Text = tip == null ? "" : tip.ToString();
            cInfoTip.Visibility = tip == null ? Visibility.Collapsed : Visibility.Visible;
            ShowProgress();
        }

        private void Finish() {
            finished = true;
            Close();
        }

        private void cCancel_Click(object sender, RoutedEventArgs e) {
            // Disabling the button stops repeat requests; the window stays open until the
            // operation raises Complete or Error.
            cCancel.IsEnabled = false;
            operation.CancelAsync();
        }
    }
}
