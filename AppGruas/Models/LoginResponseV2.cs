/*
 * Login answer holding the UsuarioV2 account, a Token with its valid-from and valid-to DateTimes,
 * and an IsOk flag.
 */
using System;

namespace AppGruas.Models
{
    public class LoginResponseV2
    {
        #region Properties

        public UsuarioV2 UsuarioV2 { get; set; }
        public string Token { get; set; }
        public DateTime TokenValidFrom { get; set; }
        public DateTime TokenValidTo { get; set; }
        public bool IsOk { get; set; }

        #endregion
    }
}
