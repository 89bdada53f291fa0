/*
 * Code-behind for a Xamarin.Forms page whose content comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppGruas.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CircularesPage : ContentPage
    {


        public CircularesPage()
        {
            // Loads the XAML content; run it before touching any named elements.
            InitializeComponent();
        }


    }
}
