/*
 * Receives the browser's NewWindow2 event and passes its cancel flag by reference to the helper,
 * which can set it to stop the new window.
 */
using System.Runtime.InteropServices;

namespace ProgramUpdateTool.Utils
{
    public class WebBrowserEvent : StandardOleMarshalObject, DWebBrowserEvents2
    {
        private WebBrowserHelper _helperInstance;

        public WebBrowserEvent(WebBrowserHelper helperInstance)
        {
            _helperInstance = helperInstance;
        }

        public void NewWindow2(ref object pDisp, ref bool cancel)
        {
            _helperInstance.OnNewWindow(ref cancel);
        }
    }
}
