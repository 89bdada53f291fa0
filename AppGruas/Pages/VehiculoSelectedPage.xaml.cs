/*
 * Code-behind for a XAML-defined Xamarin.Forms page that adds no behaviour of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppGruas.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehiculoSelectedPage : ContentPage
    {
        public VehiculoSelectedPage()
        {
            // Builds the controls from the compiled XAML layout.
            InitializeComponent();
        }
    }
}
