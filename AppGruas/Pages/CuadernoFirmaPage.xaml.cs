/*
 * Code-behind for a page that captures a signature for the incident held in App.BRIDGE_CUADERNO.
 * Saving renders the pad to a PNG, stores its bytes and today's date on the incident, records the
 * current step and moves it to 99, persists it, reloads the notebook list and pops the page.
 * Cancelling only pops the page, and both paths run through Volver.
 */
using Acr.UserDialogs;
using AppGruas.Code.Utils;
using AppGruas.Models;
using AppGruas.ViewModels;
using SignaturePad.Forms;
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppGruas.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CuadernoFirmaPage : ContentPage
	{
		public CuadernoFirmaPage()
		{
			InitializeComponent();
		}

		//Guardar datos Firma
		private async void FirmaGuardar_Clicked(object sender, EventArgs e)
		{
			try
			{
				// An empty pad is rejected before any state changes, so nothing is saved and the
				// page stays open.
				if (PadView.Strokes.Count() == 0)
				{
					await UserDialogs.Instance.AlertAsync("Introduzca una Firma", "Aviso", "Aceptar");
					PadView.Focus();
					return;
				}

				// Disabling both buttons first keeps another tap from starting a second save or a
				// cancel while the image is rendered and stored.
				butFirmaCancelar.IsEnabled = false;
				butFirmaGuardar.IsEnabled = false;
				UserDialogs.Instance.ShowLoading("Guardando...");

                Stream stream = await PadView.GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, Color.White);

				MemoryStream ms = new MemoryStream();
				stream.CopyTo(ms);

				App.BRIDGE_CUADERNO.CuadernoIncidencia.Firma = ms.ToArray();
				//Nueva fecha para no permitir modificar la incidencia del cuaderno digital, hasta el cambio de día
				App.BRIDGE_CUADERNO.CuadernoIncidencia.Fecha = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture); 
				App.BRIDGE_CUADERNO.CuadernoIncidencia.UltimoPaso = App.BRIDGE_CUADERNO.CuadernoIncidencia.Paso; //Se guardará el último paso para salir de la firma sin hacer nada
                App.BRIDGE_CUADERNO.CuadernoIncidencia.AvisoFirma = 0;
                // Paso becomes 99 only after UltimoPaso has copied the previous step, so these two
                // assignments must keep this order.
                App.BRIDGE_CUADERNO.CuadernoIncidencia.Paso = 99;

				await App.BRIDGE_CUADERNO.Update();

				// The list is reloaded only after Update has completed.
				GlobalViewModel.GetInstance().CuadernoVM.LoadListView();

                Volver();
			}
			catch (Exception ex)
			{
				// Errors are logged with the declaring type and method name rather than rethrown,
				// since an async void handler cannot pass them to a caller.
				await MyUtil.SaveLogAsyncV2((System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + System.Reflection.MethodBase.GetCurrentMethod().Name) + "\nExcepcion: " + ex.Message, "Error al firmar la incidencia", false);
			}
		}

		//Cancelar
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

                // Hiding the loading dialog after the pop closes the one a save opened.
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2((System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + System.Reflection.MethodBase.GetCurrentMethod().Name) + "\nExcepcion: " + ex.Message, "Error al volver a la pantalla anterior", false);
            }
        }
    }
}
