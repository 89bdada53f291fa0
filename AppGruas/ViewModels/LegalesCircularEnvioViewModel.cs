/*
 * Shows the circular deliveries held in App.BRIDGE_CIRCULARES.ListaCircularEnvios, filling each
 * row's title and send date from the matching circular, with a pending-count message above the
 * list. The constructor loads the list and then enables the back button and the list view. The
 * back command disables the button, refreshes the menu data through GlobalViewModel's MenuVM, and
 * then pops the page, in that order.
 */
using AppGruas.Code.Utils;
using AppGruas.Models;
using AppGruas.Models.Items;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;


namespace AppGruas.ViewModels
{
    public class LegalesCircularEnvioViewModel : BaseViewModel
    {

        #region Propiedades

        private string labelMensajeTxt;
        private bool isEnabledButtonVolver;
        private bool isEnabledListView;

        private ObservableCollection<LegalesCircularEnvioItemV2> itemSource;

        private bool isRefreshingListView;
        #endregion Propiedades

        #region Binding
        public bool IsEnabledButtonVolver_Bind
        {
            get { return this.isEnabledButtonVolver; }
            set { SetValue(ref this.isEnabledButtonVolver, value); }
        }


        public string LabelMensajeTxt_Bind
        {
            get { return this.labelMensajeTxt; }
            set { SetValue(ref this.labelMensajeTxt, value); }
        }

        public bool IsEnabledListView_Bind
        {
            get { return this.isEnabledListView; }
            set { SetValue(ref this.isEnabledListView, value); }
        }

        public ObservableCollection<LegalesCircularEnvioItemV2> ItemSource_Bind
        {
            get { return this.itemSource; }
            set { SetValue(ref this.itemSource, value); }
        }



        public bool IsRefreshingListView_Bind
        {
            get { return this.isRefreshingListView; }
            set { SetValue(ref this.isRefreshingListView, value); }
        }
        #endregion Binding


        // constructor
        public LegalesCircularEnvioViewModel()
        {
            this.LoadListView();
            this.EnableButtons_Method();
            this.EnableListView();
        }


        /********** PULSQACION DE BOTONES **********/
        // metodo binding boton VOLVER
        public ICommand ButtonVolverCommand_Bind { get { return new RelayCommand(ButtonVolver_Method); } }
        /// <summary>
        /// Bound through ButtonVolverCommand_Bind, which creates a new RelayCommand on each access.
        /// Errors from the menu refresh or the page pop are caught and logged with the class and
        /// method names and the exception message. The button stays disabled afterwards, because
        /// nothing here sets it back.
        /// </summary>
        private async void ButtonVolver_Method()
        {

            try
            {
                this.DisableButtons_Method(); // Se desactivan los botones mientras se regresa

                await GlobalViewModel.GetInstance().MenuVM.RefreshMenuData();

                await Application.Current.MainPage.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} -> {MethodBase.GetCurrentMethod().Name}\nExcepcion: {ex.Message}", "Error al regresar a la pantalla anterior");
            }

        }



        // cargar lista en lista view
        public void LoadListView()
        {
            // Raised and cleared within this synchronous call, so the flag only surrounds the
            // rebuild of the collection.
            this.IsRefreshingListView_Bind = true;

            // The list is replaced by a new collection on every load, not edited in place.
            ItemSource_Bind = new ObservableCollection<LegalesCircularEnvioItemV2>(this.ObjectV2ToObjectItemV2());

            // The message is picked by the item count, but the number shown is
            // App.BRIDGE_CIRCULARES.Pendientes. For example, with 5 items and Pendientes at 3, the
            // label reads "(3) pendientes de firma".
            if (ItemSource_Bind.Count > 0)
            {
                LabelMensajeTxt_Bind = "(" + App.BRIDGE_CIRCULARES.Pendientes.ToString() + ") pendientes de firma";
            }
            else
            {
                LabelMensajeTxt_Bind = "Ninguna circular pendiente";
            }

            this.IsRefreshingListView_Bind = false;
        }

        #region Utils

        // convertir objeto de la capa modelo V2 a objeto de la capa modelo item que va en el listview
        private IEnumerable<LegalesCircularEnvioItemV2> ObjectV2ToObjectItemV2()
        {
            // Each delivery's circular is looked up twice by Id_cir, once for Titulo and once for
            // Fecha_envio. Both lookups run when the collection in LoadListView enumerates this
            // lazy Select, one delivery at a time.
            return App.BRIDGE_CIRCULARES.ListaCircularEnvios.Select(obj => new LegalesCircularEnvioItemV2
            {
                Id = obj.Id,
                Id_cir = obj.Id_cir,
                Titulo = App.BRIDGE_CIRCULARES.GetObjCircularFromList(obj.Id_cir).Titulo,
                FechaEnvio = App.BRIDGE_CIRCULARES.GetObjCircularFromList(obj.Id_cir).Fecha_envio
            });
        }

        #endregion Utils


        #region Controlo de botones (enable-disable)
        // modo botones
        private void EnableButtons_Method()
        {
            this.IsEnabledButtonVolver_Bind = true;
        }

        private void DisableButtons_Method()
        {
            this.IsEnabledButtonVolver_Bind = false;
        }

        public void EnableListView()
        {
            this.IsEnabledListView_Bind = true;
        }

        public void DisableListView()
        {
            this.IsEnabledListView_Bind = false;
        }
        #endregion Controlo de botones (enable-disable)


    }
}
