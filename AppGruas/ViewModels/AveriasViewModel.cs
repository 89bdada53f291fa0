/*
 * Backs the averia list screen. The constructor builds the list from
 * App.BRIDGE_AVERIAS.ListaAverias, sets a count label and enables the buttons and the list. The
 * add command sends the user to vehicle selection, with App.TARGET_VEHICLE_PAGE set to the
 * new-averia form. The back command refreshes the menu view model before popping. LoadListView,
 * EnableListView and DisableListView are public, so other code can rebuild the list or toggle it.
 */
using AppGruas.Code.Utils;
using AppGruas.Models;
using AppGruas.Models.Items;
using AppGruas.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.Input;

namespace AppGruas.ViewModels
{
    public class AveriasViewModel : BaseViewModel
    {
        #region Atributos
        private bool isEnabledButtonAdd;
        private bool isEnabledButtonVolver;
        private bool isEnabledListView;
        private string labelMensajeTxt;
        /// <summary>
        /// Display items that hold only the Id, the entry date and the repair description of each
        /// averia.
        /// </summary>
        private ObservableCollection<AveriaItemV2> itemSource;
        private bool isRefreshingListView;
        private long itemId;
        private string itemText;
        #endregion
        #region Binding
        public bool IsEnabledButtonAdd_Bind
        {
            get { return isEnabledButtonAdd; }
            set { SetValue(ref isEnabledButtonAdd, value); }
        }
        public bool IsEnabledButtonVolver_Bind
        {
            get { return isEnabledButtonVolver; }
            set { SetValue(ref isEnabledButtonVolver, value); }
        }
        public string LabelMensajeTxt_Bind
        {
            get { return labelMensajeTxt; }
            set { SetValue(ref labelMensajeTxt, value); }
        }
        public bool IsEnabledListView_Bind
        {
            get { return isEnabledListView; }
            set { SetValue(ref isEnabledListView, value); }
        }
        public ObservableCollection<AveriaItemV2> ItemSource_Bind
        {
            get { return itemSource; }
            set { SetValue(ref itemSource, value); }
        }
        public bool IsRefreshingListView_Bind
        {
            get { return isRefreshingListView; }
            set { SetValue(ref isRefreshingListView, value); }
        }
        public long ItemId_Bind
        {
            get { return itemId; }
            set { SetValue(ref itemId, value); }
        }
        public string ItemText_Bind
        {
            get { return itemText; }
            set { SetValue(ref itemText, value); }
        }
        #endregion
        #region Constructores
        public AveriasViewModel()
        {
            LoadListView();
            EnableButtons_Method();
            EnableListView();
        }
        #endregion
        #region Comandos
        public ICommand ButtonAddCommand_Bind
        {
            get { return new RelayCommand(ButtonAddMethod); }
        }
        public ICommand ButtonVolverCommand_Bind
        {
            get { return new RelayCommand(ButtonVolver_Method); }
        }
        private async void ButtonVolver_Method()
        {
            try
            {
                DisableButtons_Method();
                // Menu data is refreshed and awaited before the pop, so the menu is already
                // updated when it shows again.
                await GlobalViewModel.GetInstance().MenuVM.RefreshMenuData();
                await Application.Current.MainPage.Navigation.PopAsync();
            }
            catch (Exception exc)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> "+ MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + exc.Message, "Error al regresar a la pantalla anterior");
            }
        }
        #endregion
        #region Metodos
        public void LoadListView()
        {
            // The refreshing flag is raised and lowered around a synchronous rebuild, so it is
            // true only briefly.
            IsRefreshingListView_Bind = true;
            // The ObservableCollection constructor enumerates the query at once and takes a
            // snapshot of ListaAverias. Later changes to that list show only after another call to
            // LoadListView.
            ItemSource_Bind = new ObservableCollection<AveriaItemV2>(ObjectV2ToObjectItemV2());
            if(ItemSource_Bind.Count > 0)
            {
                // The number shown is App.BRIDGE_AVERIAS.Pendientes, not the count of list items;
                // for example, a Pendientes of 3 gives "(3) Averías finalizadas".
                LabelMensajeTxt_Bind = "(" + App.BRIDGE_AVERIAS.Pendientes.ToString() + ") Averías finalizadas";
            }
            else
            {
                // An empty ListaAverias gives this text whatever the value of Pendientes.
                LabelMensajeTxt_Bind = "Ninguna avería pendiente";
            }
            IsRefreshingListView_Bind = false;
        }
        private IEnumerable<AveriaItemV2> ObjectV2ToObjectItemV2()
        {
            // Deferred LINQ query: ListaAverias is read only when the result is enumerated, and
            // each item copies just three fields.
            return from obj in App.BRIDGE_AVERIAS.ListaAverias
                   select new AveriaItemV2
                   {
                       Id = obj.Id,
                       Fecha_entrada = obj.Fecha_entrada,
                       Reparacion_descripcion = obj.Reparacion_descripcion
                   };
        }
        private async void ButtonAddMethod()
        {
            try
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Espere...");
                DisableButtons_Method();
                // Set before the selection view model and page are created, so the target name is
                // already in place when they start.
                App.TARGET_VEHICLE_PAGE = "AveriasAltaPage";
                GlobalViewModel.GetInstance().VehiculoSelectedVM = new VehiculoSelectedViewModel();
                await Application.Current.MainPage.Navigation.PushAsync(new VehiculoSelectedPage());
                // The buttons and the loading overlay are restored as soon as the push completes,
                // while the selection page is still open.
                EnableButtons_Method();
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
            catch (Exception exc)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> "+ MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + exc.Message, "Error al acceder a la pantalla de selección de Vehículo");
            }
        }
        private void EnableButtons_Method()
        {
            IsEnabledButtonAdd_Bind = true;
            IsEnabledButtonVolver_Bind = true;
        }
        private void DisableButtons_Method()
        {
            IsEnabledButtonAdd_Bind = false;
            IsEnabledButtonVolver_Bind = false;
        }
        /// <summary>
        /// Called by the constructor after the list is loaded; it is public so the list can also be
        /// switched back on from outside.
        /// </summary>
        public void EnableListView()
        {
            IsEnabledListView_Bind = true;
        }
        public void DisableListView()
        {
            IsEnabledListView_Bind = false;
        }
        #endregion
    }
}
