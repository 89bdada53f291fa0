namespace AppGruas.Pages {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AveriasFotoPage : global::Xamarin.Forms.ContentPage {
        
        public AveriasFotoPage() {
            // Builds the XAML layout, which needs the Locator and ColorAzul01 application
            // resources.
            this.InitializeComponent();
        }
    }
}
