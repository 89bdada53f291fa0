/*
 * Bundles an AveriaV2 sample with an OrderBy string and eight date strings. There is one per phase
 * (entrada, rep_inicio, rep_fin, entrega) ending in 1 for rango1, and one per phase ending in 2
 * for rango2. The constructor creates Averia so its fields can be set without a null check.
 */
namespace AppGruas.Models.Request
{
    public class AveriaV2Request
    {
        #region Properties

        public AveriaV2 Averia { get; set; }
        public string Fecha_entrada1 { get; set; } //rango1
        public string Fecha_rep_inicio1 { get; set; } //rango1
        public string Fecha_rep_fin1 { get; set; } //rango1
        public string Fecha_entrega1 { get; set; } //rango1
        public string Fecha_entrada2 { get; set; } //rango2
        public string Fecha_rep_inicio2 { get; set; } //rango2
        public string Fecha_rep_fin2 { get; set; } //rango2
        public string Fecha_entrega2 { get; set; } //rango2
        public string OrderBy { get; set; }
        #endregion
        #region Constructors
        public AveriaV2Request()
        {
            Averia = new AveriaV2();
        }
        #endregion
    }
}
