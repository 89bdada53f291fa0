/*
 * Keeps the logged-in user's circular deliveries that have Firmado 0, the circulars they point to,
 * and one selected delivery and one selected circular. GetListCircularEnvioFromApi loads the
 * deliveries and sets Pendientes, then CreateListCirculares fetches each delivery's circular by
 * Id_cir. A delivery can be selected from the loaded list or fetched by id, and a circular can be
 * selected from the loaded list. Update sends the selected delivery, then reloads both lists and
 * clears the selections. The methods that call the API log failures through MyUtil.SaveLogAsyncV2
 * instead of throwing, so callers see unchanged or null fields.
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
    public class BridgeCirculares
    {
        /// <summary>
        /// Set by GetObjCircularEnvioFromList or GetObjCircularEnvioFromApi and sent as-is by
        /// Update, so it must be set before Update runs.
        /// </summary>
        public LegalesCircularEnvioV2 LegalesCircularEnvioSelected;
        public LegalesCircularV2 LegalesCircularSelected;
        /// <summary>
        /// Replaced on each GetListCircularEnvioFromApi; the list lookups read it, so it must be
        /// loaded first.
        /// </summary>
        public List<LegalesCircularEnvioV2> ListaCircularEnvios;
        /// <summary>
        /// Null when there are no deliveries; it can hold fewer items than ListaCircularEnvios
        /// because failed fetches are skipped.
        /// </summary>
        public List<LegalesCircularV2> ListaCirculares;
        /// <summary>
        /// Written both by GetPending (server count) and by GetListCircularEnvioFromApi (list
        /// size), so whichever ran last sets the value.
        /// </summary>
        public int Pendientes;

        public void DestroySelected()
        {
            LegalesCircularEnvioSelected = null;
            LegalesCircularSelected = null;
        }

        /// <summary>
        /// On an unsuccessful response Pendientes keeps its previous value and only a log entry is
        /// written.
        /// </summary>
        public async Task GetPending()
        {
            try
            {
                var response = await App.apiservice.GetObjV2<int>("legales-circular-envio/v2/count-pending?id=" + App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id);
                if (response.IsSuccess)
                {
                    // The result goes through its string form, so a result of 3 gives Pendientes
                    // 3; text that is not a number makes int.Parse throw, and the catch logs it.
                    Pendientes = int.Parse(response.Result.ToString());
                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Message: " + response.Message, "Error al obtener el número de circulares pendientes");
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al obtener el número de circulares pendientes");
            }
        }

        public async Task GetListCircularEnvioFromApi()
        {
            try
            {
                var request = new LegalesCircularEnvioV2Request();
                // The filter asks only for this user's deliveries whose Firmado is 0.
                request.LegalesCircularEnvio.Id_usu = App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id;
                request.LegalesCircularEnvio.Firmado = 0;
                ListaCircularEnvios = await App.Get_LISTA_POST_V2<LegalesCircularEnvioV2>("legales-circular-envio/v2/list", request);
                // The count comes from the list just loaded, e.g. 4 deliveries returned gives
                // Pendientes 4.
                Pendientes = ListaCircularEnvios.Count;
                // Runs after the assignment above because it reads ListaCircularEnvios.
                await CreateListCirculares();
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al obtener la lista de circulares envios");
            }
        }

        public async Task CreateListCirculares()
        {
            try
            {
                // An empty delivery list gives null rather than an empty list, so readers of
                // ListaCirculares must check for null.
                if (ListaCircularEnvios.Count > 0)
                {
                    ListaCirculares = new List<LegalesCircularV2>();
                    foreach (var ce in ListaCircularEnvios)
                    {
                        // One request per delivery, awaited in turn, so 5 deliveries mean 5
                        // sequential calls; GetObjCircularFromApi returns null on failure, and
                        // those are left out.
                        var circular = await GetObjCircularFromApi(ce.Id_cir);
                        if (circular != null) ListaCirculares.Add(circular);
                    }
                }
                else ListaCirculares = null;
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al crear la lista de circulares");
            }
        }

        public async Task GetObjCircularEnvioFromApi(long id)
        {
            // Cleared first so that a failed request leaves the selection null instead of the
            // previously chosen delivery.
            LegalesCircularEnvioSelected = null;
            try
            {
                var response = await App.apiservice.GetObjV2<LegalesCircularEnvioV2>("legales-circular-envio/v2/by-id?id=" + id);
                if (response.IsSuccess)
                {
                    LegalesCircularEnvioSelected = (LegalesCircularEnvioV2)response.Result;
                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Message: " + response.Message, "Error al obtener el envío de circular con id " + id);
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al obtener el envío de circular con id " + id);
            }
        }

        /// <summary>
        /// Linear search of the loaded list by Id; no match leaves the selection null, and
        /// duplicate ids resolve to the first match.
        /// </summary>
        public void GetObjCircularEnvioFromList(long id)
        {
            LegalesCircularEnvioSelected = null;
            var result = ListaCircularEnvios.Where(b => b.Id == id);
            if (result.Count() > 0)
            {
                LegalesCircularEnvioSelected = result.First();
            }
        }

        /// <summary>
        /// Same lookup over ListaCirculares; the method also returns the selection, which is null
        /// when no circular matches.
        /// </summary>
        public LegalesCircularV2 GetObjCircularFromList(long id)
        {
            LegalesCircularSelected = null;
            var result = ListaCirculares.Where(b => b.Id == id);
            if (result.Count() > 0)
            {
                LegalesCircularSelected = result.First();
            }

            return LegalesCircularSelected;
        }

        /// <summary>
        /// Does not touch the selection fields; returns null after logging when the response is
        /// unsuccessful or an exception occurs.
        /// </summary>
        public async Task<LegalesCircularV2> GetObjCircularFromApi(long id)
        {
            LegalesCircularV2 resp = null;
            try
            {
                var response = await App.apiservice.GetObjV2<LegalesCircularV2>("legales-circular/v2/by-id?id=" + id);
                if (response.IsSuccess)
                {
                    resp = (LegalesCircularV2)response.Result;
                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Message: " + response.Message, "Error al leer la circular con id " + id);
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al leer la circular con id " + id);
            }

            return resp;
        }

        /// <summary>
        /// On success the list reload also recomputes Pendientes and ListaCirculares, and then the
        /// selection is cleared; on failure the selection is kept.
        /// </summary>
        public async Task Update()
        {
            try
            {
                var response = await App.apiservice.PutV2<LegalesCircularEnvioV2>(LegalesCircularEnvioSelected, "legales-circular-envio/v2/update");
                if (response.IsSuccess)
                {
                    await GetListCircularEnvioFromApi();
                    DestroySelected();
                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Message: " + response.Message, "Error al actualizar el envio de circular");
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al actualizar el envio de circular");
            }
        }
    }
}
