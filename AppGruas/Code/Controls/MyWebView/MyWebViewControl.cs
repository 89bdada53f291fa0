/*
 * A WebView subclass that adds no members of its own.
 */
using AppGruas.Code.Infrastructure;
using Xamarin.Forms;

namespace AppGruas.Code.Controls.MyWebView
{
    public class MyWebViewControl : WebView
    {
    }
}
