/*
 * Refreshes the shared login session once its token has expired. It signs in again through the API
 * service with the stored username and a password built from BridgeLogin.PREFIJO_PASSWORD plus the
 * user code. ApiService awaits RefrescarToken before each authenticated request, and any failure
 * is logged rather than rethrown.
 */
using AppGruas.Code.Utils;
using AppGruas.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace AppGruas.Code.Bridges
{
    public class BridgeBackgroundSrv
    {
        public int backgroundServiceFrequency = 900000;
        public int refreshMenuCount = 0;
        public int refreshMenuLimit = 4;
        public bool isMenu = false;
        public bool isBackgroundServiceRunning = false;

        public async Task RefrescarToken()
        {
            try
            {
                // A result of zero or more means the current UTC time is at or past TokenValidTo,
                // so a token is renewed at its exact expiry instant too.
                if (DateTime.Compare(DateTime.UtcNow, App.BRIDGE_LOGIN.loginResponse.TokenValidTo) >= 0)
                {
                    // The whole response object is replaced; GetLoginV2 returns null when its
                    // request throws, and that value is stored as is.
                    App.BRIDGE_LOGIN.loginResponse = await App.apiservice.GetLoginV2(
                    new LoginV2()
                    {
                        Username = App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Username,
                        Password = $"{BridgeLogin.PREFIJO_PASSWORD}{App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Codigo_usuario}"
                    });
                }
            }
            catch (Exception ex)
            {
                await Code.Utils.MyUtil.SaveLogAsyncV2($"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName} -> {System.Reflection.MethodBase.GetCurrentMethod().Name}" + $"\nExcepcion: {ex.Message}", string.Empty, true);
            }
        }
    }
}
