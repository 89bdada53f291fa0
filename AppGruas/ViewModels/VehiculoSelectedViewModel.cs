/*
 * View model for choosing the vehicle in use before reporting a breakdown. On creation it loads
 * vehicles through App.CargaLista_VehiculoV2 and fills a list of "number - plate" strings in the
 * same order as App.ListCOM_VEHICULOS. It then preselects the user's usual vehicle. The
 * selected-index setter keeps App.VehiculoLogadoV2 and the title in step. The select button
 * requires a chosen vehicle and asks for confirmation when the vehicle is not the usual one or
 * already has a breakdown opened today. When App.TARGET_VEHICLE_PAGE names AveriasAltaPage, it
 * loads the data that page needs and pushes it.
 */
using AppGruas.Code.Utils;
using AppGruas.Models;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Acr.UserDialogs;
using AppGruas.Pages;

namespace AppGruas.ViewModels
{
    public class VehiculoSelectedViewModel : BaseViewModel
    {
        #region "Variables"

        private ObservableCollection<string> itemSource;
        private string vehiculoSelectedTittle;
        private bool isEnabledButtonVehiculoSelected;
        private bool isEnabledButtonVolver;
        /// <summary>
        /// -1 means no vehicle is selected; any other value is a position in App.ListCOM_VEHICULOS.
        /// </summary>
        private int vehiculoSelectedIndex = -1;

        #endregion

        #region "Bindings"
        public bool IsEnabledButtonVehiculoSelected_Bind { get => isEnabledButtonVehiculoSelected; set => SetValue(ref isEnabledButtonVehiculoSelected, value); }
        public bool IsEnabledButtonVolver_Bind { get => isEnabledButtonVolver; set => SetValue(ref isEnabledButtonVolver, value); }
        public string VehiculoSelectedTittle_Bind { get => vehiculoSelectedTittle; set => SetValue(ref vehiculoSelectedTittle, value); }
        public ObservableCollection<string> ItemSource_Bind { get => itemSource; set => SetValue(ref itemSource, value); }

        /// <summary>
        /// The picker position maps directly into App.ListCOM_VEHICULOS because LoadPickerVehiculos
        /// adds one string per vehicle in list order. A negative index clears App.VehiculoLogadoV2
        /// and shows "PULSE AQUÍ" as the title.
        /// </summary>
        public int VehiculoSelectedIndex_Bind
        {
            get => vehiculoSelectedIndex;
            set
            {
                SetValue(ref vehiculoSelectedIndex, value);
                if (vehiculoSelectedIndex >= 0)
                {
                    App.VehiculoLogadoV2 = App.ListCOM_VEHICULOS[vehiculoSelectedIndex];
                    VehiculoSelectedTittle_Bind = MyUtil.FormatToZero(App.VehiculoLogadoV2.Numero, 3) + " - " + App.VehiculoLogadoV2.Matricula;
                }
                else
                {
                    App.VehiculoLogadoV2 = null;
                    VehiculoSelectedTittle_Bind = "PULSE AQUÍ";
                }
            }
        }
        #endregion

        public VehiculoSelectedViewModel()
        {
            // LoadPickerVehiculos is async void, so the constructor returns before the vehicles
            // are loaded; the buttons stay disabled until loading succeeds.
            LoadPickerVehiculos();
        }

        #region "Commands"

        public ICommand ButtonVehiculoSelectedCommand_Bind => new RelayCommand(ButtonVehiculoSelectedMethod);

        public ICommand ButtonVolverCommand_Bind => new RelayCommand(ButtonVolver_Method);

        #endregion

        #region "Methods"

        /// <summary>
        /// The buttons are not re-enabled here because the page is being left.
        /// </summary>
        private async void ButtonVolver_Method()
        {
            this.DisableButtons_Method();
            await App.Current.MainPage.Navigation.PopAsync();
        }

