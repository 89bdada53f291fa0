/*
 * Wraps a CuadernoIncidenciaV2 sample with a Fecha1 and Fecha2 date range and an OrderBy string.
 * The constructor creates the sample, and the sample's own constructor also creates its Usu2 and
 * TipoIncidencia.
 */
namespace AppGruas.Models.Request
{
    public class CuadernoIncidenciaV2Request
    {
        #region Properties

        public CuadernoIncidenciaV2 CuadernoIncidencia { get; set; }
        public string Fecha1 { get; set; } //rango de fechas
        public string Fecha2 { get; set; } //rango de fechas
        public string OrderBy { get; set; }
        #endregion

        #region Constructors
        public CuadernoIncidenciaV2Request()
        {
            CuadernoIncidencia = new CuadernoIncidenciaV2();
        }
        #endregion
    }
}
