/*
 * Tracks the logged-in user's EPI deliveries whose Estado is "2", plus one selected delivery.
 * Pendientes comes either from a server count (GetPending) or from the size of the loaded list
 * (GetListFromApi), so whichever ran last sets it. A delivery is selected by id, either by
 * fetching it or by searching Lista. Update sends it, then reloads the list and clears the
 * selection. Failures are logged through MyUtil.SaveLogAsyncV2 and never rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AppGruas.Code.Utils;
using AppGruas.Models;
using AppGruas.Models.Request;

namespace AppGruas.Code.Bridges
{
    public class BridgeEpis
    {
        /// <summary>
        /// Set by GetObjFromApi or GetObjFromList and sent unchanged by Update.
        /// </summary>
        public EpiEntregaV2 EpiEntrega;
        public List<EpiEntregaV2> Lista;
        public int Pendientes;

        public void Destroy()
        {
            EpiEntrega = null;
        }

        /// <summary>
        /// Asks the server for the pending count only; on an unsuccessful response Pendientes keeps
        /// its old value.
        /// </summary>
        public async Task GetPending()
        {
            try
            {
                var response = await App.apiservice.GetObjV2<int>("epi-entrega/v2/count-pending?id=" + App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id);
                if (response.IsSuccess)
                {
                    // Parsed from the result's string form, e.g. 2 becomes Pendientes 2;
                    // non-numeric text throws and is logged by the catch.
                    Pendientes = int.Parse(response.Result.ToString());
                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Message: " + response.Message, "Error al obtener el número de epis pendientes");
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al obtener el número de epis pendientes");
            }
        }

        public async Task GetListFromApi()
        {
            try
            {
                var request = new EpiEntregaV2Request();
                request.Entrega.Id_usu = App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id;
                request.Entrega.Estado = "2"; // Pendientes de firmar
                request.OrderBy = "ID DESC";
                Lista = await App.Get_LISTA_POST_V2<EpiEntregaV2>("epi-entrega/v2/list-with-html", request);
                // The count follows the list just loaded, newest id first.
                Pendientes = Lista.Count;
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al obtener la lista de epis pendientes");
            }
        }

        /// <summary>
        /// Returns true only when the response succeeded; even then EpiEntrega is null if the
        /// server sent no object.
        /// </summary>
        public async Task<bool> GetObjFromApi(long id)
        {
            var resp = false;
            // Cleared first so a failed request never leaves an earlier selection in place.
            EpiEntrega = null;
            try
            {
                var response = await App.apiservice.GetObjV2<EpiEntregaV2>("epi-entrega/v2/by-id?id=" + id);
                if (response.IsSuccess)
                {
                    EpiEntrega = (EpiEntregaV2)response.Result;
                    resp = true;
                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Message: " + response.Message, "Error al leer el epi con id " + id);
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al leer el epi con id " + id);
            }

            return resp;
        }

        public void GetObjFromList(long id)
        {
            EpiEntrega = null;
            // Linear search of the loaded list; no match gives null, and duplicate ids give the
            // first one.
            var result = Lista.Where(b => b.Id == id);
            if (result.Count() > 0)
            {
                EpiEntrega = result.First();
            }
        }

        public async Task Update()
        {
            try
            {
                // On success the list is reloaded before the selection is cleared; on failure
                // EpiEntrega is kept so the caller can retry.
                var response = await App.apiservice.PutV2<EpiEntregaV2>(EpiEntrega, "epi-entrega/v2/update-from-app");
                if (response.IsSuccess)
                {
                    await GetListFromApi();
                    Destroy();
                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Message: " + response.Message, "Error al actualizar el epi");
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al actualizar el epi");
            }
        }
    }
}