        /// <summary>
        /// Requires App.BRIDGE_LOGIN.loginResponse.UsuarioV2 to be set, since every vehicle is
        /// compared with its Id_veh.
        /// </summary>
        private async void LoadPickerVehiculos() 
        {
            try
            {
                this.DisableButtons_Method();
                await App.CargaLista_VehiculoV2();

                ItemSource_Bind = new ObservableCollection<string>();
                int cont = 0;
                // The index is reset before the loop so that a selection from an earlier load is
                // cleared when no vehicle matches.
                VehiculoSelectedIndex_Bind = -1;
                foreach (VehiculoV2 vehiculo in App.ListCOM_VEHICULOS)
                {
                    string item = MyUtil.FormatToZero(vehiculo.Numero, 3) + " - " + vehiculo.Matricula;
                    ItemSource_Bind.Add(item);
                    // An Id_veh above zero means the user has a usual vehicle. If that vehicle is
                    // the third entry, cont is 2 when it matches and the index becomes 2. If
                    // several entries share the id, the last one wins.
                    if (App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id_veh > 0)
                    {
                        if (vehiculo.Id == App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id_veh)
                        {
                            VehiculoSelectedIndex_Bind = cont;
                        }
                    }
                    cont++;
                }
                this.EnableButtons_Method();
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + System.Reflection.MethodInfo.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, "Error al cargar lista de selección de vehículos");
            }
        }

        private async void ButtonVehiculoSelectedMethod()
        {
            try
            {
                DisableButtons_Method();
                // The index check comes first, so App.VehiculoLogadoV2 is not null in the checks
                // below, because the index setter assigns it for every index of 0 or more.
                if (VehiculoSelectedIndex_Bind < 0)
                {
                    await UserDialogs.Instance.AlertAsync("Para continuar debe seleccionar el número de Vehículo que está utilizando hoy", "Aviso", "Aceptar");
                    this.EnableButtons_Method();
                    return;
                }

                // Confirmation is asked only when the user has a usual vehicle and picked a
                // different one; cancelling re-enables the buttons and stays on the page.
                if (App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id_veh > 0)
                {
                    if (App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id_veh != App.VehiculoLogadoV2.Id)
                    {
                        if (!await UserDialogs.Instance.ConfirmAsync("El vehículo seleccionado no consta como su vehículo habitual de trabajo, " +
                        "si continúa, esta circunstancia será notificada al departamento de administración", "ATENCIÓN!!", "Sí, hoy estoy utilizando este vehículo", 
                        "No, Quiero seleccionar otro vehículo"))
                        {
                            this.EnableButtons_Method();
                            return;
                        }
                    }
                }

                // A null or empty result counts as no breakdown opened today. Otherwise only the
                // first breakdown's description is shown, shortened with MyUtil.Left to 25
                // characters.
                var listAveriasOpen = await App.BRIDGE_AVERIAS.GetListAveriasOpenTodayFromApi(App.VehiculoLogadoV2.Id);
                if (listAveriasOpen != null && listAveriasOpen.Count > 0)
                {
                    string description = MyUtil.Left(listAveriasOpen.First().Averia_descripcion, 25);
                    if (!await UserDialogs.Instance.ConfirmAsync("Hoy ya ha abierto una avería con la descripción " + description 
                    + "... para este vehículo. ¿ Está seguro de que desea notificar una nueva avería?", "ATENCIÓN!!", "Sí, porque son averías distintas", 
                    "No, era la misma avería"))
                    {
                        this.EnableButtons_Method();
                        return;
                    }
                }

                // The target is compared by type name, so only a match with AveriasAltaPage
                // navigates; any other value shows an error alert and stays on the page.
                if (App.TARGET_VEHICLE_PAGE == typeof(AveriasAltaPage).Name)
                {
                    IsEnabledButtonVehiculoSelected_Bind = false;
                    await App.BRIDGE_AVERIAS.GetListAveriaCategoriaFromApi();
                    await App.Carga_COM_KMREG();
                    // The new AveriasAltaViewModel is created and registered in GlobalViewModel
                    // only after the categories and kilometre records have been loaded, and before
                    // the page is pushed.
                    GlobalViewModel.GetInstance().AveriasAltaVM = new AveriasAltaViewModel();
                    await App.Current.MainPage.Navigation.PushAsync(new AveriasAltaPage());
                    IsEnabledButtonVehiculoSelected_Bind = true;
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync("Se ha producido un error en la selección del Vehículo", "Error", "Aceptar");
                }

                // The buttons are re-enabled after the push completes, so they are active again
                // when the user returns to this page.
                this.EnableButtons_Method();
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + System.Reflection.MethodInfo.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, "Error al seleccionar el vehículo");
            }
        }
        #endregion

        #region "Controls"

        private void EnableButtons_Method()
        {
            IsEnabledButtonVehiculoSelected_Bind = true;
            IsEnabledButtonVolver_Bind = true;
        }

        private void DisableButtons_Method()
        {
            IsEnabledButtonVehiculoSelected_Bind = false;
            IsEnabledButtonVolver_Bind = false;
        }

        #endregion
    }
}
