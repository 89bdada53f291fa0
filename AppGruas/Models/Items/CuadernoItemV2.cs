/*
 * Lets a listed incident open its detail page. SelectItemCommand runs SelectItemMethod, which
 * locks the cuaderno list, shows a loader, stores a new CuadernoFirmaViewModel for this item on
 * the shared GlobalViewModel and pushes CuadernoFirmaPage.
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

    public class CuadernoItemV2 : CuadernoIncidenciaV2
    {
        #region Properties

        public ICommand SelectItemCommand
        {
            get
            {
                // A new RelayCommand is built on every read of the property.
                return new RelayCommand(SelectItemMethod);
            }
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Declared async void, so every exception ends in the catch, which logs the class name,
        /// method name and ex.Message. The view model is stored before the page is created, and the
        /// list is enabled again only after PushAsync completes.
        /// </summary>
        private async void SelectItemMethod()
        {
            try
            {
                // Desactivamos el ListView
                GlobalViewModel.GetInstance().CuadernoVM.DisableListView();

                // Activar el loader
                UserDialogs.Instance.ShowLoading("Espere...");
                
                // ViewModel
                GlobalViewModel.GetInstance().CuadernoFirmaVM = new CuadernoFirmaViewModel(this);

                // Go...
                await Application.Current.MainPage.Navigation.PushAsync(new CuadernoFirmaPage());
                
                // Activamos el ListView
                GlobalViewModel.GetInstance().CuadernoVM.EnableListView();

                // Desactivar el loader
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                // Logger
                await MyUtil.SaveLogAsyncV2($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} -> {MethodBase.GetCurrentMethod().Name}\nExcepcion: {ex.Message}", "Error al seleccionar Incidencia");
            }
        }

        #endregion
    }
}
