/*
 * Log entry made of two strings, Origen and Error.
 */
namespace AppGruas.Models
{
    public class LogV2
    {
        #region Properties

        public string Origen { get; set; }
        public string Error { get; set; }

        #endregion
    }
}
