/*
 * View model for a screen that lists procedure documents by category. The constructor shows one
 * category toggle for each role the logged-in user has, through App.BRIDGE_LOGIN, and checks the
 * first available one in the order grua, coche, mecanica. Checking a toggle rebuilds the list from
 * the matching list in App.BRIDGE_PROCEDIMIENTOS and sets a hint or "no documents" message. The
 * back button disables itself, refreshes the menu data through GlobalViewModel, pops the page, and
 * logs any exception through MyUtil.SaveLogAsyncV2.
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
    public class ProcedimientosViewModel : BaseViewModel
    {
        #region "Variables"

        private string labelMensajeTxt;
        private bool isEnabledButtonVolver;
        private bool isEnabledListView;
        private bool isVisibleTipoGrua;
        private bool isCheckedTipoGrua;
        private bool isVisibleTipoCoche;
        private bool isCheckedTipoCoche;
        private bool isVisibleTipoMecanica;
        private bool isCheckedTipoMecanica;
        private ObservableCollection<ProcedimientoItem> itemSource;
        private bool isRefreshingListView;

        #endregion

        #region "Bindings"
        public bool IsVisibleTipoGrua_Bind { get => isVisibleTipoGrua; set => SetValue(ref isVisibleTipoGrua, value); }
        /// <summary>
        /// hasChangeValue is read before SetValue because afterwards the field already equals
        /// value. So the list reloads only on a change from unchecked to checked. Setting true
        /// again does not reload it, and unchecking leaves the current list in place.
        /// </summary>
        public bool IsCheckedTipoGrua_Bind
        {
            get => isCheckedTipoGrua;
            set
            {
                bool hasChangeValue = value != IsCheckedTipoGrua_Bind;
                SetValue(ref isCheckedTipoGrua, value);
                if (isCheckedTipoGrua && hasChangeValue)
                {
                    LoadListView("grua");
                }
            }
        }

        public bool IsVisibleTipoCoche_Bind { get => isVisibleTipoCoche; set => SetValue(ref isVisibleTipoCoche, value); }
        /// <summary>
        /// Same rule as the grua toggle: the list reloads only when this toggle changes to checked,
        /// and it loads the "coche" documents.
        /// </summary>
        public bool IsCheckedTipoCoche_Bind
        {
            get => isCheckedTipoCoche;
            set
            {
                bool hasChangeValue = value != IsCheckedTipoCoche_Bind;
                SetValue(ref isCheckedTipoCoche, value);
                if (isCheckedTipoCoche && hasChangeValue)
                {
                    LoadListView("coche");
                }
            }
        }

        public bool IsVisibleTipoMecanica_Bind { get => isVisibleTipoMecanica; set => SetValue(ref isVisibleTipoMecanica, value); }
        /// <summary>
        /// Same rule as the other toggles: the list reloads only on a change to checked, and it
        /// loads the "mecanica" documents.
        /// </summary>
        public bool IsCheckedTipoMecanica_Bind
        {
            get => isCheckedTipoMecanica;
            set
            {
                bool hasChangeValue = value != IsCheckedTipoMecanica_Bind;
                SetValue(ref isCheckedTipoMecanica, value);
                if (isCheckedTipoMecanica && hasChangeValue)
                {
                    LoadListView("mecanica");
                }
            }
        }
        public bool IsEnabledButtonVolver_Bind { get => isEnabledButtonVolver; set => SetValue(ref isEnabledButtonVolver, value); }
        public string LabelMensajeTxt_Bind { get => labelMensajeTxt; set => SetValue(ref labelMensajeTxt, value); }
        public bool IsEnabledListView_Bind { get => isEnabledListView; set => SetValue(ref isEnabledListView, value); }
        public ObservableCollection<ProcedimientoItem> ItemSource_Bind { get => itemSource; set => SetValue(ref itemSource, value); }
        public bool IsRefreshingListView_Bind { get => isRefreshingListView; set => SetValue(ref isRefreshingListView, value); }

        #endregion

        /// <summary>
        /// SetTipo runs first, and checking a toggle inside it already calls LoadListView, so the
        /// list and message exist before the back button and list are enabled.
        /// </summary>
        public ProcedimientosViewModel()
        {
            SetTipo();
            EnableControls_Method();
            EnableListView();
        }

        #region "Commands"

        public ICommand ButtonVolverCommand_Bind => new RelayCommand(ButtonVolverCommand_Method);

        #endregion

        #region "Methods"

        /// <summary>
        /// Visibility follows the user's roles. The early returns leave exactly one toggle checked
        /// at start, with priority grua, then coche, then mecanica. For example, a user who is both
        /// mechanic and car driver starts on "coche". A user with none of the roles gets no checked
        /// toggle, so ItemSource_Bind and the message stay null.
        /// </summary>
        private void SetTipo() 
        {
            IsVisibleTipoGrua_Bind = App.BRIDGE_LOGIN.IsRolConductorGrua();
            IsVisibleTipoCoche_Bind = App.BRIDGE_LOGIN.IsRolConductorCocheTaller();
            IsVisibleTipoMecanica_Bind = App.BRIDGE_LOGIN.IsRolMecanico();

            if (IsVisibleTipoGrua_Bind)
            {
                IsCheckedTipoGrua_Bind = true;
                return;
            }
            if (IsVisibleTipoCoche_Bind)
            {
                IsCheckedTipoCoche_Bind = true;
                return;
            }
            if (IsVisibleTipoMecanica_Bind)
            {
                IsCheckedTipoMecanica_Bind = true;                
            }
        }

        /// <summary>
        /// The list is built synchronously with no await in between, so IsRefreshingListView_Bind
        /// is set to true and back to false within the same call.
        /// </summary>
        private void LoadListView(string tipo) 
        {
            IsRefreshingListView_Bind = true;

            // tipo must be one of the three values handled by the switch in
            // ObjectV2ToObjectItemV2; any other value yields null, which the ObservableCollection
            // constructor does not accept.
            ItemSource_Bind = new ObservableCollection<ProcedimientoItem>(ObjectV2ToObjectItemV2(tipo));

            if (ItemSource_Bind.Count > 0)
            {
                LabelMensajeTxt_Bind = "Toque sobre un documento para leerlo";
            }
            else
            {
                // With an empty list, the message names the category key directly; for example,
                // "coche" gives "No existen documentos para coche".
                LabelMensajeTxt_Bind = "No existen documentos para " + tipo;
            }

            IsRefreshingListView_Bind = false;
        }

        /// <summary>
        /// Projects the source list for the category into ProcedimientoItem objects. Each item
        /// copies Filename, Length and Extension and records the category key in Tipo. Select is
        /// deferred, so the mapping actually runs when LoadListView copies the result into the
        /// ObservableCollection.
        /// </summary>
        private IEnumerable<ProcedimientoItem> ObjectV2ToObjectItemV2(string tipo)
        {
            IEnumerable<ProcedimientoItem> res = null;
            switch (tipo)
            {
                case "coche":
                    {
                        res = App.BRIDGE_PROCEDIMIENTOS.ListaCoche.Select(obj =>
                        {
                            return new ProcedimientoItem
                            {
                                Filename = obj.Filename,
                                Length = obj.Length,
                                Extension = obj.Extension,
                                Tipo = tipo
                            };
                        });
                        break;
                    }
                case "grua":
                    {
                        res = App.BRIDGE_PROCEDIMIENTOS.ListaGrua.Select(obj =>
                        {
                            return new ProcedimientoItem
                            {
                                Filename = obj.Filename,
                                Length = obj.Length,
                                Extension = obj.Extension,
                                Tipo = tipo
                            };
                        });
                        break;
                    }
                case "mecanica":
                    {
                        res = App.BRIDGE_PROCEDIMIENTOS.ListaMecanica.Select(obj =>
                        {
                            return new ProcedimientoItem
                            {
                                Filename = obj.Filename,
                                Length = obj.Length,
                                Extension = obj.Extension,
                                Tipo = tipo
                            };
                        });
                        break;
                    }
            }

            return res;
        }
        #endregion

        #region "Buttons Methods"

        /// <summary>
        /// The button is disabled before the first await, so repeated taps cannot start a second
        /// refresh or pop while this one is running.
        /// </summary>
        private async void ButtonVolverCommand_Method()
        {
            try
            {
                this.DisableControls_Method();
                // The menu data is refreshed before popping, so the previous page already shows
                // current data when it reappears.
                await GlobalViewModel.GetInstance().MenuVM.RefreshMenuData();
                await App.Current.MainPage.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + System.Reflection.MethodInfo.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, "Error al regresar a la pantalla anterior");
            }
        }
        #endregion

        #region "Controls"
        private void EnableControls_Method()
        {
            IsEnabledButtonVolver_Bind = true;
        }

        private void DisableControls_Method()
        {
            IsEnabledButtonVolver_Bind = false;
        }

        /// <summary>
        /// Public so other code can turn the list on or off; the constructor enables it once
        /// loading has finished.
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
