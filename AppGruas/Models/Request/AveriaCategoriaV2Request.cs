/*
 * Wraps an AveriaCategoriaV2 sample and an OrderBy string. The constructor creates the sample, so
 * callers can set its fields directly.
 */
namespace AppGruas.Models.Request
{
    public class AveriaCategoriaV2Request
    {
        #region Properties
        public AveriaCategoriaV2 AveriaCategoria { get; set; }
        public string OrderBy { get; set; }
        #endregion
        #region Constructors
        public AveriaCategoriaV2Request()
        {
            AveriaCategoria = new AveriaCategoriaV2();
        }
        #endregion
    }
}
