/*
 * Prepares the signing screen for one logbook incident. It looks the incident up by id in
 * App.BRIDGE_CUADERNO. Only when the entry exists and its AvisoFirma is nonzero does it put the
 * entry's HtmlText into a web view source and set the save and cancel flags to true. In every
 * other case both flags stay false and no HTML is set.
 */
using AppGruas.Models;
using CommunityToolkit.Mvvm.Input;
using Xamarin.Forms;
using AppGruas.Code.Utils;


namespace AppGruas.ViewModels
{
    public class CuadernoFirmaViewModel : BaseViewModel
    {
        #region Propiedades
        private HtmlWebViewSource myWebViewSource;
        public HtmlWebViewSource MyWebViewSource_Bind
        {
            get { return this.myWebViewSource; }
            set { SetValue(ref this.myWebViewSource, value); }
        }

        private bool isEnableButtonSave;
        public bool IsEnableButtonSave_Bind
        {
            get { return this.isEnableButtonSave; }
            set { SetValue(ref this.isEnableButtonSave, value); }
        }

        private bool isEnableButtonCancel;
        public bool IsEnableButtonCancel_Bind
        {
            get { return this.isEnableButtonCancel; }
            set { SetValue(ref this.isEnableButtonCancel, value); }
        }

        #endregion Propiedades

        // constructor
        public CuadernoFirmaViewModel(CuadernoIncidenciaV2 objObservable)
        {
            // Only the incident id is taken from the passed item; the content shown comes from the
            // bridge's own entry.
            FillBindFields(objObservable.Id_incidencia);
        }

        private void FillBindFields(int id)
        {

            isEnableButtonSave = false;
            isEnableButtonCancel = false;

            // The return value is ignored. The check below reads
            // App.BRIDGE_CUADERNO.CuadernoIncidencia, so it relies on the state this lookup leaves
            // behind and must run after it.
            App.BRIDGE_CUADERNO.GetObjFromList(id);


            if (App.BRIDGE_CUADERNO.CuadernoIncidencia == null || App.BRIDGE_CUADERNO.CuadernoIncidencia.AvisoFirma == 0)
            {
                return;
            }

            HtmlWebViewSource htmlSource = new HtmlWebViewSource();
            htmlSource.Html = App.BRIDGE_CUADERNO.CuadernoIncidencia.HtmlText;


            MyWebViewSource_Bind = htmlSource;


            isEnableButtonSave = true;
            isEnableButtonCancel = true;

        }
    }
}
