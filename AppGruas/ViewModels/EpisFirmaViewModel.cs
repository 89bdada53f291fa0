/*
 * Prepares the signing screen for one equipment delivery. It finds the entry by id in
 * App.BRIDGE_EPIS. Only when the entry exists and its Estado is the string "2" does it put the
 * entry's HtmlText into a web view source and set the save and cancel flags to true. Any other
 * case leaves both flags false and no HTML set.
 */
using AppGruas.Models;
using CommunityToolkit.Mvvm.Input;
using System;
using Xamarin.Forms;
using AppGruas.Code.Utils;


namespace AppGruas.ViewModels
{
    public class EpisFirmaViewModel : BaseViewModel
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
        public EpisFirmaViewModel(EpiEntregaV2 objObservable)
        {
            FillBindFields(objObservable.Id);

        }

        private void FillBindFields(int id)
        {

            isEnableButtonSave = false;
            isEnableButtonCancel = false;

            // The result is not used. The check below reads App.BRIDGE_EPIS.EpiEntrega, so it must
            // come after this lookup.
            App.BRIDGE_EPIS.GetObjFromList(id);


            // Estado is compared as text, so a value such as "02" does not pass the check.
            if (App.BRIDGE_EPIS.EpiEntrega == null || ! App.BRIDGE_EPIS.EpiEntrega.Estado.Equals("2"))
            {
                return;
            }

            HtmlWebViewSource htmlSource = new HtmlWebViewSource();
            htmlSource.Html = App.BRIDGE_EPIS.EpiEntrega.HtmlText;


            MyWebViewSource_Bind = htmlSource;


            isEnableButtonSave = true;
            isEnableButtonCancel = true;

        }
    }
}
