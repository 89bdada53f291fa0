/*
 * Vehicle check record by a user for a vehicle. It holds an Id_validador, a Paso number, a Manual
 * byte, start and end date strings, six integer fields Ok01 to Ok06 and a Comentario.
 */
namespace AppGruas.Models
{
    public class VideoCheckVehiculo
    {
        #region Properties

        public int Id { get; set; }
        public int Id_usu { get; set; }
        public int Id_veh { get; set; }
        public int Id_validador { get; set; }
        public int Paso { get; set; }
        public byte Manual { get; set; }
        public string Fecha_inicio { get; set; }
        public string Fecha_fin { get; set; }
        public int Ok01 { get; set; }
        public int Ok02 { get; set; }
        public int Ok03 { get; set; }
        public int Ok04 { get; set; }
        public int Ok05 { get; set; }
        public int Ok06 { get; set; }
        public string Comentario { get; set; }


        #endregion
    }
}
