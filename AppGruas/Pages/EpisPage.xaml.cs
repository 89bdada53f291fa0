/*
 * Xamarin.Forms page whose content comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppGruas.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EpisPage : ContentPage
	{
		public EpisPage()
		{
			InitializeComponent ();
		}
	}
}
