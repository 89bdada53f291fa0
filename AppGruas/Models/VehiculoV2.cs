/*
 * Vehicle record with Numero, Matricula, Tipo, Marca, Modelo and Bastidor strings, Km_Revision,
 * rotulación and movement ids, and an Anulado byte. Fecha_itv and Fecha_tacografo are kept as text
 * rather than DateTime, so any parsing is left to callers.
 */
namespace AppGruas.Models
{
    public class VehiculoV2
    {
        #region Properties

        public int Id { get; set; }
        public string Numero { get; set; }
        public string Matricula { get; set; }
        public string Tipo { get; set; }
        public string Marca { get; set; }
        public string Modelo { get; set; }
        public string Bastidor { get; set; }
        public int Km_Revision { get; set; }
        public int Id_rotulacion { get; set; }
        public int Id_tel_movimiento { get; set; }
        public string Fecha_itv { get; set; }
        public string Fecha_tacografo { get; set; }
        public byte Anulado { get; set; }

        #endregion
    }
}
