/*
 * Wraps a VehiculoV2 sample, held as a public field rather than a property, with an OrderBy
 * string. The constructor creates the sample.
 */
namespace AppGruas.Models.Request
{
    public class VehiculoV2Request
    {
        #region Properties

        public VehiculoV2 Vehiculo;
        public string OrderBy { get; set; }

        #endregion

        #region Constructors

        public VehiculoV2Request()
        {
            Vehiculo = new VehiculoV2();
        }

        #endregion
    }
}
