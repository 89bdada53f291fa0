/*
 * Wraps an EpiEntregaV2 sample with a Fecha1 and Fecha2 date range and OrderBy. Entrega is created
 * up front, but its ArticulosId list stays null.
 */
namespace AppGruas.Models.Request
{
    public class EpiEntregaV2Request
    {
        #region Properties
        public EpiEntregaV2 Entrega { get; set; }
        public string Fecha1 { get; set; } //rango de fechas
        public string Fecha2 { get; set; } //rango de fechas
        public string OrderBy { get; set; }
        #endregion
        #region Constructors
        public EpiEntregaV2Request()
        {
            Entrega = new EpiEntregaV2();
        }
        #endregion
    }
}
