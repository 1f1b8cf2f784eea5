/*
 * Handles the events of a hosted browser that WebBrowserEvent receives: a page that asks for a new
 * window is refused, so links stay in the hosting control.
 */
namespace ProgramUpdateTool.Utils
{
    public class WebBrowserHelper
    {
        public void OnNewWindow(ref bool cancel)
        {
            cancel = true;
        }
    }
}
