/*
 * Lets the user sign for a protective equipment delivery and save that signature onto the shared
 * delivery record in App.BRIDGE_EPIS. Saving turns the pad strokes into a JPEG byte array, stamps
 * the date and status, updates the record and reloads the list view model before leaving. Both
 * Save and Cancel return to the previous page through Volver, which also closes the loading
 * dialog.
 */
using AppGruas.Code.Utils;
using AppGruas.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppGruas.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EpisFirmaPage : ContentPage
    {
        public EpisFirmaPage()
        {
            InitializeComponent();
        }
        private async void FirmaGuardar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // An empty pad means no signature was drawn, so the user is warned and nothing is
                // saved.
                if (PadView.Strokes.Count() == 0)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Introduzca una Firma", "Aviso", "Aceptar");
                    PadView.Focus();
                    return;
                }
                // Both buttons are disabled before the first await, so a second tap cannot start
                // another save or navigation while this one is running.
                butFirmaCancelar.IsEnabled = false;
                butFirmaGuardar.IsEnabled = false;
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Guardando...");
                // The strokes are drawn black on a white background and copied into a memory
                // stream, so they can be stored as a byte array.
                Stream stream = await PadView.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Jpeg, Color.Black, Color.White, true, true);
                MemoryStream memoryStream = new MemoryStream();
                stream.CopyTo(memoryStream);
                App.BRIDGE_EPIS.EpiEntrega.Firma = memoryStream.ToArray();
                // The invariant culture keeps the slashes in the day/month/year date whatever the
                // device locale is.
                App.BRIDGE_EPIS.EpiEntrega.Fecha_firma = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                App.BRIDGE_EPIS.EpiEntrega.Estado = "3";
                await App.BRIDGE_EPIS.Update();
                GlobalViewModel.GetInstance().EpisVM.LoadListView();
                Volver();

            }
            catch (Exception ex)
            {
                // The log entry records the class and method name together with the exception
                // message.
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, "Error al firmar la entrega epi", false);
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
                // HideLoading runs only after the pop finishes, so the "Guardando..." dialog from
                // a save stays visible until the page is gone.
                await Application.Current.MainPage.Navigation.PopAsync();
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, "Error al volver a la pantalla anterior", false);
            }
        }
    }

}
