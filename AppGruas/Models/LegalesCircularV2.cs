/*
 * Circular holding a title, its body as both RTF and HTML text, a Roles string, send date and hour
 * strings and an Enviado byte.
 */
namespace AppGruas.Models
{
    public class LegalesCircularV2
    {
        #region Properties

        public int Id { get; set; }
        public string Titulo { get; set; }
        public string Texto_Rtf { get; set; }
        public string Texto_Html { get; set; }
        public string Roles { get; set; }
        public string Fecha_envio { get; set; }
        public string Hora_envio { get; set; }
        public byte Enviado { get; set; }
        #endregion
    }
}
