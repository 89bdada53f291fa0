/*
 * Shows the logbook incidents held in App.BRIDGE_CUADERNO.Lista, with a count message above the
 * list, and returns to the previous page on the back command. The constructor builds the list
 * first and only then enables the back button and the list view. Going back disables the button,
 * then asks the MenuVM held by GlobalViewModel to refresh its data, and only then pops the page,
 * so the menu's data is refreshed before the page is removed.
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
    public class CuadernoViewModel : BaseViewModel
    {

        #region Propiedades

        private string labelMensajeTxt;
        private bool isEnabledButtonVolver;
        private bool isEnabledListView;

        private ObservableCollection<CuadernoItemV2> itemSource;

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

        public ObservableCollection<CuadernoItemV2> ItemSource_Bind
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
        public CuadernoViewModel()
        {
            this.LoadListView();
            this.EnableButtons_Method();
            this.EnableListView();
        }


        /********** PULSQACION DE BOTONES **********/
        // metodo binding boton VOLVER
        public ICommand ButtonVolverCommand_Bind { get { return new RelayCommand(ButtonVolver_Method); } }
        /// <summary>
        /// Reached through ButtonVolverCommand_Bind, which creates a new RelayCommand every time it
        /// is read. Any exception from the refresh or the pop is caught and logged with the class
        /// name, method name and exception message. The catch does not set the button back to
        /// enabled.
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
            // The refreshing flag is raised and lowered inside this same synchronous call, so it
            // only brackets the rebuild of the collection.
            this.IsRefreshingListView_Bind = true;

            // A new collection replaces the old one on each load instead of being edited in place,
            // so the whole bound list is swapped at once.
            ItemSource_Bind = new ObservableCollection<CuadernoItemV2>(this.ObjectV2ToObjectItemV2());

            // The branch depends on the number of items, but the figure shown comes from
            // App.BRIDGE_CUADERNO.Pendientes, so the two can differ. For example, with 3 items and
            // Pendientes at 2, the label reads "(2) Incidencias por firmar".
            if (ItemSource_Bind.Count > 0)
            {
                LabelMensajeTxt_Bind = "(" + App.BRIDGE_CUADERNO.Pendientes.ToString() + ") Incidencias por firmar";
            }
            else
            {
                LabelMensajeTxt_Bind = "Ninguna incidencia pendiente";
            }

            this.IsRefreshingListView_Bind = false;
        }

        #region Utils

        // convertir objeto de la capa modelo V2 a objeto de la capa modelo item que va en el listview
        private IEnumerable<CuadernoItemV2> ObjectV2ToObjectItemV2()
        {
            // Select is lazy and runs once, when the ObservableCollection in LoadListView copies
            // it. A null or empty Expediente is shown as "-".
            return App.BRIDGE_CUADERNO.Lista.Select(obj => new CuadernoItemV2
            {
                Id_incidencia= obj.Id_incidencia,
                Fecha= obj.Fecha,
                Expediente = string.IsNullOrEmpty(obj.Expediente) ? "-" : obj.Expediente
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
