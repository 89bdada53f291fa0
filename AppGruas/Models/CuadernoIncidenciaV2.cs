namespace AppGruas.Models
{
    /// <summary>
    /// Incident logbook entry that moves through numbered Paso steps.
    /// </summary>
    public class CuadernoIncidenciaV2
    {
        #region Properties

        public int Id_incidencia { get; set; }
        public string Fecha { get; set; }
        public string Expediente { get; set; }
        public int Id_usu1 { get; set; }
        public UsuarioV2 Usu2 { get; set; }
        public int Id_encargado { get; set; }
        public CuadernoTipoIncidenciaV2 TipoIncidencia { get; set; }
        public string Observaciones1 { get; set; }
        public string Observaciones2 { get; set; }
        public string ObservacionesF { get; set; }
        /// <summary>
        /// Paso runs from 0 to UltimoPaso.
        /// </summary>
        public int Paso { get; set; } // 0 Creada, 1 Firmado Coordinador, 2 Enviada Responsable, 3 Firmado Responsable
        public int UltimoPaso { get; set; } // Ultimo paso de la incidencia. Por defecto 3
        public byte AvisoFirma { get; set; } // Si recibo la notificacion por email
        public byte[] Firma { get; set; }

        // Este objeto solo lo utilizaremos para insertar, no existe en base de datos
        public string HtmlText { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Nested objects are created up front so bindings and requests never see them null.
        /// </summary>
        public CuadernoIncidenciaV2()
        {
            Usu2 = new UsuarioV2();
            TipoIncidencia = new CuadernoTipoIncidenciaV2();
        }

        #endregion
    }
}
