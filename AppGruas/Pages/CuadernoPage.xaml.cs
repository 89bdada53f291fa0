/*
 * Backs a Xamarin.Forms page whose layout is declared in compiled XAML; the shown code only builds
 * that layout.
 */
using Acr.UserDialogs;
using AppGruas.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppGruas.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CuadernoPage : ContentPage
    {
        #region Constructor
        public CuadernoPage()
        {
            // Creates the XAML-declared controls, so named elements stay null until this call
            // returns.
            InitializeComponent();
        }
        #endregion
    }
}
