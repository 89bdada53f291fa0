namespace AppGruas.Models
{
    /// <summary>
    /// Breakdown repair record; dates and times are kept as separate strings.
    /// </summary>
    public class AveriaV2
    {
        #region Properties

        public int Id { get; set; }
        public int Id_con { get; set; }
        public int Id_mec { get; set; }
        public int Id_veh { get; set; }
        public int Id_cat { get; set; }
        public int Km_entrada { get; set; }
        public int Km_entrega { get; set; }
        public string Fecha_entrada { get; set; }
        public string Hora_entrada { get; set; }
        public string Fecha_rep_inicio { get; set; }
        public string Hora_rep_inicio { get; set; }
        public string Fecha_rep_fin { get; set; }
        public string Hora_rep_fin { get; set; }
        public string Fecha_entrega { get; set; }
        public string Hora_entrega { get; set; }
        public string Averia_descripcion { get; set; }
        public string Reparacion_descripcion { get; set; }
        /// <summary>
        /// Estado holds a single letter code as listed after the property.
        /// </summary>
        public string Estado { get; set; } // (P) Pendiente, (V) Firmado Dramevo, (F) Firmado Contrata, (X) Firmado Dramevo y Contrata
        public byte[] Firma_con { get; set; } // Firma de la Contrata

        // Estos objetos solo los utilizaremos para insertar, no existen en base de datos
        public RevisionV2 Revision { get; set; }

        #endregion
    }
}
