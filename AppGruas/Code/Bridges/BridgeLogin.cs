/*
 * Holds the signed-in user's session and the server settings for the chosen environment, and
 * answers which roles and mobile modules that user has. The constructor reads the stored
 * environment key and passes it to SetLoginConfig, which sets serverUri, s3Environment and
 * apiEnvironmentText and writes the key back. LoginFromPreferences fills loginResponse, and every
 * IsRol and IsActiveApp check reads it, so those checks need a completed login first.
 * RefreshStatus then loads the user's vehicle. For each module the checks report active, it asks
 * that module's bridge on App to fetch its data.
 */
using AppGruas.Code.Utils;
using AppGruas.Models;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace AppGruas.Code.Bridges
{
    /// <summary>
    /// Datos de la sesión del usuario, configuración del entorno y comprobación de roles y aplicaciones activas
    /// </summary>
    public class BridgeLogin
    {
        /// <summary>
        /// Assigned from each login call that returns, whether IsOk or not, so it holds the last
        /// server answer rather than the last successful one.
        /// </summary>
        public LoginResponseV2 loginResponse;
        /// <summary>
        /// Filled by RefreshStatus from the vehicle list, matched on the Id_veh of the logged-in
        /// user.
        /// </summary>
        public VehiculoV2 vehiculo;
        /// <summary>
        /// serverUri, s3Environment and apiEnvironmentText are always set together by
        /// SetLoginConfig from one environment key.
        /// </summary>
        public Uri serverUri;
        public string s3Environment;
        public string apiEnvironmentText;
        public static string CONVEYOR_IP_LOCAL;

        /// <summary>
        /// Role codes are searched for as substrings of UsuarioV2.Rol. A match needs the whole
        /// dashed code, so several codes can sit side by side in one Rol string, e.g. -CGR--MEC-
        /// holds both.
        /// </summary>
        private readonly string ROL_ADMINISTRADOR = "-ADM-";
        private readonly string ROL_CONDUCTOR_GRUA = "-CGR-";
        private readonly string ROL_CONDUCTOR_COCHETALLER = "-CCT-";
        private readonly string ROL_MECANICO = "-MEC-";
        private readonly string ROL_OFICINA = "-OFI-";
        private readonly string ROL_EXTERNO_1 = "-EX1-";
        private readonly string ROL_EXTERNO_2 = "-EX2-";
        private readonly string ROL_EXTERNO_3 = "-EX3-";

        /// <summary>
        /// Module codes are searched for the same way in UsuarioV2.App_movil by the IsActiveApp
        /// checks.
        /// </summary>
        public static string APP_AVERIAS = "-AVE-";
        public static string APP_LEGALES = "-LEG-";
        public static string APP_CIRCULARES = "-CIR-";
        public static string APP_EPIS = "-EPI-";
        public static string APP_CUADERNO_INCIDENCIAS = "-INC-";
        public static string APP_PROCEDIMIENTOS = "-PRO-";
        public static string APP_VIDEO_CHECK = "-VIC-";
        /// <summary>
        /// Prepended to the password before it is sent to the login API; the value read from secure
        /// storage is used without it.
        /// </summary>
        public static string PREFIJO_PASSWORD = "APP-GF-";

        public BridgeLogin()
        {
            // The default key applies only when no environment has been stored yet; SetLoginConfig
            // then stores it.
            SetLoginConfig(Preferences.Get("entorno", "@MADRID"));
        } //BridgeLogin

        /// <summary>
        /// Configura la dirección del servidor y el entorno de S3 según el entorno indicado
        /// </summary>
        /// <param name="entorno">Entorno seleccionado</param>
        public void SetLoginConfig(string entorno)
        {
            // Each key maps to one server address, one S3 environment name and one label for
            // display.
            switch (entorno)
            {
                case "@LOCAL":
                    string url = "http://" + Preferences.Get("conveyor", string.Empty);
                    serverUri = new Uri(url);
                    s3Environment = "desa";
                    apiEnvironmentText = "Local " + url;
                    break;
                case "@TEST":
                    serverUri = new Uri("http://203.0.113.10:7090");
                    s3Environment = "test";
                    apiEnvironmentText = "Test";
                    break;
                case "@MADRID":
                    serverUri = new Uri("http://203.0.113.10:8090");
                    s3Environment = "prod";
                    apiEnvironmentText = "Madrid";
                    break;
                case "@ZARAGOZA":
                    serverUri = new Uri("http://203.0.113.10:8091");
                    s3Environment = "zaragoza";
                    apiEnvironmentText = "Zaragoza";
                    break;
                case "@VALENCIA":
                    serverUri = new Uri("http://203.0.113.10:8092");
                    s3Environment = "valencia";
                    apiEnvironmentText = "Valencia";
                    break;
                case "@BARCELONA":
                    serverUri = new Uri("http://203.0.113.10:8093");
                    s3Environment = "barcelona";
                    apiEnvironmentText = "Barcelona";
                    break;
                // Any unknown key, including null or empty, gets the same settings as @MADRID, and
                // the key itself is rewritten so the stored preference becomes @MADRID.
                default:
                    serverUri = new Uri("http://203.0.113.10:8090");
                    s3Environment = "prod";
                    apiEnvironmentText = "Madrid";
                    entorno = "@MADRID";
                    break;
            }
            // Persisting the key here makes the next BridgeLogin constructor pick up the same
            // environment.
            Preferences.Set("entorno", entorno);
        } //SetLoginConfig

        /// <summary>
        /// Intenta iniciar sesión con el usuario y la contraseña guardados en las preferencias
        /// </summary>
        public async Task<bool> TryLoginFromPreferences()
        {
            bool resp = false;

            try
            {
                // The user name comes from plain preferences and the password from SecureStorage.
                // Both must be non-empty or no login call is made and the result stays false.
                // Storage errors are logged and also give false.
                string user = Preferences.Get("user", string.Empty);
                string password = await SecureStorage.GetAsync("password");
                if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(password))
                {
                    resp = await LoginFromPreferences(user, password);
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, string.Empty, true);
            }

            return resp;
        } //TryLoginFromPreferences

        /// <summary>
        /// Inicia sesión y comprueba la versión de la aplicación
        /// </summary>
        public async Task<bool> LoginFromPreferences(string u, string p)
        {
            bool resp = false;

            try
            {
                LoginV2 login = new LoginV2() { Username = u, Password = PREFIJO_PASSWORD + p };
                // A null response makes the IsOk check throw; the catch logs it and the method
                // returns false.
                loginResponse = await App.apiservice.GetLoginV2(login);
                if (loginResponse.IsOk)
                {
                    // Success needs both a valid login and a passing version check. A valid login
                    // with a failing version check returns false after showing the update message.
                    resp = await App.apiservice.VersionCheck();
                    if (!resp)
                    {
                        await MyUtil.ShowErrorAsyncV2("Versión de la aplicación ASIGEST incorrecta, por favor acceda a Play Store y actualice a la última versión", false);
                    }
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, string.Empty, true);
            }

            return resp;
        } //LoginFromPreferences

        /// <summary>
        /// Refresca la información del vehículo y de las aplicaciones activas
        /// </summary>
        public async Task RefreshStatus()
        {
            try
            {
                // The vehicle list is loaded first because GetObjVehiculoV2 looks up the user's
                // Id_veh in it. All fetches share one try, so an exception in one skips every
                // fetch after it.
                await App.CargaLista_VehiculoV2();
                vehiculo = App.GetObjVehiculoV2(App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id_veh);
                if (IsActiveAppAverias())
                {
                    await App.BRIDGE_AVERIAS.GetPendingAverias();
                }
                if (IsActiveAppCirculares())
                {
                    await App.BRIDGE_CIRCULARES.GetPending();
                }
                if (IsActiveAppEpis())
                {
                    await App.BRIDGE_EPIS.GetPending();
                }
                if (IsActiveAppLegalesFirma())
                {
                    await App.BRIDGE_LEGALES_FIRMA.GetPending();
                }
                if (IsActiveAppProcedimientos())
                {
                    await App.BRIDGE_PROCEDIMIENTOS.GetListsFromApi();
                }
                if (IsActiveAppVideoCheck())
                {
                    await App.BRIDGE_VIDEO_CHECK.GetActive();
                }
                if (IsActiveAppCuadernoIncidencias())
                {
                    await App.BRIDGE_CUADERNO.GetListFromApi();
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, "Error al refrescar la información del menú", false);
            }
        } //RefreshStatus

        public bool IsRolAdministrador()
        {
            return loginResponse.UsuarioV2.Rol.Contains(ROL_ADMINISTRADOR);
        }

        public bool IsRolMecanico()
        {
            return loginResponse.UsuarioV2.Rol.Contains(ROL_MECANICO);
        }

        public bool IsRolConductor()
        {
            return loginResponse.UsuarioV2.Rol.Contains(ROL_CONDUCTOR_GRUA) || loginResponse.UsuarioV2.Rol.Contains(ROL_CONDUCTOR_COCHETALLER);
        }

        public bool IsRolConductorGrua()
        {
            return loginResponse.UsuarioV2.Rol.Contains(ROL_CONDUCTOR_GRUA);
        }

        public bool IsRolConductorCocheTaller()
        {
            return loginResponse.UsuarioV2.Rol.Contains(ROL_CONDUCTOR_COCHETALLER);
        }

        public bool IsRolOficina()
        {
            return loginResponse.UsuarioV2.Rol.Contains(ROL_OFICINA);
        }

        public bool IsRolExterno1()
        {
            return loginResponse.UsuarioV2.Rol.Contains(ROL_EXTERNO_1);
        }

        public bool IsRolExterno2()
        {
            return loginResponse.UsuarioV2.Rol.Contains(ROL_EXTERNO_2);
        }

        public bool IsRolExterno3()
        {
            return loginResponse.UsuarioV2.Rol.Contains(ROL_EXTERNO_3);
        }

        /// <summary>
        /// Averías, Legales, EPIs and Procedimientos need their code in App_movil plus a driver or
        /// mechanic role. For example, App_movil -AVE--CIR- with Rol -OFI- gives false here but
        /// true for Circulares, which needs only its code.
        /// </summary>
        public bool IsActiveAppAverias()
        {
            return loginResponse.UsuarioV2.App_movil.Contains(APP_AVERIAS) && (IsRolConductor() || IsRolMecanico());
        }

        public bool IsActiveAppLegalesFirma()
        {
            return loginResponse.UsuarioV2.App_movil.Contains(APP_LEGALES) && (IsRolConductor() || IsRolMecanico());
        }

        public bool IsActiveAppCirculares()
        {
            return loginResponse.UsuarioV2.App_movil.Contains(APP_CIRCULARES);
        }

        public bool IsActiveAppEpis()
        {
            return loginResponse.UsuarioV2.App_movil.Contains(APP_EPIS) && (IsRolConductor() || IsRolMecanico());
        }

        public bool IsActiveAppCuadernoIncidencias()
        {
            return loginResponse.UsuarioV2.App_movil.Contains(APP_CUADERNO_INCIDENCIAS);
        }

        public bool IsActiveAppProcedimientos()
        {
            return loginResponse.UsuarioV2.App_movil.Contains(APP_PROCEDIMIENTOS) && (IsRolConductor() || IsRolMecanico());
        }

        /// <summary>
        /// Also requires a vehicle assigned to the user, an Id_veh greater than zero.
        /// </summary>
        public bool IsActiveAppVideoCheck()
        {
            return loginResponse.UsuarioV2.App_movil.Contains(APP_VIDEO_CHECK) && App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id_veh > 0 && (IsRolConductor() || IsRolMecanico());
        }
    } //class BridgeLogin
} //namespace AppGruas.Code.Bridges
