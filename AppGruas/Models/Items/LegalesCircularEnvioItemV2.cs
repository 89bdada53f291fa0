/*
 * Lets a user's circular record open CircularesFirmaPage. SelectItemMethod locks the circulars
 * list, shows a loader, stores a new LegalesCircularFirmaViewModel for this item on the shared
 * GlobalViewModel, pushes the page, and then restores the list and the loader.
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

    public class LegalesCircularEnvioItemV2 : LegalesCircularEnvioV2
    {
        #region Properties

        /// <summary>
        /// Titulo and FechaEnvio add display text to the base record, and nothing in this class
        /// fills them.
        /// </summary>
        public string Titulo { get; set; }
        public string FechaEnvio { get; set; }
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
        /// name and ex.Message. The view model is set before the page is created.
        /// </summary>
        private async void SelectItemMethod()
        {
            try
            {
                // Desactivamos el ListView
                GlobalViewModel.GetInstance().LegalesCircularEnvioVM.DisableListView();

                // Activar el loader
                UserDialogs.Instance.ShowLoading("Espere...");

                // ViewModel
                GlobalViewModel.GetInstance().LegalesCircularFirmaVM = new LegalesCircularFirmaViewModel(this);

                // Go...
                await Application.Current.MainPage.Navigation.PushAsync(new CircularesFirmaPage());

                // Activamos el ListView
                GlobalViewModel.GetInstance().LegalesCircularEnvioVM.EnableListView();

                // Desactivar el loader
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                // Logger
                await MyUtil.SaveLogAsyncV2($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} -> {MethodBase.GetCurrentMethod().Name}\nExcepcion: {ex.Message}", "Error al seleccionar Circular");
            }
        }

        #endregion
    }
}
