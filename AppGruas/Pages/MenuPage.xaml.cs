/*
 * Code-behind for a Xamarin.Forms page whose only behavior is building its XAML-defined layout on
 * construction.
 */
using AppGruas.Models;
using AppGruas.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppGruas.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        public MenuPage()
        {
            // Builds the XAML-declared elements; code using them must run after this call.
            InitializeComponent();
        }
    }
}
