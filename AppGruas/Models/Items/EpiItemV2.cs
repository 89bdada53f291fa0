/*
 * Lets a listed EpiEntregaV2 record open its detail page. SelectItemCommand runs SelectItemMethod,
 * which locks the Epis list, shows a loader, stores a new EpisFirmaViewModel for this item on the
 * shared GlobalViewModel and pushes EpisFirmaPage.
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

    public class EpiItemV2 : EpiEntregaV2
    {
        #region Properties

        public ICommand SelectItemCommand
        {
            get
            {
                // Every read of the property builds a fresh RelayCommand.
                return new RelayCommand(SelectItemMethod);
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Declared async void, so exceptions end in the catch, which logs the class name, method
        /// name and ex.Message. The view model is stored before the page exists, and the list is
        /// enabled again only once PushAsync completes.
        /// </summary>
        private async void SelectItemMethod()
        {
            try
            {
                // Desactivamos el ListView
                GlobalViewModel.GetInstance().EpisVM.DisableListView();

                // Activar el loader
                UserDialogs.Instance.ShowLoading("Espere...");

                // ViewModel
                GlobalViewModel.GetInstance().EpisFirmaVM = new EpisFirmaViewModel(this);

                // Go...
                await Application.Current.MainPage.Navigation.PushAsync(new EpisFirmaPage());

                // Activamos el ListView
                GlobalViewModel.GetInstance().EpisVM.EnableListView();

                // Desactivar el loader
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                // Logger
                await MyUtil.SaveLogAsyncV2($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} -> {MethodBase.GetCurrentMethod().Name}\nExcepcion: {ex.Message}", "Error al seleccionar Epi");
            }
        }

        #endregion
    }
}
