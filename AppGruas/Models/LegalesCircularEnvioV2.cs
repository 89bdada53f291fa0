/*
 * Per-user record of a circular, with Id_cir and Id_usu links, a Firmado byte, signing date and
 * hour strings, and signature bytes.
 */
namespace AppGruas.Models
{
    public class LegalesCircularEnvioV2
    {
        #region Properties

        public int Id { get; set; }
        public int Id_cir { get; set; }
        public int Id_usu { get; set; }
        public string Fecha_firma { get; set; }
        public byte Firmado { get; set; }
        public string Hora_firma { get; set; }
        public byte[] Firma { get; set; }

        #endregion
    }
}
