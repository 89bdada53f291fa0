/*
 * Keeps the breakdown ("avería") state for the logged-in user and moves it to and from the remote
 * API through App.apiservice and App.Get_LISTA_POST_V2. Public fields carry data between calls:
 * the current record, its photos, a category, the cached lists and a pending count. Screens read
 * these fields after awaiting the methods. The async methods catch their own exceptions and log
 * them through MyUtil.SaveLogAsyncV2 instead of throwing. Insert and finalize refresh the pending
 * list and then call Destroy, so Initialize must run again before another record is built.
 */
using AppGruas.Code.Utils;
using AppGruas.Models;
using AppGruas.Models.Request;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace AppGruas.Code.Bridges
{
    public class BridgeAverias
    {
        #region Atributos
        /// <summary>
        /// The record being created, finalized or shown. Initialize sets it, GetObjAveriaFromApi
        /// and GetObjAveriaFromList overwrite it, and Destroy nulls it.
        /// </summary>
        public AveriaV2 Averia;
        /// <summary>
        /// Photos for the record being created. InsertAveria posts them only when at least one of
        /// ConductorFoto1 to ConductorFoto4 is set.
        /// </summary>
        public AveriaFotoV2 AveriaFoto;
        /// <summary>
        /// Set only by GetObjAveriaCategoriaFromApi. Initialize and Destroy leave it untouched.
        /// </summary>
        public AveriaCategoriaV2 AveriaCategoria;

        // Variables globales
        public List<AveriaV2> ListaAverias;
        /// <summary>
        /// Filled by GetListAveriaCategoriaFromApi. It must be loaded before
        /// GetObjAveriaCategoriaFromList runs, because querying a null source throws.
        /// </summary>
        public List<AveriaCategoriaV2> ListaGlobalAveriaCategoria;
        /// <summary>
        /// Written both by GetPendingAverias (a server count) and by GetListPendingAveriasFromApi
        /// (a list size), so it holds whichever of the two ran last.
        /// </summary>
        public int Pendientes = 0;

        #endregion

        #region Constructor
        public BridgeAverias()
        {
            // Starts with empty Averia and AveriaFoto objects so a form can fill them right away.
            Initialize();
        }
        #endregion

        #region Obtener datos de la API
        public async Task GetPendingAverias()
        {
            try
            {
                // The user id comes from App.BRIDGE_LOGIN, so login must have completed before
                // this call.
                ResponseV2 response = await App.apiservice.GetObjV2<int>($"averia/v2/count-pending?id=" + App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id.ToString());
                if (response.IsSuccess)
                {
                    // Result is parsed through its string form, so a boxed 5 becomes "5" and then
                    // 5. A non-numeric result throws, is logged below, and Pendientes keeps its
                    // old value.
                    Pendientes = int.Parse(response.Result.ToString());
                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nMessage: " + response.Message, "Error al obtener las averías pendientes", false);
                }
            }
            catch (Exception e)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + e.Message, "Error al obtener las averías pendientes", false);
            }
        }

        public void Initialize()
        {
            Averia = new AveriaV2();
            AveriaFoto = new AveriaFotoV2();
        }

        /// <summary>
        /// Only the record and its photos are cleared. Lists, counts and AveriaCategoria survive,
        /// and any use of Averia or AveriaFoto afterwards needs Initialize first.
        /// </summary>
        public void Destroy()
        {
            Averia = null;
            AveriaFoto = null;
        }

        public async Task GetListPendingAveriasFromApi()
        {
            try
            {
                AveriaV2Request request = new AveriaV2Request();
                // Filters on the logged-in user's records with Estado "3", ordered by ID. This
                // filtered list is what Pendientes counts.
                request.Averia.Id_con = App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id;
                request.Averia.Estado = "3";
                request.OrderBy = "ID";

                ListaAverias = await App.Get_LISTA_POST_V2<AveriaV2>("averia/v2/list-with-revision", request);
                // If the list call returns null, Count throws. ListaAverias is then left null, the
                // exception is logged, and Pendientes is unchanged.
                Pendientes = ListaAverias.Count;
            }
            catch (Exception e)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + e.Message, "Error al obtener la lista de averías", false);
            }
        }

        /// <summary>
        /// Returns this user's records for vehicle id_veh opened today, newest first.
        /// </summary>
        public async Task<List<AveriaV2>> GetListAveriasOpenTodayFromApi(int id_veh)
        {
            List<AveriaV2> resp = null;
            try
            {
                AveriaV2Request request = new AveriaV2Request();
                request.Averia.Id_con = App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id;
                request.Averia.Id_veh = id_veh;
                request.OrderBy = "ID DESC";
                // Both bounds are the same device-local day, so only today's entries match. The
                // invariant culture keeps the '/' whatever the device's culture.
                request.Fecha_entrada1 = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                request.Fecha_entrada2 = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

                resp = await App.Get_LISTA_POST_V2<AveriaV2>("averia/v2/list", request);
            }
            catch (Exception e)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + e.Message, "Error al obtener la lista de averías", false);
            }
            // Null when the call threw, so callers must check for null before using the list.
            return resp;
        }

        public async Task<bool> GetObjAveriaFromApi(long id)
        {
            bool resp = false;
            // Cleared before the request, so a failed fetch leaves null here rather than a
            // previously loaded record.
            Averia = null;

            try
            {
                ResponseV2 response = await App.apiservice.GetObjV2<AveriaV2>($"averia/v2/by-id?id=" + id.ToString());
                if (response.IsSuccess)
                {
                    // The cast expects GetObjV2<AveriaV2> to have put an AveriaV2 in Result.
                    // Anything else throws, is logged, and the method returns false with Averia
                    // still null.
                    Averia = (AveriaV2)response.Result;
                    resp = true;
                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nMessage: " + response.Message, "Error al obtener la avería con id " + id.ToString(), false);
                }
            }
            catch (Exception e)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + e.Message, "Error al obtener la avería con id " + id.ToString(), false);
            }
            return resp;
        }

        /// <summary>
        /// Searches the cached ListaAverias without calling the API. Averia ends null when no id
        /// matches, and ListaAverias must already be loaded.
        /// </summary>
        public void GetObjAveriaFromList(long id)
        {
            Averia = null;
            var query = from x in ListaAverias where x.Id == id select x;

            if (query.Count() > 0)
            {
                // When ids repeat, the first match in list order wins.
                Averia = query.First();
            }
        }

        public async Task InsertAveria()
        {
            try
            {
                // Posts the current Averia. The server's Result is read below as the new record's
                // id.
                ResponseV2 response = await App.apiservice.PostObjV2<Int32>(Averia, $"averia/v2/insert");
                if (response.IsSuccess)
                {
                    if (AveriaFoto.ConductorFoto1 != null || AveriaFoto.ConductorFoto2 != null || AveriaFoto.ConductorFoto3 != null || AveriaFoto.ConductorFoto4 != null)
                    {
                        try
                        {
                            // If the id cannot be parsed, the error is logged and the photo row is
                            // still posted with whatever Id_ave already held.
                            AveriaFoto.Id_ave = int.Parse(response.Result.ToString());
                        }
                        catch (Exception e)
                        {
                            await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + e.Message, "Error al obtener el id de la nueva avería", false);
                        }

                        ResponseV2 response2 = await App.apiservice.PostObjV2<Int32>(AveriaFoto, $"averia-foto/v2/insert");
                        if (!response2.IsSuccess)
                        {
                            // The record itself was saved at this point; only the photo row
                            // failed.
                            await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nMessage: " + response2.Message, "Se ha creado la nueva avería pero no se han podido guardar las fotos", true);
                        }

                    }

                    // Reloads the list so ListaAverias and Pendientes include the new record.
                    await GetListPendingAveriasFromApi();

                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nMessage: " + response.Message, "Error al crear nueva avería", false);
                }

                // Runs after both a successful and a rejected insert. If an exception was thrown,
                // it is skipped and Averia keeps the entered data.
                Destroy();
            }
            catch (Exception e)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + e.Message, "Error al crear nueva avería", false);
            }
        }

        public async Task FinalizarAveria()
        {
            try
            {
                // Sends the current Averia with PUT. The refresh and Destroy below run even when
                // the server rejects it.
                ResponseV2 response = await App.apiservice.PutV2<AveriaV2>(Averia, $"averia/v2/finalizar");
                if (!response.IsSuccess)
                {
                    await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nMessage: " + response.Message, "Error al finalizar la avería", false);
                }

                await GetListPendingAveriasFromApi();
                Destroy();
            }
            catch (Exception e)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + e.Message, "Error durante la finalización de la avería", false);
            }
        }

        #endregion

        #region Metodos de AVE_CATEGORIA

        public async Task GetListAveriaCategoriaFromApi()
        {
            try
            {
                AveriaCategoriaV2Request filtro = new AveriaCategoriaV2Request();
                filtro.AveriaCategoria.Anulado = 2;
                // Categories are requested with Anulado 2 and ordered by CATEGORIA.
                filtro.OrderBy = "CATEGORIA";

                List<AveriaCategoriaV2> lista = await App.Get_LISTA_POST_V2<AveriaCategoriaV2>("averia-categoria/v2/list", filtro);
                if (lista != null)
                {
                    // Replaced only on a non-null result, so an earlier cached list survives a
                    // failed call.
                    ListaGlobalAveriaCategoria = lista;
                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nLista AVE_CATEGORIAS null", "No se ha podido obtener la lista de las categorías de las averías", false);
                }
            }
            catch (Exception e)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + e.Message, "No se ha podido obtener la lista de las categorías de las averías", false);
            }
        }

        /// <summary>
        /// Searches the cached category list and returns the first match, or null when no id
        /// matches. It does not touch the AveriaCategoria field.
        /// </summary>
        public AveriaCategoriaV2 GetObjAveriaCategoriaFromList(long id)
        {
            AveriaCategoriaV2 obj = null;
            var query = from x in ListaGlobalAveriaCategoria where x.Id == id select x;

            if (query.Count() > 0)
            {
                obj = query.First();
            }

            return obj;
        }

        public async Task<bool> GetObjAveriaCategoriaFromApi(long id)
        {
            bool resp = false;
            // Cleared first so that a false return always leaves AveriaCategoria null.
            AveriaCategoria = null;

            try
            {
                ResponseV2 response = await App.apiservice.GetObjV2<AveriaCategoriaV2>($"averia-categoria/v2/by-id?id=" + id.ToString());
                if (response.IsSuccess)
                {
                    // Same cast rule as GetObjAveriaFromApi: a Result of another type is caught,
                    // and the method returns false.
                    AveriaCategoria = (AveriaCategoriaV2)response.Result;
                    resp = true;
                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nMessage: " + response.Message, "Error al leer la categoría de avería con id " + id.ToString(), false);
                }
            }
            catch (Exception e)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + e.Message, "Error al leer la categoría de avería con id " + id.ToString(), false);
            }
            return resp;
        }

        #endregion
    }
}
