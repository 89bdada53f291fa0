/*
 * Wraps a LegalesCircularEnvioV2 sample with OrderBy and a Fecha_firma1 to Fecha_firma2 range of
 * signing dates. The constructor creates the sample so its fields can be set at once.
 */
namespace AppGruas.Models.Request
{
    public class LegalesCircularEnvioV2Request
    {
        #region Properties
        public LegalesCircularEnvioV2 LegalesCircularEnvio { get; set; }
        public string OrderBy { get; set; }
        public string Fecha_firma1 { get; set; }
        public string Fecha_firma2 { get; set; }
        #endregion
        #region Constructors
        public LegalesCircularEnvioV2Request()
        {
            LegalesCircularEnvio = new LegalesCircularEnvioV2();
        }
        #endregion
    }
}
