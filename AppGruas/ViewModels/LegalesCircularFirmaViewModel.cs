/*
 * Prepares the signing screen for one circular delivery using two lookups. First the delivery is
 * found by id in App.BRIDGE_CIRCULARES. If it exists and Firmado is not 1, its circular is found
 * by Id_cir, that circular's Texto_Html goes into the web view source, and the save and cancel
 * flags are set to true. A missing or already signed delivery leaves both flags false and no HTML
 * set.
 */
using AppGruas.Models;
using CommunityToolkit.Mvvm.Input;
using Xamarin.Forms;
using AppGruas.Code.Utils;


namespace AppGruas.ViewModels
{
    public class LegalesCircularFirmaViewModel : BaseViewModel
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
        public LegalesCircularFirmaViewModel(LegalesCircularEnvioV2 objObservable)
        {
            FillBindFields(objObservable.Id);
        }

        private void FillBindFields(int id)
        {

            isEnableButtonSave = false;
            isEnableButtonCancel = false;

            // The return value is dropped. The check below reads LegalesCircularEnvioSelected, so
            // it must run after this lookup.
            App.BRIDGE_CIRCULARES.GetObjCircularEnvioFromList(id);


            if (App.BRIDGE_CIRCULARES.LegalesCircularEnvioSelected == null || App.BRIDGE_CIRCULARES.LegalesCircularEnvioSelected.Firmado == 1)
            {
                return;
            }

            // The HTML is read from LegalesCircularSelected on the following lines, so this lookup
            // must run before them.
            App.BRIDGE_CIRCULARES.GetObjCircularFromList(App.BRIDGE_CIRCULARES.LegalesCircularEnvioSelected.Id_cir);

            HtmlWebViewSource htmlSource = new HtmlWebViewSource();
            htmlSource.Html = App.BRIDGE_CIRCULARES.LegalesCircularSelected.Texto_Html;

            MyWebViewSource_Bind = htmlSource;

            isEnableButtonSave = true;
            isEnableButtonCancel = true;

        }

    }
}
