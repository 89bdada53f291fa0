/*
 * Shows a PDF in the page's PdfView through the pdf.js viewer under android_asset. A local path is
 * handed straight to the viewer. A URL is first downloaded and saved through the platform
 * ILocalFileProvider, and then the viewer opens the saved file. That download finishes after the
 * constructor has returned. Any failure is logged and leaves the view without a source.
 */
using AppGruas.Code.Interfaces;
using AppGruas.Code.Utils;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppGruas.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisorPdfjsPage : ContentPage
    {
        public VisorPdfjsPage(string source, bool isUrl)
        {
            // InitializeComponent must run first because it creates PdfView, which both loaders
            // write to.
            InitializeComponent();

            SelectSourceType(source, isUrl);
        }

        /// <summary>
        /// Declared async void because a constructor cannot await, so control returns to the
        /// constructor at the first pending await of the download.
        /// </summary>
        private async void SelectSourceType(string source, bool isUrl)
        {
            if (isUrl)
            {
                await PdfFromUrl(source);
            }
            else
            {
                PdfFromFile(source);
            }
        }

        private void PdfFromFile(string localPath)
        {
            PdfView.Source = "file:///android_asset/pdfjs/web/viewer.html?file=file:///" + WebUtility.UrlEncode(localPath);
        }

        /// <summary>
        /// A fresh GUID names each download, so repeated openings write new files rather than
        /// overwrite one another. An empty or whitespace path returned by SavePdfStreamToDisk
        /// counts as a failure.
        /// </summary>
        private async Task PdfFromUrl(string url)
        {
            try
            {
                // Resultado
                string fileInPath = string.Empty;

                // Archivo
                var fileName = Guid.NewGuid().ToString();

                // Puente
                var bridge = DependencyService.Get<ILocalFileProvider>();
                // DependencyService.Get returns null when no platform has registered an
                // ILocalFileProvider, and the method then logs and stops.
                if (bridge == null)
                {
                    // Logger
                    await MyUtil.SaveLogAsyncV2($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} -> {MethodBase.GetCurrentMethod().Name}\nNo se ha podido leer el archivo Pdf", "No se ha podido leer el archivo Pdf");

                    // Abortar
                    return;
                }

                // Stream
                using (HttpClient httpClient = new HttpClient())
                {
                    // Leer el contenido del archivo PDF en un flujo de bytes
                    // Awaited, so the UI thread is free while the file downloads; failures are
                    // caught below.
                    Stream pdfStream = await httpClient.GetStreamAsync(url);

                    // PDFJS
                    // The stream must be consumed before the HttpClient is disposed at the end
                    // of this using block.
                    fileInPath = await bridge.SavePdfStreamToDisk(pdfStream, fileName + ".pdf");
                }

                // Comprobar
                if (string.IsNullOrWhiteSpace(fileInPath))
                {
                    // Logger
                    await MyUtil.SaveLogAsyncV2($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} -> {MethodBase.GetCurrentMethod().Name}\nNo se ha podido leer el archivo Pdf", "No se ha podido descargar el archivo Pdf");

                    // Abortar
                    return;
                }

                // Establecemos el origen del PDF
                PdfView.Source = "file:///android_asset/pdfjs/web/viewer.html?file=file:///" + WebUtility.UrlEncode(fileInPath);
            }
            catch (Exception ex)
            {
                // Logger
                await MyUtil.SaveLogAsyncV2($"{ MethodBase.GetCurrentMethod().DeclaringType.FullName} -> {MethodBase.GetCurrentMethod().Name}\nExcepcion: {ex.Message}", "No se ha podido descargar el archivo Pdf");
            }
        }
    }
}
