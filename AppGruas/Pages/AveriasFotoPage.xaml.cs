/*
 * Code-behind of a compiled XAML page whose constructor only builds the view from its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppGruas.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AveriasFotoPage : ContentPage
    {
        public AveriasFotoPage()
        {
            InitializeComponent();
        }
    }
}
