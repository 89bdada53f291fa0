/*
 * Decides whether the logged-in user must sign a risk text today and prepares that signature.
 * GetPending calls NeedSigned, which compares the last signature's date string with today's. If
 * signing is needed, it asks for the last signature of each role the user holds, picks the role
 * with the lowest text number, and moves on to that role's next text, wrapping after
 * MAX_NUMBER_TEXT. It then fetches the active text for that number and role. Insert posts the
 * prepared LegalesRiesgoFirma, so GetPending has to run first; the fields carry the state between
 * the two calls.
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
    public class BridgeLegalesFirma
    {
        /// <summary>
        /// Highest text number in the rotation; the next number after it wraps back to 1.
        /// </summary>
        private const int MAX_NUMBER_TEXT = 10;
        /// <summary>
        /// Built by GetPending and posted by Insert; set to null when no active text exists for the
        /// chosen number.
        /// </summary>
        public LegalesRiesgoFirmaV2 LegalesRiesgoFirma;
        public LegalesRiesgoTextoV2 LegalesRiesgoTexto;

        /// <summary>
        /// Only the success flag of the response is checked; the int result is not read.
        /// </summary>
        public async Task Insert()
        {
            try
            {
                var response = await App.apiservice.PostObjV2<int>(LegalesRiesgoFirma, "legales-riesgo-firma/v2/insert");
                if (!response.IsSuccess)
                {
                    await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Message: " + response.Message, "Error al firmar riesgos laborales");
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al firmar riesgos laborales");
            }
        }

        /// <summary>
        /// Returns the last signature for the role with Num_texto taken from its text record. When
        /// the user has none, it returns a placeholder with Num_texto 0, so the next text becomes
        /// 1. Returns null after an unsuccessful response or an exception.
        /// </summary>
        public async Task<LegalesRiesgoFirmaV2> GetLastSignByRol(string rol)
        {
            LegalesRiesgoFirmaV2 resp = null;
            try
            {
                var response = await App.apiservice.GetObjV2<LegalesRiesgoFirmaV2>("legales-riesgo-firma/v2/last-by-rol?id=" + App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id + "&rol=" + rol);
                if (response.IsSuccess)
                {
                    resp = (LegalesRiesgoFirmaV2)response.Result;
                    if (resp == null)
                    {
                        resp = new LegalesRiesgoFirmaV2
                        {
                            Num_texto = 0,
                            Rol = rol
                        };
                    }
                    else
                    {
                        // Obtener texto
                        var responseTxt = await App.apiservice.GetObjV2<LegalesRiesgoTextoV2>("legales-riesgo-texto/v2/by-id?id=" + resp.Id_texto);
                        if (responseTxt.IsSuccess)
                        {
                            var txt = (LegalesRiesgoTextoV2)responseTxt.Result;
                            // The number is copied from the linked text record; if that request
                            // fails, the number the signature came with is kept.
                            resp.Num_texto = txt.Num_Texto;
                        }
                        else
                        {
                            await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Message: " + responseTxt.Message, "Error al obtener el texto de riesgos laborales");
                        }
                    }
                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Message: " + response.Message, "Error al obtener el texto de riesgos laborales");
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al comprobar última firma de riesgos laborales");
            }

            return resp;
        }

        /// <summary>
        /// True when there is no last signature, it has no date, or its date string differs from
        /// today's. False when it equals today's string, or after a logged failure.
        /// </summary>
        public async Task<bool> NeedSigned()
        {
            var resp = false;
            try
            {
                // InvariantCulture keeps "/" as the separator on every device culture; the check
                // is exact string equality, so a stored date in any other format counts as not
                // signed today.
                var hoy = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

                var response = await App.apiservice.GetObjV2<LegalesRiesgoFirmaV2>("legales-riesgo-firma/v2/last?id=" + App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id);
                if (response.IsSuccess)
                {
                    var ultima = (LegalesRiesgoFirmaV2)response.Result;
                    if (ultima == null)
                    {
                        resp = true;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(ultima.Fecha_Firma))
                        {
                            resp = true;
                        }
                        else if (!hoy.Equals(ultima.Fecha_Firma))
                        {
                            resp = true;
                        }
                    }
                }
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Message: " + response.Message, "Error al comprobar si se necesita firmar hoy los riesgos laborales");
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al comprobar si se necesita firmar hoy los riesgos laborales");
            }

            return resp;
        }

        /// <summary>
        /// Starts true until GetPending overwrites it; it is also set to false when no text exists
        /// to sign.
        /// </summary>
        public bool IsNecesaryToSign = true;

        public async Task GetPending()
        {
            try
            {
                // Formatted the same way NeedSigned compares, and stored as Fecha_Firma on the new
                // signature.
                var hoy = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                IsNecesaryToSign = await NeedSigned();

                if (IsNecesaryToSign)
                {
                    var lstCandidatosTmp = new List<LegalesRiesgoFirmaV2>();
                    // Each role is checked on its own, so a user with two roles gets two
                    // candidates.
                    if (App.BRIDGE_LOGIN.IsRolConductorGrua())
                    {
                        lstCandidatosTmp.Add(await GetLastSignByRol("-CGR-"));
                    }

                    if (App.BRIDGE_LOGIN.IsRolConductorCocheTaller())
                    {
                        lstCandidatosTmp.Add(await GetLastSignByRol("-CCT-"));
                    }

                    if (App.BRIDGE_LOGIN.IsRolMecanico())
                    {
                        lstCandidatosTmp.Add(await GetLastSignByRol("-MEC-"));
                    }

                    // Ascending by Num_texto, so the role furthest behind comes first; e.g. CGR at
                    // 3 and MEC at 7 picks CGR and next text 4, and ties keep the order CGR, CCT,
                    // MEC.
                    var lstCandidatos = lstCandidatosTmp.OrderBy(o => o.Num_texto).ToList();
                    var rol = lstCandidatos[0].Rol;
                    LegalesRiesgoFirma = new LegalesRiesgoFirmaV2
                    {
                        Id_usu = App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id,
                        Num_texto = lstCandidatos[0].Num_texto + 1,
                        Fecha_Firma = hoy,
                        Id_emp = App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id_emp,
                        Rol = rol
                    };
                    // Example: a last text of 10 gives 11, which is above 10, so the rotation
                    // restarts at 1.
                    if (LegalesRiesgoFirma.Num_texto > MAX_NUMBER_TEXT) LegalesRiesgoFirma.Num_texto = 1;
                    var response = await App.apiservice.GetObjV2<LegalesRiesgoTextoV2>("legales-riesgo-texto/v2/activo-by-num?id=" + LegalesRiesgoFirma.Num_texto + "&rol=" + rol);
                    if (response.IsSuccess)
                    {
                        LegalesRiesgoTexto = (LegalesRiesgoTextoV2)response.Result;
                        // With no text to sign, the record is dropped, signing is turned off, the
                        // user is alerted, and the method returns early.
                        if (LegalesRiesgoTexto == null)
                        {
                            LegalesRiesgoFirma = null;
                            IsNecesaryToSign = false;
                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("No existe el texto a firmar " + rol, "Error", "Aceptar");
                            await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Message: " + response.Message, string.Empty);
                            return;
                        }

                        LegalesRiesgoFirma.Id_texto = LegalesRiesgoTexto.Id;
                    }
                    else
                    {
                        // In this branch LegalesRiesgoFirma stays built without an Id_texto, and
                        // IsNecesaryToSign stays true.
                        await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Message: " + response.Message, "Error al obtener el texto de riesgos laborales activo");
                    }
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodInfo.GetCurrentMethod().Name + "\n" + "Excepcion: " + ex.Message, "Error al obtener las últimas firmas de riesgos laborales");
            }
        }
    }
}
