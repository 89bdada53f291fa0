/*
 * Shows the legal risk text from the shared App.BRIDGE_LEGALES_FIRMA object as HTML and lets the
 * user sign it on a signature pad. Saving turns the drawing into PNG bytes, stamps date and time
 * on the shared signature record, inserts it and clears IsNecesaryToSign. Both save and cancel
 * then go through VolverMenu, which refreshes the menu, pops this page and hides the loading
 * dialog. Exceptions in either path are only logged.
 */
using Acr.UserDialogs;
using AppGruas.Code.Utils;
using AppGruas.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SignaturePad.Forms;

namespace AppGruas.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LegalesFirmaPage : ContentPage
    {
        public LegalesFirmaPage()
        {
            InitializeComponent();
            HtmlWebViewSource html = new HtmlWebViewSource();
            html.Html = App.BRIDGE_LEGALES_FIRMA.LegalesRiesgoTexto.Texto_Html;
            MyWebViewLegalesFirma.Source = html;
        }

        // Firma y guarda la firma
        async void FirmaGuardar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Comprueba que no este vacio la firma
                if (PadView.Strokes.Count() == 0)
                {
                    // With no strokes nothing is written; the buttons are re-enabled so the user
                    // can draw and try again.
                    await UserDialogs.Instance.AlertAsync("Introduzca una Firma", "Aviso", "Aceptar");
                    butFirmaCancelar.IsEnabled = true;
                    butFirmaGuardar.IsEnabled = true;
                    PadView.Focus();
                    return;
                }

                // Bloquea los botones
                butFirmaCancelar.IsEnabled = false;
                // Disabling both buttons keeps a second tap from starting another save while the
                // insert is awaited.
                butFirmaGuardar.IsEnabled = false;

                UserDialogs.Instance.ShowLoading("Guardando...");

                // Renders black strokes on a white fill as a PNG stream.
                Stream signature = await PadView.GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, Color.White, true, true);

                // converts that stream into an array of bytes
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                signature.CopyTo(ms);

                // Invariant culture keeps day/month/year with slashes and a 24-hour clock whatever
                // the device locale is.
                App.BRIDGE_LEGALES_FIRMA.LegalesRiesgoFirma.Fecha_Firma = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                App.BRIDGE_LEGALES_FIRMA.LegalesRiesgoFirma.Hora_Firma = DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                App.BRIDGE_LEGALES_FIRMA.LegalesRiesgoFirma.Firma_con = ms.ToArray();
                await App.BRIDGE_LEGALES_FIRMA.Insert();
                // Cleared only after Insert completes, so a failed insert leaves the flag set.
                App.BRIDGE_LEGALES_FIRMA.IsNecesaryToSign = false;

                // VolverMenu is not awaited; it also hides the loading dialog shown above.
                VolverMenu();
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, string.Empty, false);
            }
        }

        // Cancela la firma y vuelve atrás
        void FirmaCancelar_Clicked(object sender, EventArgs e)
        {
            VolverMenu();
        }

        async void VolverMenu()
        {
            try
            {
                // Bloquea los botones
                butFirmaCancelar.IsEnabled = false;
                butFirmaGuardar.IsEnabled = false;

                // Actualiza el menú
                await GlobalViewModel.GetInstance().MenuVM.RefreshMenuData();

                // Popping after the refresh means the menu already shows the new state when it
                // returns.
                await App.Current.MainPage.Navigation.PopAsync();

                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, "Error al regresar al menú", false);
            }
        }
    }
}
