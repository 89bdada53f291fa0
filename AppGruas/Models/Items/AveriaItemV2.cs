/*
 * Lets a listed AveriaV2 open its detail page. SelectItemCommand runs SelectItemMethod, which
 * locks the averías list, shows a loader, loads the categories from the API, stores a new
 * AveriasFirmaViewModel for this item on the shared GlobalViewModel and pushes AveriasFirmaPage.
 */
using AppGruas.Code.Utils;
using AppGruas.ViewModels;
using AppGruas.Pages;

namespace AppGruas.Models.Items
{
    using Acr.UserDialogs;
    using AppGruas.Models;
    using System;
    using System.Reflection;
    using System.Windows.Input;
    using Xamarin.Forms;
    using CommunityToolkit.Mvvm.Input;

    public class AveriaItemV2 : AveriaV2
    {
        #region Properties

        public ICommand SelectItemCommand
        {
            get
            {
                // Each read of the property builds a new RelayCommand, and the command keeps no
                // state between reads.
                return new RelayCommand(SelectItemMethod);
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Declared async void, so every exception ends in the catch, which only logs the class
        /// name, method name and ex.Message. The categories are awaited before the view model
        /// exists, and the list is enabled again only after PushAsync completes.
        /// </summary>
        private async void SelectItemMethod()
        {
            try
            {
                // Desactivamos el ListView
                GlobalViewModel.GetInstance().AveriasVM.DisableListView();

                // Activar el loader
                UserDialogs.Instance.ShowLoading("Espere...");

                // Llamada API
                await App.BRIDGE_AVERIAS.GetListAveriaCategoriaFromApi();

                // ViewModel
                GlobalViewModel.GetInstance().AveriasFirmaVM = new AveriasFirmaViewModel(this);

                // Go...
                await Application.Current.MainPage.Navigation.PushAsync(new AveriasFirmaPage());

                // Activamos el ListView
                GlobalViewModel.GetInstance().AveriasVM.EnableListView();

                // Desactivar el loader
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                // Logger
                await MyUtil.SaveLogAsyncV2($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} -> {MethodBase.GetCurrentMethod().Name}\nExcepcion: {ex.Message}", "Error al seleccionar Avería");
            }
        }

        #endregion
    }
}
