/*
 * Drives the form for registering a new averia. The constructor loads the category picker from
 * App.BRIDGE_AVERIAS and, when App.COMMON_KM_REGISTRO exists, shows its reading as the minimum.
 * The save command checks kilometres, category and description in turn and stops with an alert at
 * the first failure. When all checks pass it fills the shared App.BRIDGE_AVERIAS.Averia object and
 * inserts it. The photo and cancel commands navigate away, and all three commands switch the three
 * bound buttons off while their action runs.
 */
using AppGruas.Code.Utils;
using AppGruas.Models;
using AppGruas.Pages;
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace AppGruas.ViewModels
{
    public class AveriasAltaViewModel : BaseViewModel
    {
        #region Atributos
        /// <summary>
        /// Category names in the same order as App.BRIDGE_AVERIAS.ListaGlobalAveriaCategoria, so a
        /// picker index is also an index into that list when saving.
        /// </summary>
        private ObservableCollection<string> itemSource;
        private int categoriaSelectedIndex;
        private string averiaDescripcionText;
        /// <summary>
        /// Raw odometer text as typed; it is validated and converted only in AveriaGuardar_Method.
        /// </summary>
        private string kilometrosEntrada;
        private string kilometrosMinimoText;
        private bool isEnabledButtonSave;
        private bool isEnabledButtonFoto;
        private bool isEnabledButtonCancel;
        #endregion
        #region Binding
        public bool IsEnabledButtonSave_Bind
        {
            get { return isEnabledButtonSave; }
            set { SetValue(ref isEnabledButtonSave, value); }
        }
        public bool IsEnabledButtonCancel_Bind
        {
            get { return isEnabledButtonCancel; }
            set { SetValue(ref isEnabledButtonCancel, value); }
        }
        public bool IsEnabledButtonFoto_Bind
        {
            get { return isEnabledButtonFoto; }
            set { SetValue(ref isEnabledButtonFoto, value); }
        }
        public ObservableCollection<string> ItemSource_Bind
        {
            get { return itemSource; }
            set { SetValue(ref itemSource, value); }
        }
        public int CategoriaSelectedIndex_Bind
        {
            get { return categoriaSelectedIndex; }
            set { SetValue(ref categoriaSelectedIndex, value); }
        }
        public string AveriaDescripcionText_Bind
        {
            get { return averiaDescripcionText; }
            set { SetValue(ref averiaDescripcionText, value); }
        }
        public string KilometrosMinimoText_Bind
        {
            get { return kilometrosMinimoText; }
            set { SetValue(ref kilometrosMinimoText, value); }
        }
        public string KilometrosEntrada_Bind
        {
            get { return kilometrosEntrada; }
            set { SetValue(ref kilometrosEntrada, value); }
        }
        #endregion
        #region Constructores
        public AveriasAltaViewModel()
        {
            // Runs before LoadPickerAveriaCategoria_Method, which reads ListaGlobalAveriaCategoria
            // from this same bridge object.
            App.BRIDGE_AVERIAS.Initialize();
            LoadPickerAveriaCategoria_Method();
            // A value of -1 means no category is chosen, and the save path rejects any index below
            // zero with an alert.
            CategoriaSelectedIndex_Bind = -1;
            if (App.COMMON_KM_REGISTRO != null)
            {
                // Only shown when a previous reading exists; without one the save path checks
                // no minimum and no maximum.
                KilometrosMinimoText_Bind = "(Mínimo " + App.COMMON_KM_REGISTRO.Kms.ToString("N0") + " Kms.)";
            }
            EnableButtons_Method();
        }
        #endregion
        #region Comandos
        /// <summary>
        /// Each read returns a new RelayCommand wrapping the method, so no command state is kept
        /// between reads.
        /// </summary>
        public ICommand AveriaGuardarCommand_Bind
        {
            get { return new RelayCommand(AveriaGuardar_Method); }
        }
        public ICommand AveriaFotoCommand_Bind
        {
            get { return new RelayCommand(AveriaFotografia_Method); }
        }
        public ICommand AveriaCancelarCommand_Bind
        {
            get { return new RelayCommand(AveriaCancel_Method); }
        }
        private async void AveriaCancel_Method()
        {
            try
            {
                // The buttons are switched off before popping and are not switched back on here,
                // because the page is leaving.
                DisableButtons_Method();
                await Application.Current.MainPage.Navigation.PopAsync();
            }
            catch (Exception exc)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> "+ MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + exc.Message, "Error al regresar a la pantalla anterior");
            }
        }
        private async void AveriaFotografia_Method()
        {
            try
            {
                DisableButtons_Method();
                // The new photo view model is stored on the global instance before the page is
                // pushed, so it already exists when AveriasFotoPage is constructed.
                GlobalViewModel.GetInstance().AveriasFotoVM = new AveriasFotoViewModel();
                await Application.Current.MainPage.Navigation.PushAsync(new AveriasFotoPage());
                // PushAsync completes once the page is shown, not when it is closed, so the
                // buttons come back on right after navigation.
                EnableButtons_Method();
            }
            catch(Exception exc)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + exc.Message, "Error al acceder a la pantalla de fotografías", true);
            }
        }
        private void LoadPickerAveriaCategoria_Method()
        {
            // A fresh collection replaces any previous one instead of being cleared; an empty
            // category list leaves the picker with no items.
            ItemSource_Bind = new ObservableCollection<string>();
            foreach (AveriaCategoriaV2 item in App.BRIDGE_AVERIAS.ListaGlobalAveriaCategoria)
            {
                ItemSource_Bind.Add(item.Categoria);
            }
        }
        private async void AveriaGuardar_Method()
        {
            try
            {
                //Verificaciones biding
                if (string.IsNullOrEmpty(KilometrosEntrada_Bind))
                {
                    await UserDialogs.Instance.AlertAsync("Introduzca un valor numérico en Kilómetros", "Aviso", "Aceptar");
                    return;
                }
                // Only characters for which Char.IsNumber is true pass, so signs, spaces,
                // separators and decimals are rejected: "12500" passes, while "12.500" and "-5" do
                // not.
                if(!KilometrosEntrada_Bind.ToCharArray().All(Char.IsNumber))
                {
                    await UserDialogs.Instance.AlertAsync("Introduzca un valor numérico en Kilómetros", "Aviso", "Aceptar");
                    return;
                }
                if(CategoriaSelectedIndex_Bind < 0)
                {
                    await UserDialogs.Instance.AlertAsync("Seleccione Tipo de Avería", "Aviso", "Aceptar");
                    return;
                }
                if (string.IsNullOrEmpty(AveriaDescripcionText_Bind))
                {
                    await UserDialogs.Instance.AlertAsync("Introduzca Descripción", "Aviso", "Aceptar");
                    return;
                }
                if (MyUtil.TextHasEmojis(AveriaDescripcionText_Bind))
                {
                    await UserDialogs.Instance.AlertAsync("No se permiten emoticonos en la Descripción", "Aviso", "Aceptar");
                    return;
                }
                // Lower bound: with a previous reading of 120000, an entry of 119999 is refused
                // and 120000 passes. A digit string too long for Int32 makes Convert.ToInt32
                // throw; that exception falls to the catch block and is logged.
                if (App.COMMON_KM_REGISTRO != null && Convert.ToInt32(KilometrosEntrada_Bind) < App.COMMON_KM_REGISTRO.Kms)
                {
                    await UserDialogs.Instance.AlertAsync("El valor de Kilómetros de entrada no puede ser inferior a " + App.COMMON_KM_REGISTRO.Kms.ToString("N0") + " Kms.", "Aviso", "Aceptar");
                    return;
                }
                int kmEntrada = Convert.ToInt32(KilometrosEntrada_Bind);
                // The limit on the jump is strict: from 120000, an entry of 130000 (a difference
                // of 10000) passes and 130001 is refused.
                if(App.COMMON_KM_REGISTRO != null && kmEntrada - App.COMMON_KM_REGISTRO.Kms > 10000)
                {
                    await UserDialogs.Instance.AlertAsync("Operación no permitida por exceso de kilometraje. Contacte con el Administrador", "Aviso", "Aceptar");
                    return;
                }
                // The loading overlay and the disabled buttons come only after every check passes,
                // so a failed check leaves the form usable.
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Guardando...");
                DisableButtons_Method();
                // Fills the shared App.BRIDGE_AVERIAS.Averia in place; InsertAveria is awaited
                // only after every field has been set.
                App.BRIDGE_AVERIAS.Averia.Id_con = App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id;
                App.BRIDGE_AVERIAS.Averia.Id_veh = App.VehiculoLogadoV2.Id;
                // This lookup works because the picker items were added in list order, so the
                // selected index points at the matching category entry.
                App.BRIDGE_AVERIAS.Averia.Id_cat = App.BRIDGE_AVERIAS.ListaGlobalAveriaCategoria[CategoriaSelectedIndex_Bind].Id;
                // Date and time are two separate strings from two DateTime.Now calls. They use the
                // invariant culture, as day/month/four-digit year and as 24-hour time.
                App.BRIDGE_AVERIAS.Averia.Fecha_entrada = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                App.BRIDGE_AVERIAS.Averia.Hora_entrada = DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                // The description is stored upper-cased, and Estado is set to "1" for every new
                // record.
                App.BRIDGE_AVERIAS.Averia.Averia_descripcion = AveriaDescripcionText_Bind.ToUpper();
                App.BRIDGE_AVERIAS.Averia.Estado = "1";
                App.BRIDGE_AVERIAS.Averia.Km_entrada = kmEntrada;
                await App.BRIDGE_AVERIAS.InsertAveria();
                await UserDialogs.Instance.AlertAsync("La nueva avería ha sido registrada correctamente", "Ok", "Aceptar");
                // Replacing MainPage with a new NavigationPage rooted at MenuPage discards the
                // whole navigation stack instead of popping back.
                Application.Current.MainPage = new NavigationPage(new MenuPage());
                EnableButtons_Method();
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
            catch(Exception exc)
            {
                // Any exception from the checks, the insert or the navigation ends here and is
                // logged with the class and method name.
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + exc.Message, "Error al guardar la nueva avería");
            }
        }
        private void EnableButtons_Method()
        {
            IsEnabledButtonSave_Bind = true;
            IsEnabledButtonCancel_Bind = true;
            IsEnabledButtonFoto_Bind = true;
        }
        private void DisableButtons_Method()
        {
            IsEnabledButtonSave_Bind = false;
            IsEnabledButtonCancel_Bind = false;
            IsEnabledButtonFoto_Bind = false;
        }
        #endregion
    }
}
