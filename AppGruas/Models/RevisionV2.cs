/*
 * Revision data attached to an AveriaV2: template id and name, vehicle id, the Km_cada and
 * Km_proxima distances, and a Json string.
 */
namespace AppGruas.Models
{
    public class RevisionV2
    {
        #region Properties

        public int Id_ave_rev { get; set; }
        public int Id_rev_plantilla { get; set; }
        public int Id_vehi { get; set; }
        public string Nombre_plantilla { get; set; }
        public int Km_cada { get; set; }
        public int Km_proxima { get; set; }
        public string Json { get; set; }

        #endregion
    }
}
