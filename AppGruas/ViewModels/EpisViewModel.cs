/*
 * Shows the equipment deliveries held in App.BRIDGE_EPIS.Lista, with a message stating how many
 * are pending, and handles the back command. The constructor loads the list first and then enables
 * the back button and the list view. The back command disables the button, refreshes the menu data
 * through the MenuVM of the shared GlobalViewModel, and only then pops the page from the
 * navigation stack.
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
    public class EpisViewModel : BaseViewModel
    {

        #region Propiedades

        private string labelMensajeTxt;
        private bool isEnabledButtonVolver;
        private bool isEnabledListView;

        private ObservableCollection<EpiItemV2> itemSource;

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

        public ObservableCollection<EpiItemV2> ItemSource_Bind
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
        public EpisViewModel()
        {
            this.LoadListView();
            this.EnableButtons_Method();
            this.EnableListView();
        }


        /********** PULSQACION DE BOTONES **********/
        // metodo binding boton VOLVER
        public ICommand ButtonVolverCommand_Bind { get { return new RelayCommand(ButtonVolver_Method); } }
        /// <summary>
        /// Bound through ButtonVolverCommand_Bind, which hands out a fresh RelayCommand on every
        /// read. A failure in the menu refresh or in PopAsync is caught and logged with the class
        /// and method names and the exception text. Nothing in the catch enables the button again.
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
            // The flag is set here and cleared at the end of this synchronous method, so it only
            // frames the rebuild of the collection.
            this.IsRefreshingListView_Bind = true;

            // Each call builds a new collection from the bridge list and swaps it in whole, rather
            // than adding or removing rows.
            ItemSource_Bind = new ObservableCollection<EpiItemV2>(this.ObjectV2ToObjectItemV2());

            // The choice of message follows the item count, but the number printed is
            // App.BRIDGE_EPIS.Pendientes. For example, with 4 items and Pendientes at 1, the label
            // reads "(1) Entregas a recoger".
            if (ItemSource_Bind.Count > 0)
            {
                LabelMensajeTxt_Bind = "(" + App.BRIDGE_EPIS.Pendientes.ToString() + ") Entregas a recoger";
            }
            else
            {
                LabelMensajeTxt_Bind = "Ninguna entrega pendiente";
            }

            this.IsRefreshingListView_Bind = false;
        }

        #region Utils

        // convertir objeto de la capa modelo V2 a objeto de la capa modelo item que va en el listview
        private IEnumerable<EpiItemV2> ObjectV2ToObjectItemV2()
        {
            // Copies Id, Fecha_firma, Observaciones and Id_emp into the list items unchanged. The
            // lazy Select runs when LoadListView builds the collection.
            return App.BRIDGE_EPIS.Lista.Select(obj => new EpiItemV2
            {
                Id = obj.Id,
                Fecha_firma = obj.Fecha_firma,
                Observaciones = obj.Observaciones,
                Id_emp = obj.Id_emp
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
