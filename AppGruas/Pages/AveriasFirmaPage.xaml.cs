/*
 * Captures a signature from the pad and saves it as PNG bytes on the breakdown record shared
 * through App.BRIDGE_AVERIAS. It also stamps the delivery date and time, sets the state and awaits
 * FinalizarAveria, then reloads the breakdown list. Saving and cancelling both end in Volver,
 * which disables the buttons, pops this page and hides the loading dialog that saving shows.
 * Exceptions in either path are logged with the class and method name rather than rethrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Acr.UserDialogs;
using AppGruas.Code.Utils;
using AppGruas.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppGruas.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AveriasFirmaPage : ContentPage
    {
        public AveriasFirmaPage()
        {
            InitializeComponent();
        }

        async void FirmaGuardar_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // An empty pad returns before the buttons are disabled, so the user can sign and
                // press save again.
                if (PadView.Strokes.Count() == 0)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Introduzca una Firma", "Aviso", "Aceptar");
                    PadView.Focus();
                    return;
                }

                // Both buttons are disabled before the awaited work so a second tap cannot start
                // another save or a cancel.
                butFirmaCancelar.IsEnabled = false;
                butFirmaGuardar.IsEnabled = false;

                UserDialogs.Instance.ShowLoading("Guardando...");

                // The image stream is copied into a MemoryStream to get the byte array stored on
                // the record.
                var imageFirma = await PadView.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png, Color.Black, Color.White);
                var ms = new MemoryStream();
                imageFirma.CopyTo(ms);

                App.BRIDGE_AVERIAS.Averia.Firma_con = ms.ToArray();
                // Invariant culture keeps the slash and colon separators fixed whatever the device
                // locale is.
                App.BRIDGE_AVERIAS.Averia.Fecha_entrega = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                App.BRIDGE_AVERIAS.Averia.Hora_entrega = DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                App.BRIDGE_AVERIAS.Averia.Estado = "4";

                await App.BRIDGE_AVERIAS.FinalizarAveria();

                //Recargamos la Lista
                GlobalViewModel.GetInstance().AveriasVM.LoadListView();

                Volver();
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " +
                     MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, "Error al firmar Avería", false);
            }
        }

        void FirmaCancelar_Clicked(System.Object sender, System.EventArgs e)
        {
            Volver();
        }

        /// <summary>
        /// The method is async void, so callers do not wait for the pop to finish.
        /// </summary>
        async void Volver()
        {
            try
            {
                butFirmaCancelar.IsEnabled = false;
                butFirmaGuardar.IsEnabled = false;

                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " +
                     MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, "Error al volver a la pantalla anterior", false);
            }
        }
    }
}
