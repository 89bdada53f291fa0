/*
 * Xamarin.Forms application class that holds process-wide static state and the helpers that fill
 * it from the API. The static state covers the API client, credentials, bridge objects, the logged
 * vehicle, the shared vehicle list and the last km record. The constructor registers the menu view
 * model and then shows MenuPage inside a NavigationPage. Get_LISTA_GET_V2 and Get_LISTA_POST_V2
 * wrap ApiService list calls, cast Result to List<T> on success, and otherwise log through
 * MyUtil.SaveLogAsyncV2 and return null. CargaLista_VehiculoV2 uses the POST helper to refresh
 * ListCOM_VEHICULOS, which GetObjVehiculoV2 then searches. Carga_COM_KMREG needs VehiculoLogadoV2
 * to be assigned first.
 */
using AppGruas.Code.Bridges;
using AppGruas.Code.Services;
using AppGruas.Code.Utils;
using AppGruas.Models;
using AppGruas.Models.Request;
using AppGruas.Pages;
using AppGruas.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppGruas
{
    public partial class App : Application
    {
        #region "VARIABLES"
        /// <summary>
        /// Single client shared by every helper below and reachable from any page through App.
        /// </summary>
        public static ApiService apiservice = new ApiService();

        /// <summary>
        /// Kept in memory for the process lifetime; no method in this class reads these three
        /// fields.
        /// </summary>
        public static string username = string.Empty;
        public static string password = string.Empty;
        public static bool savePreferences = false;

        /// <summary>
        /// Each bridge is created once, at type initialization, and shared through these static
        /// fields.
        /// </summary>
        public static BridgeLogin BRIDGE_LOGIN = new BridgeLogin();
        public static BridgeAverias BRIDGE_AVERIAS = new BridgeAverias();
        public static BridgeLegalesFirma BRIDGE_LEGALES_FIRMA = new BridgeLegalesFirma();
        public static BridgeEpis BRIDGE_EPIS = new BridgeEpis();
        public static BridgeCuaderno BRIDGE_CUADERNO = new BridgeCuaderno();
        public static BridgeBackgroundSrv BRIDGE_BACKGROUND_SRV = new BridgeBackgroundSrv();
        public static BridgeProcedimientos BRIDGE_PROCEDIMIENTOS = new BridgeProcedimientos();
        public static BridgeCirculares BRIDGE_CIRCULARES = new BridgeCirculares();
        public static BridgeVideoCheck BRIDGE_VIDEO_CHECK = new BridgeVideoCheck();

        public static string TARGET_VEHICLE_PAGE = string.Empty;

        /// <summary>
        /// Carga_COM_KMREG dereferences this field, so it must be assigned before that call; if it
        /// is null, the exception is caught and logged.
        /// </summary>
        public static VehiculoV2 VehiculoLogadoV2 = null;//VEHICULO LOGADO
        /// <summary>
        /// Stays null until CargaLista_VehiculoV2 succeeds; GetObjVehiculoV2 calls Where on it
        /// unguarded, so it throws if used before loading.
        /// </summary>
        public static List<VehiculoV2> ListCOM_VEHICULOS = null;//COMMON-LISTADO DE VEHICULOS (ACTUALIZABLE)
        /// <summary>
        /// Null when no registry exists or the last successful load returned no rows.
        /// </summary>
        public static KmRegistroV2 COMMON_KM_REGISTRO = null;//COMMON - VOLCADO DEL ULTIMO REGISTRO DE KM REALIZADO (ACTUALIZABLE)
        #endregion "VARIABLES"

        #region "CONSTRUCTOR"
        public App()
        {
            InitializeComponent();
            
            // The menu view model is set on the global singleton before MainPage is built.
            GlobalViewModel.GetInstance().MenuVM = new MenuViewModel();

            // Página que debe cargar
            MainPage = new NavigationPage(new MenuPage());
        }
        #endregion "CONSTRUCTOR"

        #region "METODOS GET V2"

        /// <summary>
        /// Recoge los datos del método Get formando una lista del modelo indicado
        /// </summary>
        public static async Task<List<T>> Get_LISTA_GET_V2<T>(string controller)
        {
            // Null signals failure of any kind, so callers must null-check; an empty list means
            // success with no rows.
            List<T> resp = null;
            try
            {
                ResponseV2 response = await apiservice.GetLstV2<T>(controller);
                if (response.IsSuccess)
                {
                    // If Result is not a List<T>, the cast throws, and the catch below logs it and
                    // returns null.
                    resp = (List<T>)response.Result;
                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\n" + "Message: " + response.Message, "Error al listado get", false);
                }
            }
            catch (Exception e)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\n" + "Excepcion: " + e.Message, "Error al listado get", false);
            }
            return resp;
        }

        /// <summary>
        /// Recoge los datos de la tabla de vehiculos en la lista COMMON
        /// </summary>
        public static async Task CargaLista_VehiculoV2()
        {
            try
            {
                VehiculoV2Request vhrModel = new VehiculoV2Request();
                vhrModel.Vehiculo.Anulado = 2;
                vhrModel.OrderBy = "NUMERO"; //Ordenado

                List<VehiculoV2> vhModelList = await Get_LISTA_POST_V2<VehiculoV2>("vehiculo/v2/list", vhrModel);

                // On failure the previous list is kept, so callers may keep seeing older vehicle
                // data.
                if (vhModelList != null)
                {
                    ListCOM_VEHICULOS = vhModelList;
                }
            }
            catch (Exception e)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\n" + "Excepcion: " + e.Message, "Error al cargar la tabla de Vehículos", false);
            }
        }

        /// <summary>
        /// Obtiene un objeto de Vehiculo de la lista COMMON por su id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static VehiculoV2 GetObjVehiculoV2(long id)
        {
            VehiculoV2 objReturn = null;
            // With duplicate ids the first match wins: for ids 3, 5, 5 and id 5, the first 5 is
            // returned; with no match the result is null.
            IEnumerable<VehiculoV2> vhEnum = ListCOM_VEHICULOS.Where(x => x.Id == id);
            if (vhEnum.Count() > 0)
            {
                objReturn = vhEnum.First();
            }
            return objReturn;
        }

        #endregion "METODOS GET V2"

        #region "METODOS POST V2"

        /// <summary>
        /// Recoge los datos del método Post formando una lista del modelo indicado
        /// </summary>
        public static async Task<List<T>> Get_LISTA_POST_V2<T>(string controller, object objRequest)
        {
            List<T> resp = null;
            try
            {
                // ApiService takes the request body first and the controller second, the reverse
                // of this method's parameters.
                ResponseV2 response = await apiservice.PostLstV2<T>(objRequest, controller);
                if (response.IsSuccess)
                {
                    resp = (List<T>)response.Result;
                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\n" + "Message: " + response.Message, "Error al obtener listado post", false);
                }
            }
            catch (Exception e)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\n" + "Excepcion: " + e.Message, "Error al obtener listado post", false);
            }
            return resp;
        }

        #endregion "METODOS POST V2"

        public static async Task Carga_COM_KMREG()
        {
            try
            {
                // The vehicle id travels in the query string, so Id 42 requests
                // "km-registro/v2/list?id=42".
                ResponseV2 response = await apiservice.GetLstV2<KmRegistroV2>("km-registro/v2/list?id=" + VehiculoLogadoV2.Id.ToString());
                if (!response.IsSuccess)
                {
                    await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\n" + "Message: " + response.Message, "Error al obtener los Km del vehículo", false);
                    // Returning here leaves the earlier COMMON_KM_REGISTRO untouched, unlike a
                    // successful but empty load.
                    return;
                }
                // Cleared before reading so that a null or empty result leaves no record from an
                // earlier vehicle.
                COMMON_KM_REGISTRO = null;
                List<KmRegistroV2> kmModelList = (List<KmRegistroV2>)response.Result;
                if (kmModelList != null)
                {
                    if (kmModelList.Count > 0)
                    {
                        // Only the first row is kept; which record that is depends on the order
                        // the server returns.
                        COMMON_KM_REGISTRO = kmModelList[0];
                    }
                }
            }
            catch (Exception e)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\n" + "Excepcion: " + e.Message, "Error al obtener los Km del vehículo", false);
            }
        }
    }
}
