/*
 * Shows the usage policy HTML in a WebView2 and enables the agree button only after the user has
 * scrolled to its end. Once the policy page has loaded, an injected script posts a message on every
 * page scroll. While the button is still disabled, each message runs a second script that reports
 * the page height, viewport height and scroll offset, and the page checks whether the bottom has
 * been reached. The title grid becomes visible when navigation completes.
 */
using Microsoft.Web.WebView2.Core;
using CALTETIX.ProgramUpdate.Common.Models;
using CALTETIX.ProgramUpdate.Common.Notification;
using CALTETIX.ProgramUpdate.Tool.ViewModel;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace CALTETIX.ProgramUpdate.Tool.View
{
    /// <summary>
    /// Interaction logic for AgreementPage.xaml
    /// </summary>
    public partial class AgreementPage : Page
    {
        private readonly AgreementPageViewModel _agreementPageVM;

        public AgreementPage()
        {
            InitializeComponent();

            _agreementPageVM = new AgreementPageViewModel();

            DataContext = _agreementPageVM;

            Loaded += AgreementPage_Loaded;
            InitializeWebViewAsync();
        }



        private void AgreementPage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public async void InitializeWebViewAsync()
         {
            // Each Windows user gets their own WebView2 user-data folder under the shared
            // application data path.
            var webviewUserDirectoryPath = System.IO.Path.Combine(AppConfig.Instance.CommonApplicationData, Environment.UserName);
            var env = await CoreWebView2Environment.CreateAsync(null, webviewUserDirectoryPath);

            await webView.EnsureCoreWebView2Async(env);
            // Navigation starts before either handler is attached; the scroll script is injected
            // once the policy page has loaded, as a script run now would reach the old document.
            webView.NavigateToString(Properties.Resources.Policy);


            string script = @"window.addEventListener('scroll', function() {
            window.chrome.webview.postMessage({ type: 'Scroll' });
            }, false);";
            webView.WebMessageReceived += (sender, args) =>
            {
                // Once BtnEnabled is true, further scroll messages are ignored.
                if (!_agreementPageVM.BtnEnabled) OnScrolled();
            };
            webView.NavigationCompleted += (sender, args) =>
            {
                grid_agreement_title.Visibility = System.Windows.Visibility.Visible;
                webView.ExecuteScriptAsync(script).ContinueWith((_) => { });
            };
        }
        private async void OnScrolled()
        {
            var script = @"(function() {
            // 获取文档内容高度
            var documentHeight = Math.max(document.body.scrollHeight, document.documentElement.scrollHeight);
    
            // 获取视口高度
            var windowHeight = window.innerHeight || document.documentElement.clientHeight;
    
            // 计算滚动距离
            var scrollTop = (window.pageYOffset !== undefined) ? window.pageYOffset : (document.documentElement && document.documentElement.scrollTop) || document.body.scrollTop;
    
            var info = {};
            info.documentHeight = documentHeight;
            info.windowHeight = windowHeight;
            info.scrollTop = scrollTop;
            return JSON.stringify(info);  
            })();";

            // Script or parse failures are swallowed, so the button stays disabled until a later
            // scroll succeeds.
            try
            {
                var info = await webView.ExecuteScriptAsync(script);
                // ExecuteScriptAsync returns the script's result as JSON, so the returned string
                // arrives in quotes with its inner quotes escaped; removing the backslashes and
                // then the outer quotes leaves a plain object, e.g. "{\"documentHeight\":1200}"
                // becomes {"documentHeight":1200}.
                info = info.Replace("\\", "");
                if (info.Length > 2)
                {
                    info = info.Substring(1, info.Length - 2);
                    var webviewWindowInfo = JsonConvert.DeserializeObject<WebviewWindowInfo>(info);
                    // Allows 5 pixels of slack: with documentHeight 1200 and windowHeight 600, a
                    // scrollTop of 595 already counts as the end.
                    if (webviewWindowInfo.scrollTop + webviewWindowInfo.windowHeight >= webviewWindowInfo.documentHeight - 5)
                    {
                        _agreementPageVM.BtnEnabled = true;
                    }
                }
            }
            catch { }
            
        }
        /// <summary>
        /// scrollTop is a double because pageYOffset can be fractional.
        /// </summary>
        public class WebviewWindowInfo
        {
            public int documentHeight { get; set; }
            public int windowHeight { get; set; }
            public double scrollTop { get; set; }
        }

        private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            
        }

        private void WebView_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
