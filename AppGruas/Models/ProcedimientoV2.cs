/*
 * Filename, Extension and Length of a procedure file. ProcedimientoItem reuses Filename for the
 * name of its local copy.
 */
namespace AppGruas.Models
{
    public class ProcedimientoV2
    {
        #region Properties

        public string Filename { get; set; }
        public string Extension { get; set; }
        public long Length { get; set; }

        #endregion
    }
}
