/*
 * Main page whose constructor only loads its XAML-defined layout.
 */
namespace WindowsPhoneApp
{
    public partial class MainPage : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
