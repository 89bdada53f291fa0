/*
 * Xamarin.Forms page that, after loading its XAML, sets an all-capitals keyboard on its
 * description entry.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppGruas.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AveriasAltaPage : ContentPage
    {
		public AveriasAltaPage()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates this XAML-declared entry; before that
            // it is null.
            EntryAveriaDescripcion.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
        }
	}
}
