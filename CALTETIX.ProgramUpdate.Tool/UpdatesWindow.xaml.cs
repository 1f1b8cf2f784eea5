/*
 * Runs the updater's borderless main window, which shows the agreement, updates or no-updates page
 * in a frame and a spinning overlay while updates are checked. The view model drives the window by
 * raising request events and posting message objects. The window handles them by changing its
 * state, navigating the frame or toggling the overlay. Pages are created on first use and kept in
 * fields, so later navigation reuses the same instances. Size limits are clamped to the primary
 * screen at construction and again whenever screen or font settings change.
 */
using CALTETIX.ProgramUpdate.Tool.Model;
using CALTETIX.ProgramUpdate.Tool.Model.CustomEventArgs;
using CALTETIX.ProgramUpdate.Tool.Model.Message.ViewModel;
using CALTETIX.ProgramUpdate.Tool.View;
using CALTETIX.ProgramUpdate.Tool.ViewModel;
using System;
using System.Windows;
using System.Windows.Interop;


namespace CALTETIX.ProgramUpdate.Tool
{
    /// <summary>
    /// UpdatesWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatesWindow : Window
    {
        /// <summary>
        /// The view model's events are wired before any navigation, so requests raised by the first
        /// page are handled. On first launch the agreement page is shown instead of the updates
        /// page.
        /// </summary>
        public UpdatesWindow()
        {
            InitializeComponent();
            SystemParameters.StaticPropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SystemParameters_StaticPropertyChanged);
            Closed += (s, e) => SystemParameters.StaticPropertyChanged -= SystemParameters_StaticPropertyChanged;
            _updateWindowVM = new UpdateWindowViewModel();
            InitUpdatesWindowViewModel();
            Resize();
            DataContext = _updateWindowVM;
            if (_updateWindowVM.IsFirstLaunch())
            {
                if (_agreementPage == null)
                {
                    _agreementPage = new AgreementPage();
                }
                this.frame_content.NavigationService.Navigate(_agreementPage);
            }
            else
            {
                _updatesPage = new UpdatesPage();
                this.frame_content.NavigationService.Navigate(_updatesPage);
            }
        }
        /// <summary>
        /// Reacts only to changes in the work area, screen size or font size; other system setting
        /// changes leave the window alone.
        /// </summary>
        private void SystemParameters_StaticPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if ("WorkArea" == e.PropertyName ||
                "ScreenHeight" == e.PropertyName ||
                "ScreenWidth" == e.PropertyName ||
                "FontSize" == e.PropertyName)
            {
                Resize();
                Dispatcher.Invoke(() =>
                {
                    // Switching a maximized window to Normal and back makes it maximize again
                    // within the new limits that Resize has just set.
                    if (WindowState == WindowState.Maximized)
                    {
                        WindowState = WindowState.Normal;
                        WindowState = WindowState.Maximized;
                    }
                });
            }
        }
        /// <summary>
        /// On first launch this only navigates to the agreement page and returns without showing or
        /// activating the window. Otherwise it shows the updates page and brings the window up.
        /// </summary>
        public void ShowUpdatesPage()
        {
            if (_updateWindowVM.IsFirstLaunch())
            {
                if (_agreementPage == null)
                {
                    _agreementPage = new AgreementPage();
                }
                this.frame_content.NavigationService.Navigate(_agreementPage);
                return;
            }
            if (_updatesPage == null)
            {
                _updatesPage = new UpdatesPage();
            }
            this.frame_content.NavigationService.Navigate(_updatesPage);
            ShowEx();
        }
        /// <summary>
        /// Follows the same flow as ShowUpdatesPage, but for the page saying that nothing needs
        /// updating.
        /// </summary>
        public void ShowUpdatesNoNeedPage()
        {
            if (_updateWindowVM.IsFirstLaunch())
            {
                if (_agreementPage == null)
                {
                    _agreementPage = new AgreementPage();
                }
                this.frame_content.NavigationService.Navigate(_agreementPage);
                return;
            }
            if (_updatesNoNeedPage == null)
            {
                _updatesNoNeedPage = new UpdatesNoNeedPage();
            }
            this.frame_content.NavigationService.Navigate(_updatesNoNeedPage);
            ShowEx();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window handle exists from here on, so the caption-button hit test can be hooked.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)?.AddHook(WndProc);
        }

        /// <summary>
        /// Return codes of the Win32 WM_NCHITTEST message, which tell the system what part of the
        /// window the pointer is over.
        /// </summary>
        public enum HitTest
        {
            HTERROR = -2,
            HTTRANSPARENT = -1,
            HTNOWHERE = 0,
            HTCLIENT = 1,
            HTCAPTION = 2,
            HTSYSMENU = 3,
            HTGROWBOX = 4,
            HTSIZE = 4,
            HTMENU = 5,
            HTHSCROLL = 6,
            HTVSCROLL = 7,
            HTMINBUTTON = 8,
            HTMAXBUTTON = 9,
            HTLEFT = 10,
            HTRIGHT = 11,
            HTTOP = 12,
            HTTOPLEFT = 13,
            HTTOPRIGHT = 14,
            HTBOTTOM = 15,
            HTBOTTOMLEFT = 16,
            HTBOTTOMRIGHT = 17,
            HTBORDER = 18,
            HTREDUCE = 8,
            HTZOOM = 9,
            HTSIZEFIRST = 10,
            HTSIZELAST = 17,
            HTOBJECT = 19,
            HTCLOSE = 20,
            HTHELP = 21
        }
        private const int WM_NCHITTEST = 0x0084;

        /// <summary>
        /// Hit-tests the custom caption buttons and reports a point inside a button's screen
        /// rectangle as the matching system button. Any other point returns zero with handled left
        /// false, so default handling applies.
        /// </summary>
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (WM_NCHITTEST == msg)
            {
                try
                {
                    // lParam packs the screen x in its low 16 bits and y in its high 16 bits;
                    // 0x01F40320 gives x 800 and y 500.
                    Point mousePos = new Point((lParam.ToInt32() & 0xFFFF), (lParam.ToInt32() >> 16));
                    // Each rectangle starts at the button's top-left corner in screen coordinates
                    // and uses the button's declared width and height.
                    Rect maximizeRect = new Rect(this.btn_maximize.PointToScreen(new Point(0, 0)), new System.Windows.Size(this.btn_maximize.Width, btn_maximize.Height));
                    Rect minimizeRect = new Rect(this.btn_minimize.PointToScreen(new Point(0, 0)), new System.Windows.Size(this.btn_minimize.Width, btn_minimize.Height));
                    Rect closeRect = new Rect(this.btn_close.PointToScreen(new Point(0, 0)), new System.Windows.Size(this.btn_close.Width, btn_close.Height));
                    if (maximizeRect.Contains(mousePos))
                    {
                        handled = true;
                        return new IntPtr((int)HitTest.HTMAXBUTTON);
                    }
                    else if (minimizeRect.Contains(mousePos))
                    {
                        handled = true;
                        return new IntPtr((int)HitTest.HTMINBUTTON);
                    }
                    else if (closeRect.Contains(mousePos))
                    {
                        handled = true;
                        return new IntPtr((int)HitTest.HTCLOSE);
                    }
                }
                catch (OverflowException)
                {
                    // ToInt32 throws OverflowException when a 64-bit lParam does not fit in 32
                    // bits; the message is then marked handled and zero is returned.
                    handled = true;
                }
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Un-minimizes after Show and Activate, so a window that was left minimized comes back
        /// into view.
        /// </summary>
        private void ShowEx()
        {
            Show();
            Activate();
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
        }
        /// <summary>
        /// Routes the view model's requests to the window: the view model decides, and the window
        /// carries out state changes, closing and navigation.
        /// </summary>
        private void InitUpdatesWindowViewModel()
        {
            this.StateChanged += new EventHandler(_updateWindowVM.StateChanged);
            // WndProc makes the close button a system button, so its click arrives as Closing:
            // while the overlay is visible it cancels the check, as OnRequestClose does.
            this.Closing += (s, e) =>
            {
                if (loading_page.Visibility == Visibility.Visible)
                {
                    e.Cancel = true;
                    OnRequestClose();
                }
            };
            _updateWindowVM.OnRequestClose += (s, e) =>
            {
                OnRequestClose();
            };
            _updateWindowVM.OnRequestMinimize += (s, e) =>
            {
                WindowState = WindowState.Minimized;
            };
            _updateWindowVM.OnRequestMaximize += (s, e) =>
            {
                var handle = new WindowInteropHelper(this).Handle;
                // The ratio of the primary screen's working height in device pixels to its
                // maximized height in WPF units is its scaling factor; 1560 px over 1040 units
                // gives 1.5. The monitor holding the window then sets MaxHeight, so a 1400 px
                // working area becomes about 933.3 units.
                var ratio = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / SystemParameters.MaximizedPrimaryScreenHeight;
                var screen = System.Windows.Forms.Screen.FromHandle(handle);
                MaxHeight = screen.WorkingArea.Height / ratio;
                WindowState = WindowState.Maximized;
            };
            _updateWindowVM.OnRequestRestore += (s, e) =>
            {
                WindowState = WindowState.Normal;
            };
            _updateWindowVM.OnHandleMessage += UpdateWindowVM_OnHandleMessage;
        }
        /// <summary>
        /// Caps the window to the primary screen: MaxHeight becomes the maximized height, and
        /// MinHeight, Height, MinWidth and Width are each cut to 20 units below the maximized size
        /// if larger. With a maximized height of 600, a MinHeight of 480 stays and a Height of 640
        /// becomes 580.
        /// </summary>
        private void Resize()
        {
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            this.MinHeight = this.MinHeight > SystemParameters.MaximizedPrimaryScreenHeight - 20 ? SystemParameters.MaximizedPrimaryScreenHeight - 20 : this.MinHeight;
            this.Height = this.Height > SystemParameters.MaximizedPrimaryScreenHeight - 20 ? SystemParameters.MaximizedPrimaryScreenHeight - 20 : this.Height;
            this.MinWidth = this.MinWidth > SystemParameters.MaximizedPrimaryScreenWidth - 20 ? SystemParameters.MaximizedPrimaryScreenWidth - 20 : this.MinWidth;
            this.Width = this.Width > SystemParameters.MaximizedPrimaryScreenWidth - 20 ? SystemParameters.MaximizedPrimaryScreenWidth - 20 : this.Width;
        }

        /// <summary>
        /// Dispatches view-model messages by their runtime type; a message of any other type is
        /// ignored.
        /// </summary>
        private void UpdateWindowVM_OnHandleMessage(object sender, MessageEventArgs e)
        {
            if (e.Msg is NavigateToUpdatesNoNeedPageMessage)
            {
                NavigateToUpdatesNoNeedPage();
            }
            else if (e.Msg is NavigateToUpdatesPageMessage)
            {
                NavigateToUpdatesPage();
            }
            else if (e.Msg is AgreePolicyMessage)
            {
                // The agreement is recorded through the view model before the updates page is
                // shown.
                _updateWindowVM?.AgreePolicy();
                NavigateToUpdatesPage();
            }
            else if (e.Msg is DisagreePolicyMessage)
            {
                // Declining the agreement closes the window.
                Close();
            }
            else if (e.Msg is CheckUpdaterMessage chkm)
            {
                // Checking set to true shows the overlay, and false hides it.
                ShowLoadingPage(chkm.Checking);
            }
        }
        private void NavigateToUpdatesPage()
        {
            if (_updatesPage == null)
            {
                _updatesPage = new UpdatesPage();
            }
            this.frame_content.NavigationService.Navigate(_updatesPage);
        }
        private void NavigateToUpdatesNoNeedPage()
        {
            if (_updatesNoNeedPage == null)
            {
                _updatesNoNeedPage = new UpdatesNoNeedPage();
            }
            this.frame_content.NavigationService.Navigate(_updatesNoNeedPage);
        }
        /// <summary>
        /// Starts or stops the view model's animation timer and toggles the overlay on the UI
        /// thread through InvokeAsync. Setting CaptionHeight to 0 stops the top 80-unit band from
        /// acting as a draggable title bar while the overlay covers it, and 80 restores the height
        /// declared in the markup.
        /// </summary>
        private void ShowLoadingPage(bool show)
        {
            if (show)
            {
                _updateWindowVM?.StartLoadAnimation(() =>
                {
                    OnAnimationTimer();
                });
                Dispatcher.InvokeAsync(() =>
                {
                    window_chrome.CaptionHeight = 0;
                    loading_page.Visibility = Visibility.Visible;
                });
            }
            else
            {
                _updateWindowVM?.StopLoadAnimation();
                Dispatcher.InvokeAsync(() =>
                {
                    window_chrome.CaptionHeight = 80;
                    loading_page.Visibility = Visibility.Hidden;
                });
            }
        }
        /// <summary>
        /// Each timer tick rotates the loading image another 10 degrees about its centre, so 36
        /// ticks make one full turn. The centre is read from the image's actual size, which gives
        /// 32,32 for a 64 by 64 image.
        /// </summary>
        private void OnAnimationTimer()
        {
            Dispatcher.InvokeAsync(() =>
            {
                image_png_loading_rotate.CenterX = image_png_loading.ActualWidth / 2;
                image_png_loading_rotate.CenterY = image_png_loading.ActualHeight / 2;
                image_png_loading_rotate.Angle += 10;
            });
        }
        /// <summary>
        /// While the overlay is visible, a close request acts as a cancel: the overlay is hidden,
        /// the update check is interrupted and the window stays open. Otherwise the cached pages
        /// are closed before the window itself.
        /// </summary>
        private void OnRequestClose()
        {
            if (loading_page.Visibility == Visibility.Visible)
            {
                Dispatcher.Invoke(() =>
                {
                    ShowLoadingPage(false);
                });
                _updateWindowVM?.InterruptUpdateUpdaters();
            }
            else
            {
                _updatesPage?.Close();
                _updatesNoNeedPage?.Close();
                this.Close();
            }
        }
        /// <summary>
        /// Created in the constructor and shared by every handler here; the page fields below stay
        /// null until a page is first shown.
        /// </summary>
        readonly UpdateWindowViewModel _updateWindowVM;
        UpdatesPage _updatesPage;
        UpdatesNoNeedPage _updatesNoNeedPage;
        AgreementPage _agreementPage;
    }
}
