/*
 * A modal prompt that asks whether to check for updates. Its view model's events close it with
 * DialogResult true for the check action and false for close, and the checkbox both shows and
 * toggles whether this notice keeps appearing.
 */
using CALTETIX.ProgramUpdate.Common.Models;
using CALTETIX.ProgramUpdate.Common.Notification;
using CALTETIX.ProgramUpdate.Tool.ViewModel;
using System.Windows;

namespace CALTETIX.ProgramUpdate.Tool.View
{
    /// <summary>
    /// Interaction logic for CheckTipWindow.xaml
    /// </summary>
    public partial class CheckTipWindow : Window
    {
        private readonly CheckTipWindowViewModel _checkTipWindowVM;
        public CheckTipWindow()
        {
            InitializeComponent();

            _checkTipWindowVM = new CheckTipWindowViewModel();
            this.DataContext = _checkTipWindowVM;

            _checkTipWindowVM.CloseEvent += delegate 
            {
                DialogResult = false;
                Close();
            };
            _checkTipWindowVM.ShowNotifyEvent += delegate
            {
                // IsChecked is bool?, so the negation gives null when the box is indeterminate.
                _checkTipWindowVM.EnableShowNotify(!ckb_do_not_show_notify.IsChecked);
            };
            _checkTipWindowVM.UpdateCheckEvent += delegate
            {
                DialogResult = true;
                Close();
            };
            // The box means "do not show", so it holds the inverse of the stored setting.
            ckb_do_not_show_notify.IsChecked = !_checkTipWindowVM.IsEnableShowNotify();
        }
    }
}
