using System.Collections.Generic;

namespace AppGruas.Models
{
    /// <summary>
    /// Protective-equipment delivery to a user; ArticulosId lists the delivered articles and may be
    /// null.
    /// </summary>
    public class EpiEntregaV2
    {
        #region Properties

        public int Id { get; set; }
        public int Id_usu { get; set; }
        public int Id_emp { get; set; }
        public string Fecha_firma { get; set; }
        public string Observaciones { get; set; }
        public string Estado { get; set; }
        public byte[] Firma { get; set; }
        public List<int> ArticulosId { get; set; }

        // Este objeto solo lo utilizaremos para insertar, no existe en base de datos
        public string HtmlText { get; set; }

        #endregion
    }
}
