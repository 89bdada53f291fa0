/*
 * Fetches the procedure lists from the API, one list per type, but only the types matching the
 * user's roles. IsRolConductorCocheTaller leads to coche, IsRolConductorGrua to grua and
 * IsRolMecanico to mecanica. GetListsFromApi calls GetList once for each matching role, then sets
 * hasDocuments. That flag is true when any of the three lists has at least one entry.
 */
using AppGruas.Code.Utils;
using AppGruas.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace AppGruas.Code.Bridges
{
    /// <summary>
    /// Respuestas de los servicios relacionados con los procedimientos
    /// </summary>
    public class BridgeProcedimientos
    {
        /// <summary>
        /// Each list stays null until fetched for a role the user has. A list for a role the user
        /// lacks is never touched here and keeps whatever it held before.
        /// </summary>
        public List<ProcedimientoV2> ListaGrua;
        public List<ProcedimientoV2> ListaCoche;
        public List<ProcedimientoV2> ListaMecanica;
        public bool hasDocuments;

        /// <summary>
        /// Obtiene las listas de procedimientos y actualiza la propiedad hasDocuments
        /// </summary>
        public async Task GetListsFromApi()
        {
            try
            {
                if (App.BRIDGE_LOGIN.IsActiveAppProcedimientos())
                {
                    if (App.BRIDGE_LOGIN.IsRolConductorCocheTaller())
                    {
                        ListaCoche = await GetList("coche");
                    } //if (App.BRIDGE_LOGIN.IsRolConductorCocheTaller())
                    if (App.BRIDGE_LOGIN.IsRolConductorGrua())
                    {
                        ListaGrua = await GetList("grua");
                    } //if (App.BRIDGE_LOGIN.IsRolConductorGrua())
                    if (App.BRIDGE_LOGIN.IsRolMecanico())
                    {
                        ListaMecanica = await GetList("mecanica");
                    } //if (App.BRIDGE_LOGIN.IsRolMecanico())

                    // All three lists count, including one left over from an earlier fetch. For
                    // example, ListaGrua with 3 items and the other two null gives true. Nothing
                    // here changes when the module is not active.
                    hasDocuments = ((ListaGrua != null && ListaGrua.Count > 0)
                        || (ListaCoche != null && ListaCoche.Count > 0)
                        || (ListaMecanica != null && ListaMecanica.Count > 0));
                } //if (App.BRIDGE_LOGIN.IsActiveAppProcedimientos())
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, "Error al obtener la lista de archivos de procedimientos");
            }
        } //GetListsFromApi

        /// <summary>
        /// Obtiene la lista 
        /// </summary>
        /// <param name="tipo">grua, coche o mecanica</param>
        /// <returns></returns>
        private async Task<List<ProcedimientoV2>> GetList(string tipo)
        {
            List<ProcedimientoV2> resp = null;

            try
            {
                ResponseV2 response = await App.apiservice.GetLstV2<ProcedimientoV2>("procedimientos/v2/list?tipo=" + tipo);
                // On an unsuccessful response or any exception, the error is logged and null is
                // returned. This includes a Result that fails the cast to List<ProcedimientoV2>.
                // The caller's list then becomes null rather than keeping its old contents.
                if (response.IsSuccess)
                {
                    resp = (List<ProcedimientoV2>)response.Result;
                } //if (response.IsSuccess)
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nMessage: " + response.Message, "Error al obtener la lista de archivos de procedimientos " + tipo);
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, "Error al obtener la lista de archivos de procedimientos " + tipo);
            }

            return resp;
        } //GetList
    } //class BridgeProcedimientos
} //namespace AppGruas.Code.Bridges
