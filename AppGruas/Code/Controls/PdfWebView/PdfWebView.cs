/*
 * A WebView subclass that declares no members of its own.
 */
using Xamarin.Forms;

namespace AppGruas.Code.Controls.PdfWebView
{
    public class PdfWebView : WebView
    {
    }
}
