/*
 * Outcome wrapper holding IsSuccess, a Message and an untyped Result that callers must cast.
 */
namespace AppGruas.Models
{
    public class ResponseV2
    {
        #region Properties

        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }

        #endregion
    }
}
