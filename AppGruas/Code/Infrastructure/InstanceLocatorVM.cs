/*
 * Builds one GlobalViewModel in its constructor and exposes it through a settable property.
 */
using AppGruas.ViewModels;

namespace AppGruas.Code.Infrastructure
{
    public class InstanceLocatorVM
    {
        public InstanceLocatorVM()
        {
            GlobalVM = new GlobalViewModel();
        }

        public GlobalViewModel GlobalVM { get; set; }
    }
}
