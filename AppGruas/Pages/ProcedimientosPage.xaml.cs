/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
namespace AppGruas.Pages
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProcedimientosPage : ContentPage
    {
        public ProcedimientosPage()
        {
            // Builds the controls declared in the XAML, so it must run before they are used.
            this.InitializeComponent();
        }
    }
}
