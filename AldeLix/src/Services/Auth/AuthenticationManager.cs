/*
 * Talks to the authentication gateway whose base address comes from BaseGatewayUriBuilder, and
 * each call uses a fresh TLS client that is disposed when the call returns. Login and RefreshToken
 * follow one path: they post form fields to a token endpoint, turn timeouts and connection
 * failures into fixed messages, map the single error code in a failed body to a known message, and
 * on success deserialize a TokenModel and stamp its local expiry. These two report failures in
 * AuthenticationResult instead of throwing. LoginByKey throws on every failure, while Register and
 * IsTwoFactorEnabledForUserAsync let request exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AldeLix.Constants;
using AldeLix.Helpers;
using AldeLix.Services.Singletones;
using AldeLix.Walls.Helpers;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels;
using Zenlelin.Domain.Core.ViewModels.AndroidViewModels;
using Newtonsoft.Json;

namespace AldeLix.Services.Auth
{
    /// <summary>
    /// Holds no state of its own, so the methods can be called independently and in any order.
    /// Login, LoginByKey and RefreshToken each assign the process-wide ServicePointManager protocol
    /// before sending.
    /// </summary>
    public static class AuthenticationManager
    {
        /// <summary>
        /// Get a token from the server by user email and password
        /// </summary>
        /// <param name="email">User's email</param>
        /// <param name="password">User's password</param>
        /// <param name="codeDigit2FA">code that should be sent to the server to confirm that you are the owner of this email (used for the two factor authentication)</param>
        /// <returns></returns>
        public static async Task<AuthenticationResult> Login(string email, string password, string codeDigit2FA = null, bool isByKey = false)
        {
            // The Uri constructor throws UriFormatException when Build returns a relative or
            // malformed address. This happens outside the try, so the exception reaches the
            // caller.
            var address = new Uri(BaseGatewayUriBuilder.Build());
            // The using block disposes the client on every exit, including the early error returns
            // below.
            using (var httpClient = ClientBuilder.TlsHttpClient())
            {
                // Stays null only if the send throws, and each catch below returns in that case,
                // so the code after the try always has a response.
                HttpResponseMessage responseMessage = null;

                // Only the send is guarded. TaskCanceledException covers both an HttpClient
                // timeout and cancellation. HttpRequestException covers DNS, connection and TLS
                // failures.
                try
                {
                    // The base address is set before the first request, because HttpClient rejects
                    // changes to it once a request has been sent. The protocol assignment that
                    // follows changes the global ServicePointManager setting for the whole
                    // process, not just this client.
                    httpClient.BaseAddress = address;

                    // work with HTTPS
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    // Key login posts to androidToken and sends the secret as private_code, while
                    // password login posts to desktopToken and sends it as password. Both use the
                    // OAuth password grant and pass the two-factor code as code_digit, which is
                    // null when none was given.
                    if (isByKey)
                    {
                        responseMessage = await httpClient.PostAsync("androidToken", new FormUrlEncodedContent(
                       new[]{
                        new KeyValuePair<string, string>("grant_type", "password"),
                        new KeyValuePair<string, string>("username", email),
                        new KeyValuePair<string, string>("private_code", password),
                        new KeyValuePair<string, string>("code_digit", codeDigit2FA)
                        }));
                    }
                    else
                    {
                        responseMessage = await httpClient.PostAsync("desktopToken", new FormUrlEncodedContent(
                        new[]{
                        new KeyValuePair<string, string>("grant_type", "password"),
                        new KeyValuePair<string, string>("username", email),
                        new KeyValuePair<string, string>("password", password),
                        new KeyValuePair<string, string>("code_digit", codeDigit2FA)
                        }));
                    }

                }
                catch (TaskCanceledException)
                {
                    // A timeout or cancellation is reported with its own message, separate from
                    // connection failures.
                    return new AuthenticationResult
                    {
                        Success = false,
                        Error = AuthenticationConstants.ErrorMessages.LoginSessionTimedOutOrWasCancelled
                    };
                }
                catch (HttpRequestException ex)
                {
                    // The message for a connection failure depends on the configured
                    // UseHttpsConnection flag: the HTTPS-specific message when the flag is on, the
                    // generic one otherwise. The exception details are dropped.
                    if (Singletones.SettingsService.SettingsService.Instance.Config.UseHttpsConnection)
                        return new AuthenticationResult
                        {
                            Success = false,
                            Error = AuthenticationConstants.ErrorMessages.HttpsServerIsNotAvailable
                        };
                    return new AuthenticationResult
                    {
                        Success = false,
                        Error = AuthenticationConstants.ErrorMessages.ServerIsNotAvailable
                    };
                }

                // On a non-success status the body is read as error text. Success responses skip
                // ahead to token parsing.
                if (responseMessage != null && !responseMessage.IsSuccessStatusCode)
                {
                    var error = await responseMessage.Content.ReadAsStringAsync();
                    // Strips quotes and braces, then splits on colons. For example,
                    // {"error":"invalid_code"} becomes error:invalid_code, which gives the parts
                    // error and invalid_code. A body with an extra field such as
                    // error_description, or a value containing a colon, yields more than two parts
                    // and falls through to the unknown-error result.
                    var parts = error.Replace("\"", "").Replace("{", "").Replace("}", "").Split(':');
                    if (parts.Length == 2 && parts[0] == "error")
                    {
                        var errorType = parts[1];
                        // Codes are matched exactly and case-sensitively against the fixed set
                        // below.
                        switch (errorType)
                        {
                            case "unknown_user":
                                return new AuthenticationResult
                                {
                                    Success = false,
                                    Error = AuthenticationConstants.ErrorMessages.InvalidUsernameOrPassword
                                };
                            case "unconfirmed_user":
                                return new AuthenticationResult
                                {
                                    Success = false,
                                    Error = AuthenticationConstants.ErrorMessages.AccountWasNotConfirmed
                                };
                            case "deleted_user":
                                return new AuthenticationResult
                                {
                                    Success = false,
                                    Error = AuthenticationConstants.ErrorMessages.AccountWasDeleted
                                };
                            case "disabled_account":
                                return new AuthenticationResult
                                {
                                    Success = false,
                                    Error = AuthenticationConstants.ErrorMessages.AccountWasDisabled
                                };
                            case "password_expired":
                                return new AuthenticationResult
                                {
                                    Success = false,
                                    Error = AuthenticationConstants.ErrorMessages.PasswordShouldBeChanged
                                };
                            case "invalid_code":
                                return new AuthenticationResult
                                {
                                    Success = false,
                                    Error = AuthenticationConstants.ErrorMessages.InvalidCode
                                };
                            // Any other code is inserted into the SomeErrorOccured format string,
                            // so the raw server code appears in the message.
                            default:
                                return new AuthenticationResult
                                {
                                    Success = false,
                                    Error =
                                            string.Format(
                                                AuthenticationConstants.ErrorMessages.SomeErrorOccured, errorType)
                                };
                        }
                    }
                    // Reached when the body is not exactly one error pair, for example an empty
                    // body, which splits into a single empty part.
                    return new AuthenticationResult
                    {
                        Success = false,
                        Error = AuthenticationConstants.ErrorMessages.UnknownErrorOccured
                    };
                }

                // DeserializeObject gives null for an empty body, and the null-conditional check
                // below treats that the same as a missing access token.
                var token = await responseMessage.Content.ReadAsStringAsync();
                var tokenModel = JsonConvert.DeserializeObject<TokenModel>(token);

                if (tokenModel?.AccessToken != null)
                {
                    // ExpiresAt is recomputed in local time from expires_in, replacing any
                    // .expires value in the body. For example, expires_in 3600 received at 10:00
                    // gives 11:00. TokenManager compares this value with DateTime.Now.
                    tokenModel.ExpiresAt = DateTime.Now.AddSeconds(tokenModel.ExpiresIn);
                    return new AuthenticationResult
                    {
                        Success = true,
                        Token = tokenModel
                    };
                }

                // When the status is success but no access token came back, the current settings
                // config is sent to the server before the failure is returned. An exception from
                // that call escapes this method.
                await Singletones.SettingsService.SettingsService.SendDataToServer(Singletones.SettingsService.SettingsService.Instance.Config);
                return new AuthenticationResult
                {
                    Success = false,
                    Error = AuthenticationConstants.ErrorMessages.EmptyTokenReceived
                };
            }
        }

        /// <summary>
        /// Requests a temporary session for this machine, identified by its local physical address,
        /// and returns the deserialized body. Unlike Login, it throws a message-less Exception on
        /// timeout, connection failure or a non-success status.
        /// </summary>
        public static async Task<TemporarySessionViewModel> LoginByKey()
        {
            var address = new Uri(BaseGatewayUriBuilder.Build());
            // The address is inserted into the Assign query string without escaping.
            var physicalAddress = PhysicalAddressHelper.GetLocalPhysicalAddress();
            using (var httpClient = ClientBuilder.TlsHttpClient())
            {
                HttpResponseMessage responseMessage = null;

                try
                {
                    httpClient.BaseAddress = address;

                    // work with HTTPS
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    var parameters = new Dictionary<string, string>();

                    var encodedContent = new FormUrlEncodedContent(parameters);

                    // A GET with deviceId as the only query parameter.
                    responseMessage = await httpClient.GetAsync("api/Android/Assign?deviceId=" + physicalAddress);
                }
                catch (TaskCanceledException)
                {
                    throw new Exception();
                }
                catch (HttpRequestException ex)
                {
                    if (Singletones.SettingsService.SettingsService.Instance.Config.UseHttpsConnection)
                        throw new Exception();
                    throw new Exception();
                }

                if (responseMessage != null && !responseMessage.IsSuccessStatusCode)
                {
                    throw new Exception();
                }

                var token = await responseMessage.Content.ReadAsStringAsync();
                // Returns null for an empty body, and no field of the result is checked.
                return JsonConvert.DeserializeObject<TemporarySessionViewModel>(token);
            }
        }

        /// <summary>
        /// Refresh token
        /// </summary>
        /// <param name="refreshToken"></param>
        /// <returns></returns>
        public static async Task<AuthenticationResult> RefreshToken(string refreshToken)
        {
            var address = new Uri(BaseGatewayUriBuilder.Build());
            using (var httpClient = ClientBuilder.TlsHttpClient())
            {
                HttpResponseMessage responseMessage = null;

                try
                {
                    httpClient.BaseAddress = address;

                    // work with HTTPS
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    // Uses the refresh_token grant against the same desktopToken endpoint as
                    // password login, with no two-factor code.
                    responseMessage = await httpClient.PostAsync("desktopToken", new FormUrlEncodedContent(
                    new[]{
                        new KeyValuePair<string, string>("grant_type", "refresh_token"),
                        new KeyValuePair<string, string>("refresh_token", refreshToken),
                    }));
                }
                catch (TaskCanceledException)
                {
                    return new AuthenticationResult
                    {
                        Success = false,
                        Error = AuthenticationConstants.ErrorMessages.LoginSessionTimedOutOrWasCancelled
                    };
                }
                catch (HttpRequestException ex)
                {
                    if (Singletones.SettingsService.SettingsService.Instance.Config.UseHttpsConnection)
                        return new AuthenticationResult
                        {
                            Success = false,
                            Error = AuthenticationConstants.ErrorMessages.HttpsServerIsNotAvailable
                        };
                    return new AuthenticationResult
                    {
                        Success = false,
                        Error = AuthenticationConstants.ErrorMessages.ServerIsNotAvailable
                    };
                }

                if (responseMessage != null && !responseMessage.IsSuccessStatusCode)
                {
                    var error = await responseMessage.Content.ReadAsStringAsync();
                    var parts = error.Replace("\"", "").Replace("{", "").Replace("}", "").Split(':');
                    // Uses the same brace-and-colon parsing as Login. Only invalid_grant, the
                    // OAuth code for a rejected refresh token, has its own message here.
                    if (parts.Length == 2 && parts[0] == "error")
                    {
                        var errorType = parts[1];
                        switch (errorType)
                        {
                            case "invalid_grant":
                                return new AuthenticationResult
                                {
                                    Success = false,
                                    Error = AuthenticationConstants.ErrorMessages.InvalidGrant
                                };
                            default:
                                return new AuthenticationResult
                                {
                                    Success = false,
                                    Error =
                                            string.Format(
                                                AuthenticationConstants.ErrorMessages.SomeErrorOccured, errorType)
                                };
                        }
                    }
                    return new AuthenticationResult
                    {
                        Success = false,
                        Error = AuthenticationConstants.ErrorMessages.UnknownErrorOccured
                    };
                }

                var token = await responseMessage.Content.ReadAsStringAsync();
                var tokenModel = JsonConvert.DeserializeObject<TokenModel>(token);

                if (tokenModel?.AccessToken != null)
                {
                    // Applies the same local expiry stamp as Login, so the refreshed token's
                    // lifetime counts from the moment the response is handled.
                    tokenModel.ExpiresAt = DateTime.Now.AddSeconds(tokenModel.ExpiresIn);
                    return new AuthenticationResult
                    {
                        Success = true,
                        Token = tokenModel
                    };
                }
                // As in Login, the settings config is sent to the server before the empty-token
                // failure is returned.
                await Singletones.SettingsService.SettingsService.SendDataToServer(Singletones.SettingsService.SettingsService.Instance.Config);
                return new AuthenticationResult
                {
                    Success = false,
                    Error = AuthenticationConstants.ErrorMessages.EmptyTokenReceived
                };
            }
        }

        /// <summary>
        /// Registr a new user on the server
        /// </summary>
        /// <param name="email">User's email</param>
        /// <param name="password">User's password</param>
        /// <param name="confirmation">User's password repeat</param>
        /// <returns></returns>
        public static async Task<AuthenticationResult> Register(string email, string password, string confirmation)
        {
            // Serialized with the property names Email, Password and PasswordRepeat as they stand.
            // Whether password and confirmation match is not checked here.
            var model = new
            {
                Email = email,
                Password = password,
                PasswordRepeat = confirmation
            };

            using (var httpClient = ClientBuilder.TlsHttpClient())
            {
                httpClient.BaseAddress = new Uri(BaseGatewayUriBuilder.Build());
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

                // There is no try block, so timeouts and connection failures from PostAsync
                // propagate as exceptions instead of becoming a result.
                var responseMessage = await httpClient.PostAsync("api/Account/Register", content);

                // The failure carries only the HTTP reason phrase, not the response body.
                if (!responseMessage.IsSuccessStatusCode)
                    return new AuthenticationResult
                    {
                        Success = false,
                        Error = responseMessage.ReasonPhrase
                    };

                // A successful registration carries no token.
                return new AuthenticationResult
                {
                    Success = true
                };
            }
        }

        /// <summary>
        /// Checks if two factor authentication is enabled for the current user on the server
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> IsTwoFactorEnabledForUserAsync(string email, string password)
        {
            using (var httpClient = ClientBuilder.TlsHttpClient())
            {
                httpClient.BaseAddress = new Uri(BaseGatewayUriBuilder.Build());
                var model = new UserCredentialsViewModel()
                {
                    Email = email,
                    Password = password
                };
                var content = new StringContent(
                    JsonConvert.SerializeObject(model),
                    Encoding.UTF8, 
                    "application/json");

                // The credentials are posted as JSON. Any non-success status yields false, and
                // exceptions from the send propagate.
                var isTwoFactorEnabledForUser = await httpClient.PostAsync("api/Account/IsTwoFactorEnabledForUser", content);
                var result = isTwoFactorEnabledForUser != null && isTwoFactorEnabledForUser.IsSuccessStatusCode;
                // Only on success is the body read and deserialized as a bool. Content that cannot
                // be read as a bool makes DeserializeObject throw.
                if(result) result = JsonConvert.DeserializeObject<bool>(await isTwoFactorEnabledForUser.Content.ReadAsStringAsync());

                return result;
            }
        }

        /// <summary>
        /// Checks client certificate validity
        /// </summary>
        /// <returns></returns>
        private static bool ValidateClientCertificate()
        {
            // certificate thumbprint
            string thumbprintPattern = Regex.Replace(GeneralConstants.CertificateThumbprint, @"[^\da-fA-F]", string.Empty).ToUpper();

            // open store
            X509Store certStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            // The thumbprint above was normalized by removing non-hex characters and uppercasing,
            // so ab:cd 12 becomes ABCD12. The store is opened read-only and closed right after
            // Find. Find with validOnly true leaves out certificates whose chain does not
            // validate.
            certStore.Open(OpenFlags.ReadOnly);

            // find certificate by thumbprint
            X509Certificate2Collection certCollection = certStore.Certificates.Find(
                X509FindType.FindByThumbprint, thumbprintPattern, true);
            // close store
            certStore.Close();

            // check whether the certificate was found
            if (certCollection.Count == 0)
            {
                // the certificate has not been found - the authorization of the client is rejected
                return false;
            }

            // check if there is at least one certificate with the expected subject, followed by a trusted authority
            bool isCertTrusted = false;
            // Stops at the first certificate that passes the date and subject checks. An empty
            // result was already rejected above.
            foreach (X509Certificate2 cert in certCollection)
            {
                // check whether the client certificate is valid or not - internal checks
                if (IsValidClientCertificate(cert))
                {
                    // this is trusted certificate, break loop
                    isCertTrusted = true;
                    break;
                }
            }

            if (!isCertTrusted)
            {
                // client certificate is not trusted, connection is rejected
                return false;
            }

            // client certificate is valid and trusted, connection is allowed
            return true;
        }

        /// <summary>
        /// Check client certificate (internal details checking)
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        private static bool IsValidClientCertificate(X509Certificate2 certificate)
        {
            // validate certificate dates (current date should be between "not valid before" and "not valid after" dates)
            if (certificate == null)
                return false;
            // Compares local DateTime.Now with NotBefore and NotAfter, which X509Certificate2
            // reports in local time. Both bounds are inclusive, because only a strictly earlier or
            // strictly later time fails.
            if (DateTime.Compare(DateTime.Now, certificate.NotBefore) < 0
                || DateTime.Compare(DateTime.Now, certificate.NotAfter) > 0)
            {
                return false;
            }

            // verify certificate subject pattern
            bool correctSubject = false;
            // The subject is split on commas, and each trimmed part is compared exactly, with
            // case, to the fixed wildcard CN. A subject whose first part is that CN followed by ,
            // O=Org matches on its first part. A lowercase cn= prefix would not match.
            string[] subjectElements = certificate.Subject.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var element in subjectElements)
            {
                if (String.Compare(element.Trim(), "CN=*.service.example") == 0)
                {
                    correctSubject = true;
                    break;
                }
            }

            if (!correctSubject)
                return false;

            return true;
        }

        /// <summary>
        /// Error is set only on failures and Token only on successful token responses. A successful
        /// Register sets neither.
        /// </summary>
        public class AuthenticationResult
        {
            /// <summary>
            /// Indicates whether the authentication was successful
            /// </summary>
            public bool Success { get; set; }

            /// <summary>
            /// If an error occurred, then the server response with this error
            /// </summary>
            public string Error { get; set; }

            /// <summary>
            /// Received token
            /// </summary>
            public TokenModel Token { get; set; }
        }
    }
}
