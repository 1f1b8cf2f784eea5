/*
 * A shared notice dialog. Instance creates one window lazily, NewInstance closes it and replaces
 * it, and Show sets the text and shows the window modally on its dispatcher thread. The OK action
 * only hides the window, so the same object can be shown again.
 */
using CALTETIX.ProgramUpdate.Common.Models;
using CALTETIX.ProgramUpdate.Tool.ViewModel;
using System;
using System.Windows;

namespace CALTETIX.ProgramUpdate.Tool.View
{
    /// <summary>
    /// Interaction logic for TipWindow.xaml
    /// </summary>
    public partial class TipWindow : Window
    {
        private static TipWindow _instance = null;
        private static readonly object _instanceLock = new object();

        private TipWindowViewModel _tipWindowVM;
        public static TipWindow Instance
        {
            get
            {
                // The lock is taken only while no instance exists, and the ?? inside it keeps a
                // second window from being created if another thread got there first.
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        _instance = _instance ?? new TipWindow();
                    }
                }
                return _instance;
            }
        }

        public static TipWindow NewInstance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instance != null)
                    {
                        // The old window is closed before it is replaced, so callers still holding
                        // it have a closed window.
                        _instance.Close();
                        _instance = null;
                    }
                    _instance = new TipWindow();
                }
                return _instance;
            }
        }
        public TipWindow()
        {
            InitializeComponent();
            _tipWindowVM = new TipWindowViewModel();
            _tipWindowVM.OnBtnClickOK += OnBtnClickOK;

            this.DataContext = _tipWindowVM;
        }
        private void OnBtnClickOK(object sender, EventArgs e)
        {
            // Hiding instead of closing ends ShowDialog and keeps the window reusable.
            this.Hide();
        }
        public void Show(string content)
        {
            // Invoke blocks the caller until the dialog is dismissed, because ShowDialog runs
            // inside it.
            this.Dispatcher.Invoke(new Action(() =>
            {
                _tipWindowVM.TextContent = content;
                this.ShowDialog();
            }));
        }
        
    }
}
