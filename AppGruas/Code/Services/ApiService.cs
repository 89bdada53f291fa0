/*
 * Wraps the REST calls to the server at App.BRIDGE_LOGIN.serverUri. Sign-in goes through
 * GetLoginV2 without a token. Every other request first awaits
 * App.BRIDGE_BACKGROUND_SRV.RefrescarToken, so the bearer header carries a current token. It then
 * prefixes the route with "api/" and reports the outcome in a ResponseV2 instead of throwing.
 * Result holds the deserialized body as object, so callers cast it back to T or List<T> depending
 * on the method used.
 */
using AppGruas.Code.Utils;
using AppGruas.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace AppGruas.Code.Services
{
    public class ApiService
    {
        /// <summary>
        /// Posts the credentials as JSON to the authentication route with no Authorization header.
        /// A non-success status returns an empty LoginResponseV2 whose IsOk is left at its default.
        /// An exception of any kind returns null, so callers must handle both shapes.
        /// </summary>
        public async Task<LoginResponseV2> GetLoginV2(LoginV2 login)
        {
            LoginResponseV2 lr = new LoginResponseV2();

            try
            {
                var jsonContent = new StringContent(JsonConvert.SerializeObject(login), System.Text.Encoding.UTF8, "application/json");

                HttpClient client = new HttpClient();
                client.BaseAddress = App.BRIDGE_LOGIN.serverUri;
                string url = $"api/login/v2/authenticate";
                HttpResponseMessage response = await client.PostAsync(url, jsonContent);

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // If the body deserializes to null, the empty instance created above is kept,
                    // so lr is never null after this line.
                    lr = JsonConvert.DeserializeObject<LoginResponseV2>(result) ?? lr;
                    // Since lr cannot be null here, IsOk depends only on the token: for example, a
                    // body with "Token": "" yields IsOk false even though the status was
                    // successful.
                    lr.IsOk = (lr != null && !String.IsNullOrEmpty(lr.Token));
                }
            }
            catch
            {
                return null;
            }
            return lr;
        }

        /// <summary>
        /// Returns true only when the server answers with the JSON boolean true. A failed call
        /// leaves Result null, and a non-bool result fails the pattern match; both cases yield
        /// false.
        /// </summary>
        public async Task<bool> VersionCheck()
        {
            // The application name and the running version from MyUtil.GetVersion go in the query
            // string, and GetObjV2 adds the "api/" prefix.
            ResponseV2 respGetObjV2 = await GetObjV2<bool>("miscelanea/v2/version-check?application=APP&version=" + MyUtil.GetVersion());
            // Only failures are logged, with the response message for diagnosis plus a user-facing
            // text; the flag passed as false differs from the one used in RefrescarToken.
            if (!respGetObjV2.IsSuccess)
                await Code.Utils.MyUtil.SaveLogAsyncV2($"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName} -> {System.Reflection.MethodBase.GetCurrentMethod().Name}" + $"\nResponse: {respGetObjV2.Message}", $"Se ha producido un error al comprobar la versión", false);
            return respGetObjV2.Result is bool isVersionOk && isVersionOk;
        }

        /// <summary>
        /// Sends the model as a JSON body and deserializes the reply as a single T.
        /// </summary>
        public async Task<ResponseV2> PostObjV2<T>(Object model, string controller)
        {
            // This must run before the header is built, because the Authorization value is read
            // from App.BRIDGE_LOGIN.loginResponse.Token below.
            await App.BRIDGE_BACKGROUND_SRV.RefrescarToken();
            // The defaults describe failure, so any path that neither succeeds nor throws still
            // returns IsSuccess false with a null Result.
            ResponseV2 resp = new ResponseV2() { Result = null, IsSuccess = false, Message = $"PostV2: " };

            try
            {
                HttpClient client = new HttpClient { BaseAddress = App.BRIDGE_LOGIN.serverUri };
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("Authorization", $"Bearer {App.BRIDGE_LOGIN.loginResponse.Token}");

                string serializableObject = JsonConvert.SerializeObject(model);
                // The route is resolved against BaseAddress, so "clientes/5" becomes
                // "api/clientes/5". By standard Uri rules, a serverUri path without a trailing
                // slash has its last segment replaced.
                controller = "api/" + controller;
                HttpContent contentPost = new StringContent(serializableObject, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(controller, contentPost);
                // The body is read before the status is checked, so a network or stream error in
                // either step ends in the catch below.
                var responseContent = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    resp.Result = JsonConvert.DeserializeObject<T>(responseContent);
                    resp.IsSuccess = true;
                    resp.Message += "OK";
                }
                else
                    resp.Message += $"\nController: {controller}\nObject: {serializableObject}\nResponse: {response.ReasonPhrase}";
            }
            catch (Exception ex)
            {
                // If the failure happened before the prefix was applied, the controller shown here
                // lacks "api/".
                resp.Message += $"\nController: {controller}\nException: {ex.Message}";
            }

            return resp;
        }

        /// <summary>
        /// Same flow as PostObjV2, but the reply is deserialized as List&lt;T&gt;. Its Message also
        /// starts with "PostV2: ", so the two cannot be told apart by that prefix.
        /// </summary>
        public async Task<ResponseV2> PostLstV2<T>(Object model, string controller)
        {
            await App.BRIDGE_BACKGROUND_SRV.RefrescarToken();
            ResponseV2 resp = new ResponseV2() { Result = null, IsSuccess = false, Message = $"PostV2: " };

            try
            {
                HttpClient client = new HttpClient { BaseAddress = App.BRIDGE_LOGIN.serverUri };
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("Authorization", $"Bearer {App.BRIDGE_LOGIN.loginResponse.Token}");

                string serializableObject = JsonConvert.SerializeObject(model);
                controller = "api/" + controller;
                HttpContent contentPost = new StringContent(serializableObject, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(controller, contentPost);
                var responseContent = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    resp.Result = JsonConvert.DeserializeObject<List<T>>(responseContent);
                    resp.IsSuccess = true;
                    resp.Message += "OK";
                }
                else
                    resp.Message += $"\nController: {controller}\nObject: {serializableObject}\nResponse: {response.ReasonPhrase}";
            }
            catch (Exception ex)
            {
                resp.Message += $"\nController: {controller}\nException: {ex.Message}";
            }

            return resp;
        }

        /// <summary>
        /// Sends the model with PUT and, like PostLstV2, expects the reply to be a JSON array of T.
        /// </summary>
        public async Task<ResponseV2> PutV2<T>(Object model, string controller)
        {
            await App.BRIDGE_BACKGROUND_SRV.RefrescarToken();
            ResponseV2 resp = new ResponseV2() { Result = null, IsSuccess = false, Message = $"PutV2: " };

            try
            {
                HttpClient client = new HttpClient { BaseAddress = App.BRIDGE_LOGIN.serverUri };
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("Authorization", $"Bearer {App.BRIDGE_LOGIN.loginResponse.Token}");

                string serializableObject = JsonConvert.SerializeObject(model);
                controller = "api/" + controller;

                HttpContent contentPost = new StringContent(serializableObject, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PutAsync(controller, contentPost);
                var responseContent = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    // A reply that is a single object rather than an array makes this
                    // deserialization throw. The result is then IsSuccess false even though the
                    // server accepted the request.
                    resp.Result = JsonConvert.DeserializeObject<List<T>>(responseContent);
                    resp.IsSuccess = true;
                    resp.Message += "OK";
                }
                else
                    resp.Message += $"\nController: {controller}\nObject: {serializableObject}\nResponse: {response.ReasonPhrase}";
            }
            catch (Exception ex)
            {
                resp.Message += $"\nController: {controller}\nException: {ex.Message}";
            }

            return resp;
        }

        /// <summary>
        /// Sends a DELETE with no body; the reply is still parsed as a List&lt;T&gt;.
        /// </summary>
        public async Task<ResponseV2> DeleteV2<T>(string controller)
        {
            await App.BRIDGE_BACKGROUND_SRV.RefrescarToken();
            ResponseV2 resp = new ResponseV2() { Result = null, IsSuccess = false, Message = $"DeleteV2: " };

            try
            {
                HttpClient client = new HttpClient { BaseAddress = App.BRIDGE_LOGIN.serverUri };
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("Authorization", $"Bearer {App.BRIDGE_LOGIN.loginResponse.Token}");

                controller = "api/" + controller;

                HttpResponseMessage response = await client.DeleteAsync(controller);
                var responseContent = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    resp.Result = JsonConvert.DeserializeObject<List<T>>(responseContent);
                    resp.IsSuccess = true;
                    resp.Message += "OK";
                }
                else
                    resp.Message += $"\nController: {controller}\nResponse: {response.ReasonPhrase}";
            }
            catch (Exception ex)
            {
                resp.Message += $"\nController: {controller}\nException: {ex.Message}";
            }

            return resp;
        }

        /// <summary>
        /// Fetches a collection. An empty JSON array gives an empty list with IsSuccess true, while
        /// a body of "null" gives a null Result that is still marked successful.
        /// </summary>
        public async Task<ResponseV2> GetLstV2<T>(string controller)
        {
            await App.BRIDGE_BACKGROUND_SRV.RefrescarToken();
            ResponseV2 resp = new ResponseV2() { Result = null, IsSuccess = false, Message = $"GetV2: " };

            try
            {
                HttpClient client = new HttpClient { BaseAddress = App.BRIDGE_LOGIN.serverUri };
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("Authorization", $"Bearer {App.BRIDGE_LOGIN.loginResponse.Token}");

                controller = "api/" + controller;

                HttpResponseMessage response = await client.GetAsync(controller);
                var responseContent = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    resp.Result = JsonConvert.DeserializeObject<List<T>>(responseContent);
                    resp.IsSuccess = true;
                    resp.Message += "OK";
                }
                else
                    resp.Message += $"\nController: {controller}\nResponse: {response.ReasonPhrase}";
            }
            catch (Exception ex)
            {
                resp.Message += $"\nController: {controller}\nException: {ex.Message}";
            }

            return resp;
        }

        /// <summary>
        /// Fetches a single T, used by VersionCheck with T as bool. Its Message prefix "GetV2: " is
        /// shared with GetLstV2.
        /// </summary>
        public async Task<ResponseV2> GetObjV2<T>(string controller)
        {
            await App.BRIDGE_BACKGROUND_SRV.RefrescarToken();
            ResponseV2 resp = new ResponseV2() { Result = null, IsSuccess = false, Message = $"GetV2: " };

            try
            {
                HttpClient client = new HttpClient { BaseAddress = App.BRIDGE_LOGIN.serverUri };
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("Authorization", $"Bearer {App.BRIDGE_LOGIN.loginResponse.Token}");

                controller = "api/" + controller;

                HttpResponseMessage response = await client.GetAsync(controller);
                var responseContent = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    // For a value type such as bool, a body of "true" is stored boxed in Result,
                    // which is what VersionCheck's pattern match relies on.
                    resp.Result = JsonConvert.DeserializeObject<T>(responseContent);
                    resp.IsSuccess = true;
                    resp.Message += "OK";
                }
                else
                    resp.Message += $"\nController: {controller}\nResponse: {response.ReasonPhrase}";
            }
            catch (Exception ex)
            {
                resp.Message += $"\nController: {controller}\nException: {ex.Message}";
            }

            return resp;
        }
    }
}
