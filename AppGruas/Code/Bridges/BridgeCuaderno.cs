/*
 * Loads the logged-in user's cuaderno incidents that have AvisoFirma 1, newest id first, and keeps
 * one selected incident. GetListFromApi fills Lista and Pendientes, and GetObjFromList picks an
 * incident by Id_incidencia. Update sends the selected incident, then reloads the list and clears
 * the selection. Exceptions and failed responses are logged instead of thrown.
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
    public class BridgeCuaderno
    {
        public CuadernoIncidenciaV2 CuadernoIncidencia;

        /// <summary>
        /// Replaced on each GetListFromApi; GetObjFromList searches it, so it must be loaded first.
        /// </summary>
        public List<CuadernoIncidenciaV2> Lista;
        public int Pendientes;

        public void Destroy()
        {
            CuadernoIncidencia = null;
        }

        public async Task GetListFromApi()
        {
            try
            {
                var request = new CuadernoIncidenciaV2Request();
                var user = new UsuarioV2();
                // A fresh UsuarioV2 carrying only the Id is used as the Usu2 filter, not the full
                // login user object.
                user.Id = App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id;
                request.CuadernoIncidencia.Usu2 = user;
                request.CuadernoIncidencia.AvisoFirma = 1;
                // Highest id first, so the newest incidents lead the list.
                request.OrderBy = "ID DESC";
                Lista = await App.Get_LISTA_POST_V2<CuadernoIncidenciaV2>("cuaderno-incidencia/v2/list-with-html", request);
                Pendientes = Lista.Count;
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al obtener la lista de incidencias pendientes");
            }
        }

        public void GetObjFromList(long id)
        {
            CuadernoIncidencia = null;
            // Matches on Id_incidencia, not on Id; no match leaves CuadernoIncidencia null.
            var result = Lista.Where(b => b.Id_incidencia == id);
            if (result.Count() > 0)
            {
                CuadernoIncidencia = result.First();
            }
        }

        public async Task Update()
        {
            try
            {
                // On success the list and Pendientes are reloaded and the selection cleared; on
                // failure the selection stays for another attempt.
                var response = await App.apiservice.PutV2<CuadernoIncidenciaV2>(CuadernoIncidencia, "cuaderno-incidencia/v2/update-from-app");
                if (response.IsSuccess)
                {
                    await GetListFromApi();
                    Destroy();
                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Message: " + response.Message, "Error al firmar la incidencia");
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error firmando la incidencia");
            }
        }
    }
}
