/*
 * Registers a phone lifetime service and makes the root frame the visible root once it has
 * navigated, setting RootVisual again on each Navigated event.
 */
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace WindowsPhoneApp
{
    public class App : Application
    {
        public PhoneApplicationFrame RootFrame = new PhoneApplicationFrame();

        public App()
        {
            ApplicationLifetimeObjects.Add(new PhoneApplicationService());
            RootFrame.Navigated += (object sender, NavigationEventArgs e) =>
            {
                RootVisual = RootFrame;
            };
        }
    }
}
