/*
 * Drives the main menu screen. It decides between an auto-login, a manual login form and the
 * module menu, and it lays the module buttons out in a two-column grid. On start it tries to log
 * in from stored preferences. A successful login or refresh asks the login bridge for fresh
 * status, then sets each button's visibility from whether its module is active and has pending
 * work, then gives each visible button the next grid cell. Module commands disable all buttons,
 * load that module's data through its bridge, store a new view model in GlobalViewModel and push
 * the module page. Login state, failed-attempt counters, the lockout time and the remember flag
 * are kept in Preferences and SecureStorage, so they outlive the process.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Windows.Input;
using Xamarin.Essentials;
using Acr.UserDialogs;
using System.Threading.Tasks;
using AppGruas.Code.Utils;
using CommunityToolkit.Mvvm.Input;
using AppGruas.Pages;
using System.Reflection;
using System.Globalization;
using Newtonsoft.Json;
using AppGruas.Models;
using AppGruas.Code.Bridges;

namespace AppGruas.ViewModels
{
    /// <summary>
    /// Every _Bind property stores into its backing field through BaseViewModel.SetValue. The
    /// methods below change the screen only by assigning these properties, never by touching the
    /// view directly.
    /// </summary>
    public class MenuViewModel : BaseViewModel
    {
        private bool isEnabledAverias;
        private bool isVisibleAverias;
        private string buttonAveriasText;
        private bool isVisibleFrameMenu;
        private string username;
        private string password;
        private bool isEnabledButtonLogin;
        private bool isVisibleFrameLogin;
        private bool isEnabledLegales;
        private bool isVisibleLegales;
        private bool isEnabledCirculares;
        private bool isVisibleCirculares;
        private string buttonCircularesText;
        private bool isEnabledEpis;
        private bool isVisibleEpis;
        private string buttonEpisText;
        private bool isEnabledCuadernoIncidencias;
        private bool isVisibleCuadernoIncidencias;
        private string buttonCuadernoIncidenciasText;
        private bool isEnabledProcedimientos;
        private bool isVisibleProcedimientos;
        private bool isEnabledVideoCheck;
        /// <summary>
        /// This starts false like the other visibility flags, so every module button stays hidden
        /// until RefreshMenuData has computed which ones apply.
        /// </summary>
        private bool isVisibleVideoCheck = false;
        private bool isEnabledRefrescar;
        private string preferencesText;
        private string version;
        private string baseName;
        private bool isToggledPreferences;
        private string switchColorPreferences;
        private bool isConfigMode;

        //Actualización UI
        public int ColAverias_Bind { get { return colAverias; } set { SetValue(ref colAverias, value); } }
        private int colAverias;
        public int RowAverias_Bind { get { return rowAverias; } set { SetValue(ref rowAverias, value); } }
        private int rowAverias;
        public int ColLegales_Bind { get { return colLegales; } set { SetValue(ref colLegales, value); } }
        private int colLegales;
        public int RowLegales_Bind { get { return rowLegales; } set { SetValue(ref rowLegales, value); } }
        private int rowLegales;
        public int ColCirculares_Bind { get { return colCirculares; } set { SetValue(ref colCirculares, value); } }
        private int colCirculares;
        public int RowCirculares_Bind { get { return rowCirculares; } set { SetValue(ref rowCirculares, value); } }
        private int rowCirculares;
        public int ColEpis_Bind { get { return colEpis; } set { SetValue(ref colEpis, value); } }
        private int colEpis;
        public int RowEpis_Bind { get { return rowEpis; } set { SetValue(ref rowEpis, value); } }
        private int rowEpis;
        public int ColCuadernoIncidencias_Bind { get { return colCuadernoIncidencias; } set { SetValue(ref colCuadernoIncidencias, value); } }
        private int colCuadernoIncidencias;
        public int RowCuadernoIncidencias_Bind { get { return rowCuadernoIncidencias; } set { SetValue(ref rowCuadernoIncidencias, value); } }
        private int rowCuadernoIncidencias;
        public int ColProcedimientos_Bind { get { return colProcedimientos; } set { SetValue(ref colProcedimientos, value); } }
        private int colProcedimientos;
        public int RowProcedimientos_Bind { get { return rowProcedimientos; } set { SetValue(ref rowProcedimientos, value); } }
        private int rowProcedimientos;
        public int ColVideoCheck_Bind { get { return colVideoCheck; } set { SetValue(ref colVideoCheck, value); } }
        private int colVideoCheck;
        public int RowVideoCheck_Bind { get { return rowVideoCheck; } set { SetValue(ref rowVideoCheck, value); } }
        private int rowVideoCheck;
        public int ColSalir_Bind { get { return colSalir; } set { SetValue(ref colSalir, value); } }
        private int colSalir;
        public int RowSalir_Bind { get { return rowSalir; } set { SetValue(ref rowSalir, value); } }
        private int rowSalir;
        /// <summary>
        /// These three rows sit below the button grid and are recomputed on each refresh, after the
        /// last button row.
        /// </summary>
        public int RowVersion_Bind { get { return rowVersion; } set { SetValue(ref rowVersion, value); } }
        private int rowVersion;
        public int RowPreferences_Bind { get { return rowPreferences; } set { SetValue(ref rowPreferences, value); } }
        private int rowPreferences;
        public int RowRefrescar_Bind { get { return rowRefrescar; } set { SetValue(ref rowRefrescar, value); } }
        private int rowRefrescar;


        #region Properties
        public bool IsVisibleFrameMenu_Bind { get { return this.isVisibleFrameMenu; } set { SetValue(ref this.isVisibleFrameMenu, value); } }
        public bool IsVisibleFrameLogin_Bind { get { return this.isVisibleFrameLogin; } set { SetValue(ref this.isVisibleFrameLogin, value); } }
        /// <summary>
        /// Username_Bind and Password_Bind hold what the user types in the login frame. Login
        /// uppercases both before sending them, and CambiaEntornoDesdeLogin clears both.
        /// </summary>
        public string Username_Bind { get { return this.username; } set { SetValue(ref this.username, value); } }
        public string Password_Bind { get { return this.password; } set { SetValue(ref this.password, value); } }
        public bool IsEnabledButtonLogin_Bind { get { return this.isEnabledButtonLogin; } set { SetValue(ref this.isEnabledButtonLogin, value); } }
        public bool IsEnabledAverias_Bind { get { return this.isEnabledAverias; } set { SetValue(ref this.isEnabledAverias, value); } }
        public bool IsVisibleAverias_Bind { get { return this.isVisibleAverias; } set { SetValue(ref this.isVisibleAverias, value); } }
        public string ButtonAveriasText_Bind { get { return this.buttonAveriasText; } set { SetValue(ref this.buttonAveriasText, value); } }
        public bool IsEnabledLegales_Bind { get { return this.isEnabledLegales; } set { SetValue(ref this.isEnabledLegales, value); } }
        public bool IsVisibleLegales_Bind { get { return this.isVisibleLegales; } set { SetValue(ref this.isVisibleLegales, value); } }
        public bool IsEnabledCirculares_Bind { get { return this.isEnabledCirculares; } set { SetValue(ref this.isEnabledCirculares, value); } }
        public bool IsVisibleCirculares_Bind { get { return this.isVisibleCirculares; } set { SetValue(ref this.isVisibleCirculares, value); } }
        public string ButtonCircularesText_Bind { get { return this.buttonCircularesText; } set { SetValue(ref this.buttonCircularesText, value); } }
        public bool IsEnabledEpis_Bind { get { return this.isEnabledEpis; } set { SetValue(ref this.isEnabledEpis, value); } }
        public bool IsVisibleEpis_Bind { get { return this.isVisibleEpis; } set { SetValue(ref this.isVisibleEpis, value); } }
        public string ButtonEpisText_Bind { get { return this.buttonEpisText; } set { SetValue(ref this.buttonEpisText, value); } }
        public bool IsEnabledCuadernoIncidencias_Bind { get { return this.isEnabledCuadernoIncidencias; } set { SetValue(ref this.isEnabledCuadernoIncidencias, value); } }
        public bool IsVisibleCuadernoIncidencias_Bind { get { return this.isVisibleCuadernoIncidencias; } set { SetValue(ref this.isVisibleCuadernoIncidencias, value); } }
        public string ButtonCuadernoIncidenciasText_Bind { get { return this.buttonCuadernoIncidenciasText; } set { SetValue(ref this.buttonCuadernoIncidenciasText, value); } }
        public bool IsEnabledProcedimientos_Bind { get { return this.isEnabledProcedimientos; } set { SetValue(ref this.isEnabledProcedimientos, value); } }
        public bool IsVisibleProcedimientos_Bind { get { return this.isVisibleProcedimientos; } set { SetValue(ref this.isVisibleProcedimientos, value); } }
        public bool IsEnabledVideoCheck_Bind { get { return this.isEnabledVideoCheck; } set { SetValue(ref this.isEnabledVideoCheck, value); } }
        public bool IsVisibleVideoCheck_Bind { get { return this.isVisibleVideoCheck; } set { SetValue(ref this.isVisibleVideoCheck, value); } }
        public bool IsEnabledRefrescar_Bind { get { return this.isEnabledRefrescar; } set { SetValue(ref this.isEnabledRefrescar, value); } }
        public string Version_Bind { get { return this.version; } set { SetValue(ref this.version, value); } }
        public string BaseName_Bind { get { return this.baseName; } set { SetValue(ref this.baseName, value); } }
        public string PreferencesText_Bind { get { return this.preferencesText; } set { SetValue(ref this.preferencesText, value); } }
        /// <summary>
        /// Assigning this property, even to its current value, rewrites the stored credentials.
        /// RefreshMenuData assigns it on every refresh from the "remember" preference, so the
        /// stored user and code are refreshed from the current login response each time.
        /// </summary>
        public bool IsToggledPreferences_Bind
        {
            get { return isToggledPreferences; }
            set
            {
                SetValue(ref this.isToggledPreferences, value);
                Preferences.Set("password", null); // the code is kept in SecureStorage, never in plain preferences
                // The on branch reads App.BRIDGE_LOGIN.loginResponse.UsuarioV2, so it may only be
                // turned on after a login response with a user is present.
                if (isToggledPreferences)
                {
                    Preferences.Set("user", App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Username.ToUpper());
                    // The SecureStorage write is discarded rather than awaited, so the setter
                    // returns before the value is stored.
                    _ = SecureStorage.SetAsync("password", App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Codigo_usuario.ToUpper());
                    Preferences.Set("remember", "S");
                    SwitchColorPreferences_Bind = "#7ac585";
                }
                else
                {
                    // Turning the switch off clears the user, removes the stored code and empties
                    // "remember". The next InitializeMenu then has nothing to auto-login with.
                    Preferences.Set("user", string.Empty);
                    SecureStorage.Remove("password");
                    Preferences.Set("remember", string.Empty);
                    SwitchColorPreferences_Bind = "#d9d9d9";
                }
            }
        }

        public string SwitchColorPreferences_Bind { get { return this.switchColorPreferences; } set { SetValue(ref this.switchColorPreferences, value); } }
        #endregion

        #region Constructor

        /// <summary>
        /// Shows the version text at once, then starts InitializeMenu. Because InitializeMenu is
        /// async void, the constructor returns before the auto-login finishes.
        /// </summary>
        public MenuViewModel()
        {
            Version_Bind = MyUtil.GetVersionAndEnvironment();
            InitializeMenu();
        }

        /// <summary>
        /// Picks the first screen: if a valid login response already exists it refreshes the menu.
        /// Otherwise it tries TryLoginFromPreferences and, on failure, shows only the login frame.
        /// </summary>
        private async void InitializeMenu()
        {
            try
            {
                // Both frames are hidden while the outcome is unknown, so neither the login form
                // nor a stale menu shows during auto-login.
                IsVisibleFrameMenu_Bind = false;
                IsVisibleFrameLogin_Bind = false;
                BaseName_Bind = App.BRIDGE_LOGIN.apiEnvironmentText.ToUpper();

                // A response that exists but has IsOk false is treated the same as no response at
                // all, and triggers the auto-login attempt.
                if (App.BRIDGE_LOGIN.loginResponse == null || !App.BRIDGE_LOGIN.loginResponse.IsOk)
                {
                    UserDialogs.Instance.ShowLoading("Intentando Autologin...");
                    bool resultado = await App.BRIDGE_LOGIN.TryLoginFromPreferences();
                    UserDialogs.Instance.HideLoading();
                    // On a failed auto-login the login button is enabled here, because Login
                    // disables it while a request is in flight.
                    if (!resultado)
                    {
                        IsVisibleFrameMenu_Bind = false;
                        IsVisibleFrameLogin_Bind = true;
                        IsEnabledButtonLogin_Bind = true;
                        return;
                    }
                    else {
                        await RefreshMenuData();
                    }
                }
                else { 
                    await RefreshMenuData(); 
                }
            }
            catch (Exception excepcion)
            {
                // Exceptions are only logged with the declaring type and method name. The frames
                // stay as they were when the exception occurred.
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + excepcion.Message, "Error al inicializar el menú");
            }
        }

        #endregion

        #region Commands
        /// <summary>
        /// Each getter builds a new RelayCommand on every read, so the command bound to the view is
        /// whichever instance the binding read.
        /// </summary>
        public ICommand LoginCommand_Bind
        {
            get { return new RelayCommand(Login); }
        }

        public ICommand AveriasCommand_Bind
        {
            get { return new RelayCommand(AveriasMethod); }
        }

        public ICommand LegalesCommand_Bind
        {
            get { return new RelayCommand(LegalesMethod); }
        }

        public ICommand CircularesCommand_Bind
        {
            get { return new RelayCommand(CircularesMethod); }
        }

        public ICommand EpisCommand_Bind
        {
            get { return new RelayCommand(EpisMethod); }
        }

        public ICommand CuadernoIncidenciasCommand_Bind
        {
            get { return new RelayCommand(CuadernoIncidenciasMethod); }
        }

        public ICommand ProcedimientosCommand_Bind
        {
            get { return new RelayCommand(ProcedimientosMethod); }
        }
        public ICommand SalirCommand_Bind
        {
            get { return new RelayCommand(SalirMethod); }
        }

        public ICommand RefrescarCommand_Bind
        {
            get { return new RelayCommand(RefreshMethod); }
        }

        public ICommand VideoCheckCommand_Bind
        {
            get { return new RelayCommand(VideoCheckMethod); }
        }
        #endregion


        #region Methods

        /// <summary>
        /// Rebuilds the whole menu from current server state: it hides the frames, refreshes the
        /// status through the login bridge, recomputes button texts and visibility, lays the grid
        /// out again, enables the buttons, and only then shows the menu frame. Login,
        /// InitializeMenu and the Refrescar command all end here.
        /// </summary>
        public async Task RefreshMenuData()
        {
            try
            {
                IsVisibleFrameMenu_Bind = false;
                IsVisibleFrameLogin_Bind = false;

                UserDialogs.Instance.ShowLoading("Refrescando Información...");
                // Status is refreshed before anything reads the bridges' Pendientes,
                // IsNecesaryToSign, IsNecesary or hasDocuments values, because the visibility
                // rules below depend on them.
                await App.BRIDGE_LOGIN.RefreshStatus();

                PreferencesText_Bind = "Recordar Contraseña de " + App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Username;
                // Assigning this runs the setter's preference writes. With "remember" equal to
                // "S", the current user and code are stored again.
                IsToggledPreferences_Bind = Preferences.Get("remember", string.Empty).Equals("S");

                // The counters are set before the layout, but they do not affect it; only the
                // visibility flags decide grid cells.
                SetButtonAveriasTextMethod(); //Asigna el texto del botón de averías con el número de averías pendientes
                SetButtonCircularesTextMethod(); //Asigna el texto del botón de circulares con el número de circulares pendientes
                SetButtonEpisTextMethod();

                // Each module button needs its module active for the user and also a
                // module-specific condition. For example, Averias also needs a vehicle on the
                // login bridge, and Circulares needs at least one pending item.
                IsVisibleAverias_Bind = App.BRIDGE_LOGIN.IsActiveAppAverias() && (App.BRIDGE_LOGIN.vehiculo != null);
                IsVisibleLegales_Bind = App.BRIDGE_LOGIN.IsActiveAppLegalesFirma() && App.BRIDGE_LEGALES_FIRMA.IsNecesaryToSign;
                IsVisibleCirculares_Bind = App.BRIDGE_LOGIN.IsActiveAppCirculares() && App.BRIDGE_CIRCULARES.Pendientes > 0;
                IsVisibleEpis_Bind = App.BRIDGE_LOGIN.IsActiveAppEpis() && App.BRIDGE_EPIS.Pendientes>0;
                IsVisibleCuadernoIncidencias_Bind = App.BRIDGE_LOGIN.IsActiveAppCuadernoIncidencias() && App.BRIDGE_CUADERNO.Pendientes > 0;
                IsVisibleVideoCheck_Bind = App.BRIDGE_LOGIN.IsActiveAppVideoCheck() && App.BRIDGE_VIDEO_CHECK.IsNecesary;
                IsVisibleProcedimientos_Bind = App.BRIDGE_LOGIN.IsActiveAppProcedimientos() && App.BRIDGE_PROCEDIMIENTOS.hasDocuments;

                // The loop fills a two-column grid left to right and then top to bottom, skipping
                // hidden buttons. Example: with Averias, Circulares and VideoCheck visible,
                // Averias gets (col 0, row 0), Circulares gets (1, 0), VideoCheck gets (0, 1) and
                // Salir gets (1, 1).
                int colActual = 0, rowActual = 0, contador = 0;
                // The position in this list must match the case number in the switch below: 5 is
                // Procedimientos and 7 is CuadernoIncidencias. Reordering one without the other
                // puts buttons in the wrong cells.
                List<bool> visibleButtons = new List<bool> { IsVisibleAverias_Bind, IsVisibleLegales_Bind, IsVisibleCirculares_Bind,
                    IsVisibleEpis_Bind, IsVisibleProcedimientos_Bind,
                    IsVisibleVideoCheck_Bind, IsVisibleCuadernoIncidencias_Bind,
                    true};
                foreach (bool el in visibleButtons)
                {
                    contador++;
                    // contador is 1-based, so case 1 corresponds to the first list element.
                    switch (contador)
                    {
                        case 1:
                            if (el)
                            {
                                ColAverias_Bind = colActual;
                                RowAverias_Bind = rowActual;
                                colActual++;
                                // After the second column the cursor wraps to column 0 of the next
                                // row. Every case below repeats this same step.
                                if (colActual == 2) { colActual = 0; rowActual++; }
                            }
                            break;
                        case 2:
                            if (el)
                            {
                                ColLegales_Bind = colActual;
                                RowLegales_Bind = rowActual;
                                colActual++;
                                if (colActual == 2) { colActual = 0; rowActual++; }
                            }
                            break;
                        case 3:
                            if (el)
                            {
                                ColCirculares_Bind = colActual;
                                RowCirculares_Bind = rowActual;
                                colActual++;
                                if (colActual == 2) { colActual = 0; rowActual++; }
                            }
                            break;
                        case 4:
                            if (el)
                            {
                                ColEpis_Bind = colActual;
                                RowEpis_Bind = rowActual;
                                colActual++;
                                if (colActual == 2) { colActual = 0; rowActual++; }
                            }
                            break;
                        case 5:
                            if (el)
                            {
                                ColProcedimientos_Bind = colActual;
                                RowProcedimientos_Bind = rowActual;
                                colActual++;
                                if (colActual == 2) { colActual = 0; rowActual++; }
                            }
                            break;
                        case 6:
                            if (el)
                            {
                                ColVideoCheck_Bind = colActual;
                                RowVideoCheck_Bind = rowActual;
                                colActual++;
                                if (colActual == 2) { colActual = 0; rowActual++; }
                            }
                            break;
                        case 7:
                            if (el)
                            {
                                ColCuadernoIncidencias_Bind = colActual;
                                RowCuadernoIncidencias_Bind = rowActual;
                                colActual++;
                                if (colActual == 2) { colActual = 0; rowActual++; }
                            }
                            break;
                        // The last element is the constant true, so Salir always receives a cell
                        // and is always placed after every other visible button.
                        case 8:
                            if (el)
                            {
                                ColSalir_Bind = colActual;
                                RowSalir_Bind = rowActual;
                                colActual++;
                                if (colActual == 2) { colActual = 0; rowActual++; }
                            }
                            break;
                    }  
                }

                // The extra row depends on how many buttons were placed. With an odd count such as
                // Salir alone (0, 0), rowActual is still 0, so Version goes in row 1. With an even
                // count, the wrap has already moved rowActual forward. In the example above it is
                // 2, so Version goes in row 3 and row 2 stays empty.
                rowActual++;
                RowVersion_Bind = rowActual;

                rowActual++;
                RowPreferences_Bind = rowActual;

                rowActual++;
                RowRefrescar_Bind = rowActual;

                // Buttons are enabled and the frame is shown only after the layout is complete, so
                // the user never sees half-positioned buttons.
                EnableButtonsMethod();
                IsVisibleFrameMenu_Bind = true;
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception excepcion)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + excepcion.Message, "Error al refrescar los datos del menú");
            }
        }

        /// <summary>
        /// This async void wrapper lets the parameterless RelayCommand start the Task-returning
        /// refresh.
        /// </summary>
        private async void RefreshMethod()
        {
            await RefreshMenuData();
        }

        /// <summary>
        /// Handles the login button. In order, it checks the lockout, the empty user, the special
        /// environment names and config mode, then the empty password. Only after all of these does
        /// it call the API, count failures or reset them, and refresh the menu on success.
        /// </summary>
        private async void Login()
        {
            try
            {
                // The lockout time is stored as text in preferences, so it survives restarts. An
                // empty value means not locked.
                string blockedUntil = Preferences.Get("login-locked-until", string.Empty);
                if (!string.IsNullOrEmpty(blockedUntil))
                {
                    var culture = new System.Globalization.CultureInfo("es-ES");
                    // The lockout text is written as "dd/MM/yyyy HH:mm:ss", which the es-ES
                    // culture reads day first. Both sides must keep the same day/month order.
                    DateTime fechaBloqueo = DateTime.Parse(blockedUntil, culture);
                    // A comparison result of 0 or more means the lockout instant is now or later.
                    // The terminal stays blocked up to and including that exact second.
                    if (DateTime.Compare(fechaBloqueo, DateTime.Now) >= 0)
                    {
                        await MyUtil.ShowErrorAsyncV2("Este terminal se encuentra bloqueado por sobrepasar el número máximo de intentos al introducir las credenciales."); return;
                    }
                }

                if (string.IsNullOrEmpty(Username_Bind))
                {
                    await UserDialogs.Instance.AlertAsync("Introduzca Usuario", "Aviso", "Aceptar");
                    return;
                }

                // These five names switch the API environment instead of logging in, and return
                // without checking a password. The check uses the trimmed, uppercased entry, so
                // "@madrid " matches too.
                string user = Username_Bind.ToUpper().Trim();
                if (user.Equals("@TEST") || user.Equals("@MADRID") || user.Equals("@ZARAGOZA") || user.Equals("@VALENCIA")|| user.Equals("@BARCELONA"))
                {
                    await CambiaEntornoDesdeLogin(user); return;
                }
                else if (user.Equals("@LOCAL"))
                {
                    // "@LOCAL" first fills the user field with the saved "conveyor" value for
                    // editing. The following Login press stores whatever is in the field.
                    Username_Bind = Preferences.Get("conveyor", string.Empty);
                    isConfigMode = true;
                    return;
                }

                // In config mode the user field holds the "conveyor" value, not a user name. It is
                // saved, the flag is cleared, and the environment switches to "@LOCAL".
                if (isConfigMode)
                {
                    Preferences.Set("conveyor", Username_Bind);
                    isConfigMode = false;
                    await CambiaEntornoDesdeLogin("@LOCAL"); return;
                }

                if (string.IsNullOrEmpty(Password_Bind))
                {
                    await UserDialogs.Instance.AlertAsync("Introduzca Contraseña", "Aviso", "Aceptar");
                    return;
                }

                // The button stays disabled during the API call to prevent a second concurrent
                // login. Each early return below re-enables it, except the successful path, which
                // ends in RefreshMenuData.
                IsEnabledButtonLogin_Bind = false;

                // Both values are uppercased. The password is sent with
                // BridgeLogin.PREFIJO_PASSWORD in front of it.
                LoginV2 pageLoginV2 = new LoginV2
                {
                    Username = Username_Bind.ToUpper(),
                    Password = BridgeLogin.PREFIJO_PASSWORD + Password_Bind.ToUpper(),
                };
                UserDialogs.Instance.ShowLoading("Comprobando Credenciales...");
                App.BRIDGE_LOGIN.loginResponse = await App.apiservice.GetLoginV2(pageLoginV2);
                UserDialogs.Instance.HideLoading();

                // A null response counts as a connection failure. It does not increase the
                // failed-attempt counter.
                if (App.BRIDGE_LOGIN.loginResponse == null)
                {
                    IsEnabledButtonLogin_Bind = true;
                    await UserDialogs.Instance.AlertAsync("No se ha podido realizar la conexión", "Error", "Aceptar");
                    return;
                }

                // A response without a token counts as wrong credentials. The password field is
                // cleared and one failed attempt is recorded.
                if (string.IsNullOrEmpty(App.BRIDGE_LOGIN.loginResponse.Token))
                {
                    await UserDialogs.Instance.AlertAsync("Usuario o contraseña incorrecta", "Aviso", "Aceptar");
                    Password_Bind = string.Empty; 

                    // The counter is persisted. Example: the third wrong attempt at 10:00:00 makes
                    // intentos 3 and locks until 10:15:00. The counter is reset only by a
                    // successful login, so after the lock expires the next failure makes it 4 and
                    // locks again at once.
                    int intentos = Convert.ToInt32(Preferences.Get("login-intentos", "0")) + 1;
                    Preferences.Set("login-intentos", intentos.ToString());

                    if (intentos >= 3)
                    {
                        DateTime fechaBloqueo = DateTime.Now.AddMinutes(15);
                        Preferences.Set("login-locked-until", fechaBloqueo.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                        await MyUtil.ShowErrorAsyncV2("Este terminal se ha bloqueado por sobrepasar el número máximo de intentos al introducir las credenciales.");
                    } 
                    else
                    {
                        Preferences.Set("login-locked-until", string.Empty);
                    }

                    IsEnabledButtonLogin_Bind = true;
                    return;
                }

                //Se comprueba que la versión sea válida
                bool isVersionOk = await App.apiservice.VersionCheck();
                // A failed version check only shows the message; execution continues, and the
                // login completes.
                if (!isVersionOk){
                    await MyUtil.ShowErrorAsyncV2("Versión de la aplicación ASIGEST incorrecta, por favor acceda a Play Store y actualice a la última versión");
                }

                // A successful login clears both the attempt counter and any lockout time before
                // the menu is built.
                Preferences.Set("login-intentos", "0");
                Preferences.Set("login-locked-until", string.Empty);
                await RefreshMenuData();
            }
            catch (Exception excepcion)
            {
                await MyUtil.ShowErrorAsyncV2("Error al intentar el login. Exception: " + excepcion.Message);
            }

        }

        /// <summary>
        /// Switches the API environment through the login bridge, clears both credential fields,
        /// and updates the version and base texts so the screen shows the new environment before
        /// the user retries.
        /// </summary>
        private async Task CambiaEntornoDesdeLogin(string entorno)
        {
            App.BRIDGE_LOGIN.SetLoginConfig(entorno);
            Username_Bind = string.Empty;
            Password_Bind = string.Empty;
            Version_Bind = MyUtil.GetVersionAndEnvironment();
            BaseName_Bind = App.BRIDGE_LOGIN.apiEnvironmentText.ToUpper();
            await UserDialogs.Instance.AlertAsync("Base cambiada a " + App.BRIDGE_LOGIN.apiEnvironmentText.ToUpper(), "Aviso", "Aceptar");
        }

        /// <summary>
        /// Enables every module button and Refrescar, and sets isMenu on the background service
        /// bridge to true. DisableButtonsMethod is its exact counterpart, so isMenu follows whether
        /// the menu buttons are usable.
        /// </summary>
        private void EnableButtonsMethod()
        {
            IsEnabledAverias_Bind = true;
            IsEnabledLegales_Bind = true;
            IsEnabledCirculares_Bind = true;
            IsEnabledEpis_Bind = true;
            IsEnabledCuadernoIncidencias_Bind = true;
            IsEnabledProcedimientos_Bind = true;
            IsEnabledVideoCheck_Bind = true;
            IsEnabledRefrescar_Bind = true;
            App.BRIDGE_BACKGROUND_SRV.isMenu = true;
        }

        private void DisableButtonsMethod()
        {
            IsEnabledAverias_Bind = false;
            IsEnabledLegales_Bind = false;
            IsEnabledCirculares_Bind = false;
            IsEnabledEpis_Bind = false;
            IsEnabledCuadernoIncidencias_Bind = false;
            IsEnabledProcedimientos_Bind = false;
            IsEnabledVideoCheck_Bind = false;
            IsEnabledRefrescar_Bind = false;
            App.BRIDGE_BACKGROUND_SRV.isMenu = false;
        }
        
        /// <summary>
        /// Every module command follows the same order: show the loading dialog, disable the
        /// buttons, load the module list through its bridge, put a fresh view model in
        /// GlobalViewModel, push the page, then re-enable the buttons. The view model is created
        /// before the page, so the page can find it.
        /// </summary>
        private async void AveriasMethod()
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Espere...");
                DisableButtonsMethod();

                await App.BRIDGE_AVERIAS.GetListPendingAveriasFromApi();
                GlobalViewModel.GetInstance().AveriasVM = new AveriasViewModel();
                // PushAsync completes once the page is shown, not when it is closed. The menu
                // buttons are therefore enabled again while the module page is on top.
                await Application.Current.MainPage.Navigation.PushAsync(new AveriasPage());

                EnableButtonsMethod();
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception excepcion)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + excepcion.Message, "Error al acceder a la pantalla de averías");
            }
        }

        /// <summary>
        /// The page opens only when the video-check bridge returns an active item.
        /// </summary>
        private async void VideoCheckMethod()
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Espere...");
                DisableButtonsMethod();

                VideoCheckVehiculo dataResponse = await App.BRIDGE_VIDEO_CHECK.GetActive();
                if (dataResponse != null)
                {
                    GlobalViewModel.GetInstance().VideoCheckVM = new VideoCheckViewModel();
                    await Application.Current.MainPage.Navigation.PushAsync(new VideoCheckPage());
                }
                else
                {
                    // With no active item the button is just hidden. The grid is not recomputed,
                    // so the other buttons keep their cells until the next refresh.
                    IsVisibleVideoCheck_Bind = false;
                }

                EnableButtonsMethod();

                UserDialogs.Instance.HideLoading();
            }
            catch (Exception excepcion)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + excepcion.Message, "Error al acceder a la pantalla de Video Revisiones");
            }
        }

        /// <summary>
        /// Unlike the other commands, this one checks IsNecesaryToSign before showing the loading
        /// dialog. On the early return it re-enables the buttons it disabled.
        /// </summary>
        private async void LegalesMethod()
        {
            try
            {
                DisableButtonsMethod();

                if (!App.BRIDGE_LEGALES_FIRMA.IsNecesaryToSign)
                {
                    await UserDialogs.Instance.AlertAsync("No hay ninguna firma pendiente", "Aviso", "Aceptar");
                    EnableButtonsMethod();
                    return;
                }

                UserDialogs.Instance.ShowLoading("Espere...");
                await Application.Current.MainPage.Navigation.PushAsync(new LegalesFirmaPage());

                EnableButtonsMethod();
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception excepcion)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + excepcion.Message, "Error al acceder a la pantalla de firmas de riesgos laborales");
            }
        }

        /// <summary>
        /// Loads the pending circulars, then opens the circulars page with a
        /// LegalesCircularEnvioViewModel stored under that name in GlobalViewModel.
        /// </summary>
        private async void CircularesMethod()
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Espere...");
                DisableButtonsMethod();

                await App.BRIDGE_CIRCULARES.GetListCircularEnvioFromApi();
                GlobalViewModel.GetInstance().LegalesCircularEnvioVM = new LegalesCircularEnvioViewModel();
                await Application.Current.MainPage.Navigation.PushAsync(new CircularesPage());

                EnableButtonsMethod();
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception excepcion)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + excepcion.Message, "Error al acceder a la pantalla de circulares");
            }
        }

        /// <summary>
        /// Public, unlike most module commands. It follows the shared order with the EPIs bridge
        /// and EpisViewModel.
        /// </summary>
        public async void EpisMethod()
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Espere...");
                DisableButtonsMethod();

                await App.BRIDGE_EPIS.GetListFromApi();
                GlobalViewModel.GetInstance().EpisVM = new EpisViewModel();
                await Application.Current.MainPage.Navigation.PushAsync(new EpisPage());

                EnableButtonsMethod();
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception excepcion)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + excepcion.Message, "Error al acceder a la pantalla de epis");
            }
        }

        /// <summary>
        /// Follows the shared order with the notebook bridge, CuadernoViewModel and CuadernoPage.
        /// </summary>
        public async void CuadernoIncidenciasMethod()
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Espere...");
                DisableButtonsMethod();

                await App.BRIDGE_CUADERNO.GetListFromApi();
                GlobalViewModel.GetInstance().CuadernoVM = new CuadernoViewModel();
                await Application.Current.MainPage.Navigation.PushAsync(new CuadernoPage());

                EnableButtonsMethod();
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception excepcion)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + excepcion.Message, "Error al acceder a la pantalla de incidencias");
            }
        }

        /// <summary>
        /// GetListsFromApi loads the procedures data before ProcedimientosViewModel is created, in
        /// the same order as the other modules.
        /// </summary>
        private async void ProcedimientosMethod()
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Espere...");
                DisableButtonsMethod();

                await App.BRIDGE_PROCEDIMIENTOS.GetListsFromApi();
                GlobalViewModel.GetInstance().ProcedimientosVM = new ProcedimientosViewModel();
                await Application.Current.MainPage.Navigation.PushAsync(new ProcedimientosPage());

                EnableButtonsMethod();
                UserDialogs.Instance.HideLoading();

            }
            catch (Exception excepcion)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + excepcion.Message, "Error al acceder a la pantalla de procedimientos");
            }
        }

        /// <summary>
        /// After the user confirms, the Android process is ended directly through
        /// Android.OS.Process.
        /// </summary>
        private async void SalirMethod()
        {
            if (await UserDialogs.Instance.ConfirmAsync("¿ Desea cerrar la aplicación ?", "Confirmación", "Sí", "No"))
            {
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            }
        }

        /// <summary>
        /// Each of the three text methods writes a pending-count suffix only when its module is
        /// active. For example, 3 pending gives " (3)", and 0 gives an empty string. When the
        /// module is inactive, the previous text is left unchanged.
        /// </summary>
        private void SetButtonAveriasTextMethod()
        {
            if (App.BRIDGE_LOGIN.IsActiveAppAverias())
            {
                if (App.BRIDGE_AVERIAS.Pendientes > 0)
                {
                    ButtonAveriasText_Bind = " (" + App.BRIDGE_AVERIAS.Pendientes.ToString() + ")";
                }
                else
                {
                    ButtonAveriasText_Bind = string.Empty;
                }
            }
        }

        /// <summary>
        /// Same rule as for averías, using the circulars bridge's Pendientes.
        /// </summary>
        private void SetButtonCircularesTextMethod()
        {
            if (App.BRIDGE_LOGIN.IsActiveAppCirculares())
            {
                if (App.BRIDGE_CIRCULARES.Pendientes > 0)
                {
                    ButtonCircularesText_Bind = " (" + App.BRIDGE_CIRCULARES.Pendientes.ToString() + ")";
                }
                else
                {
                    ButtonCircularesText_Bind = string.Empty;
                }
            }
        }

        /// <summary>
        /// Same rule, using the EPIs bridge's Pendientes.
        /// </summary>
        private void SetButtonEpisTextMethod()
        {
            if (App.BRIDGE_LOGIN.IsActiveAppEpis())
            {
                if (App.BRIDGE_EPIS.Pendientes > 0)
                {
                    ButtonEpisText_Bind = " (" + App.BRIDGE_EPIS.Pendientes.ToString() + ")";
                }
                else
                {
                    ButtonEpisText_Bind = string.Empty;
                }
            }
        }
        #endregion
    }
}
