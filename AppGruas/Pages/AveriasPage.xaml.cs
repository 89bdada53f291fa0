/*
 * Xamarin.Forms page code-behind; its content comes only from the compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppGruas.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AveriasPage : ContentPage
    {
        public AveriasPage()
        {
            // Builds the XAML layout; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
