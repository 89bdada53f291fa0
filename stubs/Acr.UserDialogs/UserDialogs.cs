// Stand-in for Acr.UserDialogs (not served here). Alerts and confirms show through
// Application.Current.MainPage.DisplayAlert, so whatever presents the app's pages answers them;
// the loading indicator prints one line when it shows and one when it hides.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        static Func<Activity> topActivity;
        static readonly UserDialogs instance = new UserDialogs();

        /// <summary>As the real one, it refuses to work before Init has been given an activity.</summary>
        public static UserDialogs Instance
        {
            get
            {
                if (topActivity?.Invoke() == null)
                    throw new InvalidOperationException("In android, you must call UserDialogs.Init(Activity) from your first activity");
                return instance;
            }
        }

        public static void Init(Activity activity)
        {
            topActivity = () => activity;
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            return Application.Current.MainPage.DisplayAlert(title, message, okText ?? "Ok");
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            return Application.Current.MainPage.DisplayAlert(title, message, okText ?? "Ok", cancelText ?? "Cancel");
        }

        public void ShowLoading(string title = null)
        {
            Console.WriteLine("~ loading: " + title);
        }

        public void HideLoading()
        {
            Console.WriteLine("~ loading hidden");
        }
    }
}
