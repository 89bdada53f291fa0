/*
 * Captures a handwritten signature for the circular selected in App.BRIDGE_CIRCULARES. Saving
 * renders the pad strokes to a PNG, stores its bytes with the current date and time on the
 * selected record, marks it signed, persists it through Update, reloads the list view model and
 * navigates back. Both buttons leave through Volver, which also hides the loading indicator that
 * saving shows.
 */
using AppGruas.Code.Controls.MyWebView;
using AppGruas.Code.Utils;
using AppGruas.ViewModels;
using AppGruas.Code.Services;
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SignaturePad.Forms;
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;

namespace AppGruas.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CircularesFirmaPage : ContentPage
    {
        public CircularesFirmaPage()
        {
            InitializeComponent();
        }

        private async void FirmaGuardar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // An empty pad returns here, before the buttons are disabled, so the user can sign
                // and tap again.
                if (PadView.Strokes.Count() == 0)
                {
                    await UserDialogs.Instance.AlertAsync("Introduzca una Firma", "Aviso", "Aceptar", null);
                    PadView.Focus();
                    return;
                }

                // Both buttons stay disabled while the image is rendered and the record updated,
                // so a second tap cannot start another save.
                butFirmaCancelar.IsEnabled = false;
                butFirmaGuardar.IsEnabled = false;
                UserDialogs.Instance.ShowLoading("Guardando...");
                Stream stream = await PadView.GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, Color.White);

                // Copying into a MemoryStream turns the rendered image into the byte array stored
                // in Firma.
                MemoryStream ms = new MemoryStream();
                stream.CopyTo(ms);

                App.BRIDGE_CIRCULARES.LegalesCircularEnvioSelected.Firma = ms.ToArray();
                // InvariantCulture keeps the day/month/year and 24-hour formats regardless of the
                // device culture.
                App.BRIDGE_CIRCULARES.LegalesCircularEnvioSelected.Fecha_firma = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                App.BRIDGE_CIRCULARES.LegalesCircularEnvioSelected.Hora_firma = DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                App.BRIDGE_CIRCULARES.LegalesCircularEnvioSelected.Firmado = 1;

                await App.BRIDGE_CIRCULARES.Update();

                // The list is reloaded only after Update completes, so it shows the record as
                // signed.
                GlobalViewModel.GetInstance().LegalesCircularEnvioVM.LoadListView();

                Volver();
            }
            catch (Exception ex)
            {
                // The log entry names the declaring type and method, followed by the exception
                // message.
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al firmar la circular", false);
            }
        }
        private void FirmaCancelar_Clicked(object sender, EventArgs e)
        {
            Volver();
        }

        private async void Volver()
        {
            try
            {
                butFirmaCancelar.IsEnabled = false;
                butFirmaGuardar.IsEnabled = false;
                await Application.Current.MainPage.Navigation.PopAsync();
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al volver a la pantalla anterior", false);
            }
        }
    }
}
