/*
 * Hosts the single UpdatesWindow and decides what it shows from command-line switches. The startup
 * overload reads the process's own arguments, and the other overload takes arguments passed on
 * from a later launch. /UPDATENOTIFY first shows a modal check prompt; after that, /UPDATES,
 * /UPDATESNONEED and /HIDE pick a page or hide the window, and by default the window is shown. The
 * main window itself stays hidden, and closing the UpdatesWindow closes the tip window and then
 * this window.
 */
using CALTETIX.ProgramUpdate.Common.Log;
using CALTETIX.ProgramUpdate.Common.Notification;
using CALTETIX.ProgramUpdate.Common.Utils;
using CALTETIX.ProgramUpdate.Tool.Common;
using CALTETIX.ProgramUpdate.Tool.View;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace CALTETIX.ProgramUpdate.Tool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Null until first needed and reset to null when that window closes, so the next call
        /// builds a fresh one.
        /// </summary>
        private UpdatesWindow _updatesWindow;

        public MainWindow()
        {
            InitializeComponent();
            // Runs from the constructor, so the update UI appears while App.Application_Startup is
            // still creating this window.
            ShowUpdatesWindow();
        }

        public void ShowUpdatesWindow()
        {
            Logger.Log(LogLevel.INFO, "method start");
            if (_updatesWindow == null)
            {
                _updatesWindow = new UpdatesWindow();
                _updatesWindow.Closed += UpdatesWindow_Closed;
                // Owning the tip window or the check prompt needs a window handle, which a window
                // that stays hidden (/HIDE) would not have yet.
                new WindowInteropHelper(_updatesWindow).EnsureHandle();
            }

            if (CheckCommandLine("/UPDATENOTIFY"))
            {
                // ShowDialog gives null or false unless the prompt closed through its update-check
                // action; in that case both windows close and no page is shown.
                var ret = ShowUpdateCheckNotify();
                if (!ret.HasValue || !ret.Value)
                {
                    _updatesWindow.Close();
                    Close();
                    return;
                }
            }

            // Only the first matching switch in this order applies; for example, /UPDATES wins
            // over /HIDE when both are given.
            if (CheckCommandLine("/UPDATES"))
            {
                _updatesWindow.ShowUpdatesPage();
            }
            else if (CheckCommandLine("/UPDATESNONEED"))
            {
                _updatesWindow.ShowUpdatesNoNeedPage();
            }
            else if (CheckCommandLine("/HIDE"))
            {
                _updatesWindow.Hide();
            }
            else
            {
                _updatesWindow.Show();
                _updatesWindow.Activate();
                if (_updatesWindow.WindowState == WindowState.Minimized)
                {
                    _updatesWindow.WindowState = WindowState.Normal;
                }
            }
            // Rebinds the shared tip window so it is owned by the current updates window.
            TipWindow.Instance.Owner = _updatesWindow;
            Logger.Log(LogLevel.INFO, "method end");
        }
        /// <summary>
        /// Unlike the startup overload, this one ignores the check prompt's result, and the page
        /// logic always runs afterwards.
        /// </summary>
        public void ShowUpdatesWindow(IList<string> args)
        {
            Logger.Log(LogLevel.INFO, "method start");
            if (_updatesWindow == null)
            {
                _updatesWindow = new UpdatesWindow();
                _updatesWindow.Closed += UpdatesWindow_Closed;
                new WindowInteropHelper(_updatesWindow).EnsureHandle();
            }
            var alist = new List<string>(args);
            if (alist.Contains("/UPDATENOTIFY"))
            {
                // Owned by the updates window so the modal prompt stays in front of it.
                ShowUpdateCheckNotify(_updatesWindow);
            }

            if (alist.Contains("/UPDATES"))
            {
                _updatesWindow.ShowUpdatesPage();
            }
            else if (alist.Contains("/UPDATESNONEED"))
            {
                _updatesWindow.ShowUpdatesNoNeedPage();
            }
            else if (alist.Contains("/HIDE"))
            {
                _updatesWindow.Hide();
            }
            else
            {
                _updatesWindow.Show();
                _updatesWindow.Activate();
                if (_updatesWindow.WindowState == WindowState.Minimized)
                {
                    _updatesWindow.WindowState = WindowState.Normal;
                }
            }
            TipWindow.Instance.Owner = _updatesWindow;
            Logger.Log(LogLevel.INFO, "method end");
        }

        private bool? ShowUpdateCheckNotify(Window parent=null)
        {
            var window = new CheckTipWindow();
            if (parent != null)
            {
                window.Owner = parent;
            }
            return window.ShowDialog();
        }

        private void UpdatesWindow_Closed(object sender, EventArgs e)
        {
            // App.xaml sets no ShutdownMode, so WPF ends the app once its last window closes; this
            // handler closes the tip window and then the hidden main window.
            TipWindow.Instance.Close();
            _updatesWindow = null;
            Close();
        }

        private bool CheckCommandLine(string arg)
        {
            // The first element is the program path; matching is exact and case-sensitive.
            var arglist = Environment.GetCommandLineArgs();
            if (arglist != null)
            {
                return new List<string>(arglist).Contains(arg);
            }
            return false;
        }

        private void btn_open_page_notification_Click(object sender, RoutedEventArgs e)
        {
            SystemSettingsUtils.OpenNotificationsAndActionsPage();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
