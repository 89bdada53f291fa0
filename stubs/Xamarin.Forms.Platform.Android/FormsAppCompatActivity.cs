// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: no renderer can be had
// here, so LoadApplication shows the app through the text host (TextHost.cs) until it ends.
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        protected void LoadApplication(Application application)
        {
            new TextHost(application, Forms.UiThread).Run();
        }
    }
}
