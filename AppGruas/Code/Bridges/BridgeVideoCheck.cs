using AppGruas.Code.Utils;
using AppGruas.Models;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.IO;
using Xamarin.Forms;
using AppGruas.Code.Interfaces;

namespace AppGruas.Code.Bridges
{
    /// <summary>
    /// Respuestas de los métodos de la clase BridgeVideoCheck
    /// </summary>
    public class BridgeVideoCheck
    {
        /// <summary>
        /// Null until GetActive receives a record. Update dereferences it, so GetActive must have
        /// set it first.
        /// </summary>
        public VideoCheckVehiculo? VideoCheck;
        public bool AvisarCaducidad = true;
        /// <summary>
        /// Reset to false at the start of each GetActive call. True only when a record exists and
        /// its Paso is not 3.
        /// </summary>
        public bool IsNecesary;

        /// <summary>
        /// Realiza una llamada a la API para modificar los datos del videocheck
        /// </summary>
        /// <returns></returns>
        public async Task Update()
        {
            try
            {
                ResponseV2 response = await App.apiservice.PutV2<AveriaV2>(VideoCheck, "video-check-vehiculo/v2/update");
                if (!response.IsSuccess)
                {
                    await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nMessage: " + response.Message, "Error al actualizar el estado de Video Revisión", true);                    
                    // On a rejected update the local record is set back to step 2 with no end
                    // date, whatever values were sent.
                    App.BRIDGE_VIDEO_CHECK.VideoCheck.Paso = 2;
                    App.BRIDGE_VIDEO_CHECK.VideoCheck.Fecha_fin = string.Empty;

                }


            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, "Error durante la actualización de Video Revisión", true);                
                // Same reset when the call throws.
                App.BRIDGE_VIDEO_CHECK.VideoCheck.Paso = 2;
                App.BRIDGE_VIDEO_CHECK.VideoCheck.Fecha_fin = string.Empty;
            }
        } //Update

        /// <summary>
        /// Borra todos los ficheros locales asociados a los videos de la ruta
        /// </summary>
        private void DeleteLocalVideos()
        {
            // Removes every file matching video*.mp4 in MyDocuments/video-check, which covers
            // video_01.mp4 to video_06.mp4.
            MyUtil.DeleteWithWildCard(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "video-check"), "video*.mp4");
        } //DeleteLocalVideos

        /// <summary>
        /// Comprueba la existencia y obtiene la llamada al SP de comprobación del videocheck
        /// </summary>
        /// <returns></returns>
        public async Task<VideoCheckVehiculo?> GetActive()
        {
            // Returns the record, or null when there is none, when the call fails, or when it
            // throws.
            VideoCheckVehiculo? resp = null;

            try
            {
                // Cleared before the call, so any failure leaves it false.
                IsNecesary = false;
                ResponseV2 response = await App.apiservice.GetObjV2<VideoCheckVehiculo>("video-check-vehiculo/v2/active?id_con=" + App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id.ToString() + "&id_veh=" + App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id_veh.ToString());
                if (response.IsSuccess)
                {
                    resp = (VideoCheckVehiculo)response.Result;

                    //1: Sin registro previo (crear nuevo) => se obtiene null
                    //2: En curso del día anterior (cancelar y crear nuevo) => se obtiene el registro con paso=2
                    //3: En curso del día actual (preguntar si continuar o cancelar y crear nuevo) => se obtiene el registro con paso=2
                    //4: Finalizado previo del día actual (responder) => se obtiene el registro con paso=3
                    //5: Finalizado previo del día anterior (cancelar y crear nuevo) =:> se obtiene el registro con paso=3, es decir igual que antes
                    //6: Varios registros previos (comprobar me igual que el punto 4)

                    if (resp == null)
                    {
                        // No record means a new check has to be created, so earlier local videos
                        // are removed. VideoCheck keeps whatever value it had before.
                        DeleteLocalVideos();
                        return resp;
                    }
                    VideoCheck = resp;

                    // Step 3 means finished. Any other step marks the check as still needed.
                    IsNecesary = (VideoCheck.Paso != 3);

                    if (VideoCheck.Paso == 1)
                    {    //Video Check en pantalla del conductor
                        DependencyService.Get<IGalleryService>();
                        // Step 1 starts a fresh check, so videos from an earlier one are discarded
                        // first.
                        DeleteLocalVideos(); //Elimina los ficheros locales                       

                        //Aún no se ha iniciado la aplicación. E decir, no se ha seleccionado previamente la opción 'Iniciar'
                        VideoCheck.Paso = 2;
                        // Day/month/year with two digits each, whatever the device culture.
                        VideoCheck.Fecha_inicio = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        // If this update fails, Update puts Paso back to 2 and clears Fecha_fin.
                        await Update();
                    }
                    else if (App.BRIDGE_VIDEO_CHECK.VideoCheck.Paso == 4)
                    {
                        //Previamente ya se ha iniciado el video check y hay que comprobar si los ficheros de los videos en local siguen existiendo
                        string fileName = "video_01.mp4";
                        // At step 4, each video whose OkNN flag equals 2 has its local file
                        // deleted. Files for the other steps are kept.
                        string fileName2 = "video_02.mp4";
                        string fileName3 = "video_03.mp4";
                        string fileName4 = "video_04.mp4";
                        string fileName5 = "video_05.mp4";
                        string fileName6 = "video_06.mp4";

                        // Same folder that DeleteLocalVideos clears.
                        string docsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "video-check");
                        string filePath = Path.Combine(docsPath, fileName);
                        if (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok01 == 2)
                        { //Si el paso está Ok se comprueba si existe el video local y se intenta borrar      
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                        }

                        filePath = Path.Combine(docsPath, fileName2);
                        if (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok02 == 2)
                        { //Si el paso está Ok se comprueba si existe el video local y se intenta borrar      
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                        }

                        filePath = Path.Combine(docsPath, fileName3);
                        if (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok03 == 2)
                        { //Si el paso está Ok se comprueba si existe el video local y se intenta borrar      
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                        }

                        filePath = Path.Combine(docsPath, fileName4);
                        if (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok04 == 2)
                        { //Si el paso está Ok se comprueba si existe el video local y se intenta borrar      
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                        }

                        filePath = Path.Combine(docsPath, fileName5);
                        if (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok05 == 2)
                        { //Si el paso está Ok se comprueba si existe el video local y se intenta borrar      
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                        }

                        filePath = Path.Combine(docsPath, fileName6);
                        if (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok06 == 2)
                        { //Si el paso está Ok se comprueba si existe el video local y se intenta borrar      
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                        }
                    }
                } //if (response.IsSuccess)
                else
                {
                    await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nMessage: " + response.Message, "Error al comprobar Video Revisiones");
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, "Error al buscar Video Revisiones");
            }

            return resp;
        } //GetActive
    } //class BridgeVideoCheck
} //namespace AppGruas.Code.Bridges
