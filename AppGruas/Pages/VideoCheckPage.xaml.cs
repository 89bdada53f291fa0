/*
 * Code-behind for a Xamarin.Forms page whose content comes only from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppGruas.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VideoCheckPage : ContentPage
	{
		public VideoCheckPage ()
		{
			InitializeComponent ();
		}
	}
}
