/*
 * Risk text with an Id, Rol, Num_Texto and Version, a Resumen, its body as both RTF and HTML, date
 * and hour strings and an Activo byte.
 */
using System;

namespace AppGruas.Models
{
    public class LegalesRiesgoTextoV2
    {
        #region Properties

        public int Id { get; set; }
        public string Rol { get; set; }
        public int Num_Texto { get; set; }
        public int Version { get; set; }
        public string Resumen { get; set; }
        public string Texto_Rtf { get; set; }
        public string Texto_Html { get; set; }
        public string Fecha { get; set; }
        public string Hora { get; set; }
        public byte Activo { get; set; }

        #endregion
    }
}
