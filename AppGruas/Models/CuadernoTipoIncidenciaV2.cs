/*
 * Incident type that pairs a numeric Id_tipo with its Descripcion text.
 */
namespace AppGruas.Models
{
    public class CuadernoTipoIncidenciaV2
    {
        #region Properties

        public int Id_tipo { get; set; }
        public string Descripcion { get; set; }

        #endregion
    }
}
