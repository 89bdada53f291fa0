using AppGruas.Code.Utils;
using AppGruas.Code.Utils.S3;
using AppGruas.ViewModels;
using AppGruas.Pages;

namespace AppGruas.Models.Items
{
    using Acr.UserDialogs;
    using AppGruas.Models;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows.Input;
    using Xamarin.Forms;
    using CommunityToolkit.Mvvm.Input;

    /// <summary>
    /// List row for a procedure PDF, downloaded from S3 once and then opened from the local cache.
    /// </summary>
    public class ProcedimientoItem : ProcedimientoV2
    {
        #region Properties

        public string Tipo { get; set; }
        public ICommand SelectItemCommand
        {
            get
            {
                return new RelayCommand(SelectItemMethod);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Files are cached under MyDocuments/pdfjs by Filename, so a file already present is never
        /// downloaded again.
        /// </summary>
        private async void SelectItemMethod()
        {
            try
            {
                // Desactivamos el ListView
                GlobalViewModel.GetInstance().ProcedimientosVM.DisableListView();

                // Activar el loader
                UserDialogs.Instance.ShowLoading("Espere...");

                // Leer el documento pdf
                var basePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "pdfjs");
                // Tipo and Filename also make up the S3 key, e.g.
                // "<env>/comun/procedimientos/<Tipo>/<Filename>".
                var localFile = System.IO.Path.Combine(basePath, Filename);

                // Comprobar si existe la carpeta y crear si no existe
                if (!Directory.Exists(basePath))
                {
                    // CreateDirectory would not throw if the folder existed; the check only skips
                    // the call.
                    Directory.CreateDirectory(basePath);
                }

                // Comprobar si existe el Pdf
                if (!File.Exists(localFile)) {
                    // Descargamos el documento PDF a un archivo local
                    ResponseV2 response = await OperationsS3.DownloadFileAsync($"{App.BRIDGE_LOGIN.s3Environment}/comun/procedimientos/{Tipo}/{Filename}", localFile);
                    // The file is checked too, since a reported success does not prove the file
                    // was written.
                    if (!response.IsSuccess || !File.Exists(localFile))
                    {
                        // Logger
                        await MyUtil.SaveLogAsyncV2($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} -> {MethodBase.GetCurrentMethod().Name}\nMessage: {response.Message}", "Error al descargar el procedimiento", true);
                        // The app goes on (the log call receives true), so the list and the
                        // loader are restored for another try.
                        GlobalViewModel.GetInstance().ProcedimientosVM.EnableListView();
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                }

                // Go...
                await Application.Current.MainPage.Navigation.PushAsync(new VisorPdfjsPage(localFile, false));

                // Activamos el ListView
                GlobalViewModel.GetInstance().ProcedimientosVM.EnableListView();

                // Desactivar el loader
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                // Logger
                await MyUtil.SaveLogAsyncV2($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} -> {MethodBase.GetCurrentMethod().Name}\nExcepcion: {ex.Message}", "Error al descargar el procedimiento");
            }
        }

        #endregion
    }
}
