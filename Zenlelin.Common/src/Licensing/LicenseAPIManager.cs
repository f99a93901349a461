/*
 * Wraps a remote licensing web service reached over HTTPS through one shared static HttpClient.
 * Each public call builds its request with SetUpHttpClient, which gets the URL from BuildUrl and
 * writes Basic credentials onto the client's default headers. The call then sends the request,
 * requires a success status and turns the JSON into domain models. Any failure is logged and
 * rethrown as a plain Exception that carries an ErrorMessages text. Several calls first run
 * ValidateAPIConnection, a probe that throws if the service cannot be reached. The class also
 * turns the machine's MAC addresses into a '|'-joined string and checks that string against the
 * MACs already recorded for a license.
 */
using Ionic.Zip;
using log4net;
using Zenlelin.Common.Domain.Constants;
using Zenlelin.Common.Domain.Constants.Licensing;
using Zenlelin.Common.Domain.Models.Licensing;
using Zenlelin.Domain.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace Zenlelin.Common.Licensing
{
    /// <summary>
    /// All members are static, so every caller shares the one client, its default headers and the
    /// IsStage flag.
    /// </summary>
    public static class LicenseAPIManager
    {
        /// <summary>
        /// The logger is keyed to the declaring type, which is found through reflection.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// SetUpAuth writes this client's DefaultRequestHeaders.Authorization, so every request
        /// goes out with the credentials set by the most recent SetUpHttpClient call.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// IsStage chooses the stage or live host in BuildUrl and the stage or live credentials in
        /// SetUpHttpClient. It is false here and is never assigned elsewhere in the class, so the
        /// live settings are used.
        /// </summary>
        private static bool IsStage = false;

        /// <summary>
        /// Get list of all available licenses
        /// </summary>
        /// <returns>List of all available licenses</returns>
        public static async Task<IEnumerable<Domain.Models.Licensing.License>> GetAllLicensesAsync()
        {
            // The probe runs before the request is built. If it fails, CannotConnectToRemoteServer
            // is thrown and the listing request is never sent.
            await ValidateAPIConnection();
            // Passing true selects the credentials pair named by the isLmfwcApi flag.
            var request = SetUpHttpClient(HttpMethod.Get, LicensingConstants.LicenseManagerAPILicensesRoute, true);
            try
            {
                var response = await _httpClient
                    .SendAsync(request)
                    .ConfigureAwait(false);
                // A non-success status throws HttpRequestException, which the catch below replaces
                // with ResponseFailed.
                response.EnsureSuccessStatusCode();
                string jsonResult = await response.Content.ReadAsStringAsync();
                // The payload comes inside a Response envelope and only its Data is returned. A
                // body of JSON null makes resultModel null, so the method returns null instead of
                // throwing.
                Response<IEnumerable<Domain.Models.Licensing.License>> resultModel = JsonConvert.DeserializeObject<Response<IEnumerable<Domain.Models.Licensing.License>>>(jsonResult);
                return resultModel?.Data;
            }
            catch (Exception ex)
            {
                // Every exception from sending, the status check or parsing becomes a new
                // Exception with the same ResponseFailed text.
                _logger.Error(ErrorMessages.ResponseFailed);
                throw new Exception(ErrorMessages.ResponseFailed);
            }
        }

        #region License

        /// <summary>
        /// Get license details based on provided License key
        /// </summary>
        /// <param name="key">License key</param>
        /// <returns>License details</returns>
        public static async Task<Domain.Models.Licensing.License> GetLicenseByKeyAsync(string key)
        {
            await ValidateAPIConnection();
            // The key becomes a path segment, so for a route R and a key K the path is R/K.
            var path = string.Join("/", LicensingConstants.LicenseManagerAPILicensesRoute, key);
            var request = SetUpHttpClient(HttpMethod.Get, path, true);

            try
            {
                var response = await _httpClient
                    .SendAsync(request)
                    .ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                string jsonResult = await response.Content.ReadAsStringAsync();
                var resultModel = JsonConvert.DeserializeObject<Response<Domain.Models.Licensing.License>>(jsonResult);
                return resultModel?.Data;
            }
            catch (Exception e)
            {
                // The inner exception is passed to the logger, but callers still receive only
                // CannotGetLicense.
                _logger.Error(ErrorMessages.CannotGetLicense, e);
                throw new Exception(ErrorMessages.CannotGetLicense);
            }
        }

        /// <summary>
        /// Activate license
        /// </summary>
        /// <param name="key">License key</param>
        /// <returns>License details</returns>
        public static async Task<Domain.Models.Licensing.License> ActivateLicenseAsync(string key)
        {
            await ValidateAPIConnection();
            // This has the same shape as GetLicenseByKeyAsync but uses the activation route, and
            // activation is requested with a GET.
            var path = string.Join("/", LicensingConstants.LicenseManagerAPIActivateLicenseRoute, key);
            var request = SetUpHttpClient(HttpMethod.Get, path, true);

            try
            {
                var response = await _httpClient
                    .SendAsync(request)
                    .ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                string jsonResult = await response.Content.ReadAsStringAsync();
                var resultModel = JsonConvert.DeserializeObject<Response<Domain.Models.Licensing.License>>(jsonResult);
                return resultModel?.Data;
            }
            catch (Exception ex)
            {
                // Any failure here is reported as ActivationFailed.
                _logger.Error(ErrorMessages.ActivationFailed);
                throw new Exception(ErrorMessages.ActivationFailed);
            }
        }

        #endregion License

        #region UserminderPro Licenses

        /// <summary>
        /// Get number of displays available for a license
        /// </summary>
        /// <param name="licenseId">License Id</param>
        /// <returns>Number of available displays</returns>
        public static async Task<int> GetNumberOfMonitorsAsync(int licenseId)
        {
            // string.Join with a single value returns that value unchanged, so the path is just
            // the displays route.
            var path = string.Join("/", LicensingConstants.LicenseManagerAPIGetDisplaysRoute);
            // licenseId is sent in the query string, which BuildUrl formats as licenseId=<id>.
            var parameters = new List<KeyValuePair<string, object>> {
                new KeyValuePair<string, object>("licenseId", licenseId),
            };

            // Unlike the license calls, this request is not preceded by a connection probe.
            var request = SetUpHttpClient(HttpMethod.Get, path, true, parameters);

            try
            {
                var response = await _httpClient
                    .SendAsync(request)
                    .ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                string jsonResult = await response.Content.ReadAsStringAsync();
                var resultModel = JsonConvert.DeserializeObject<Response<string>>(jsonResult);
                // The result starts at the minimum, so an envelope with Success false yields the
                // minimum rather than an error.
                int result = LicensingConstants.MinimalAllowedNumberOfMonitors;
                if (resultModel.Success)
                {
                    // Displays is parsed through its string form, and non-numeric text makes
                    // int.Parse throw; the catch then reports CannotGetLicense.
                    result = int.Parse(resultModel.Displays.ToString());
                    // The value is clamped from below. If the minimum were 2, a reported 0 would
                    // become 2 and a reported 5 would stay 5.
                    result = result >= LicensingConstants.MinimalAllowedNumberOfMonitors ? result : LicensingConstants.MinimalAllowedNumberOfMonitors;
                }

                return result;
            }
            catch (Exception e)
            {
                _logger.Error(ErrorMessages.CannotGetLicense);
                throw new Exception(ErrorMessages.CannotGetLicense);
            }
        }

        #region Macs

        /// <summary>
        /// Add new MAC to license
        /// </summary>
        /// <param name="licenseKey">License Key</param>
        /// <param name="mac">MAC of the machine</param>
        /// <param name="licenseId">License Id</param>
        public static async Task<bool> AddMACToLicenseAsync(string licenseKey, string mac, int licenseId)
        {
            // BuildUrl joins the three parameters in this order, giving
            // license=K&mac=M&licenseId=I.
            var parameters = new List<KeyValuePair<string, object>> {
                new KeyValuePair<string, object>("license", licenseKey),
                new KeyValuePair<string, object>("mac", mac),
                new KeyValuePair<string, object>("licenseId", licenseId),
            };
            // This request carries the license credentials but has no connection probe before it.
            var request = SetUpHttpClient(HttpMethod.Get, LicensingConstants.LicenseManagerAPIAddLicenseMACsRoute, true, parameters);

            try
            {
                var response = await _httpClient
                    .SendAsync(request)
                    .ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                string jsonResult = await response.Content.ReadAsStringAsync();
                var resultModel = JsonConvert.DeserializeObject<Response<string[]>>(jsonResult);
                // Only the envelope's Success flag is returned and the Data array is ignored. A
                // null envelope throws and is reported as ActivationFailed.
                return resultModel.Success;
            }
            catch (Exception ex)
            {
                _logger.Error(ErrorMessages.ActivationFailed);
                throw new Exception(ErrorMessages.ActivationFailed);
            }
        }

        /// <summary>
        /// Get MAC by License Id
        /// </summary>
        /// <param name="licenseId">License Id</param>
        /// <returns>MAC assigned to license Id</returns>
        public static async Task<MACResponse> GetMACsByLicenseIdAsync(int licenseId)
        {
            // The probe runs first, as in the license lookups.
            await ValidateAPIConnection();
            var parameters = new List<KeyValuePair<string, object>> {
                new KeyValuePair<string, object>("licenseId", licenseId),
            };
            var request = SetUpHttpClient(HttpMethod.Get, LicensingConstants.LicenseManagerAPIGetLicenseMACsRoute, true, parameters);

            try
            {
                var response = await _httpClient
                    .SendAsync(request)
                    .ConfigureAwait(false);
                response.EnsureSuccessStatusCode();

                // Unlike the other license calls, the body is parsed straight into MACResponse
                // with no Response envelope.
                var result = JsonConvert.DeserializeObject<MACResponse>(await response.Content.ReadAsStringAsync());
                result.MaxDisplaysCount = result.MaxDisplaysCount;
                return result;
            }
            catch (Exception ex)
            {
                // The inner exception is logged, and callers get only ResponseFailed.
                _logger.Error(ErrorMessages.ResponseFailed, ex);
                throw new Exception(ErrorMessages.ResponseFailed);
            }
        }

        /// <summary>
        /// Delete MACs by license Id
        /// </summary>
        /// <param name="licenseKey">License Key</param>
        /// <param name="mac">MAC Address</param>
        /// <param name="licenseId">License Id</param>
        public static async Task<bool> DeleteMACsByLicenseIdAsync(string licenseKey, string mac, int licenseId)
        {
            // The parameters match AddMACToLicenseAsync, so the record is identified by key, MAC
            // string and license id.
            var parameters = new List<KeyValuePair<string, object>> {
                new KeyValuePair<string, object>("license", licenseKey),
                new KeyValuePair<string, object>("mac", mac),
                new KeyValuePair<string, object>("licenseId", licenseId),
            };
            // Deletion is also requested with a GET.
            var request = SetUpHttpClient(HttpMethod.Get, LicensingConstants.LicenseManagerAPIDeleteLicenseMACsRoute, true, parameters);

            try
            {
                var response = await _httpClient
                    .SendAsync(request)
                    .ConfigureAwait(false);

                response.EnsureSuccessStatusCode();

                // The payload type is object because only Success is read.
                var result = JsonConvert.DeserializeObject<Response<object>>(await response.Content.ReadAsStringAsync());
                return result.Success;
            }
            catch (Exception ex)
            {
                _logger.Error(ErrorMessages.CannotDeleteMACRecord);
                throw new Exception(ErrorMessages.CannotDeleteMACRecord);
            }
        }

        #endregion Macs

        #endregion UserminderPro Licenses

        #region Customer

        /// <summary>
        /// Get Customer by Id
        /// </summary>
        /// <param name="id">Customer Id</param>
        /// <returns>Customer</returns>
        public static async Task<Customer> GetCustomerByIdAsync(int id)
        {
            // The numeric id is appended as a path segment after the customers route.
            var path = string.Join("/", LicensingConstants.LicenseManagerAPICustomersRoute, id.ToString());
            // Passing false selects the second credentials pair, the one not used by the license
            // routes.
            var request = SetUpHttpClient(HttpMethod.Post, path, false);

            try
            {
                // The request is a POST with an empty UTF-8 JSON body. The using block disposes
                // that content once the response has been read.
                using (var content = new StringContent("", Encoding.UTF8, "application/json"))
                {
                    request.Content = content;
                    var response = await _httpClient
                        .SendAsync(request)
                        .ConfigureAwait(false);
                    response.EnsureSuccessStatusCode();
                    // The body is read as a bare JSON object with no envelope, and fields are
                    // looked up by their snake_case names.
                    var json = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    // Only the id and the first and last names are copied into the Customer.
                    var user = new Customer
                    {
                        Id = json.Value<int>("id"),
                        FirstName = json.Value<string>("first_name"),
                        LastName = json.Value<string>("last_name"),
                    };
                    return user;
                }
            }
            catch (Exception)
            {
                // Any failure becomes CannotGetCustomer, and the exception that caused it is not
                // logged.
                _logger.Error(ErrorMessages.CannotGetCustomer);
                throw new Exception(ErrorMessages.CannotGetCustomer);
            }
        }

        #endregion Customer

        #region Order

        /// <summary>
        /// Get Order by Id
        /// </summary>
        /// <param name="id">Order Id</param>
        /// <returns>Order</returns>
        public static async Task<Order> GetOrderByIdAsync(int id)
        {
            var path = string.Join("/", LicensingConstants.LicenseManagerAPIOrdersRoute, id.ToString());
            // This GET uses the second credentials pair, and its body is deserialized directly
            // into Order.
            var request = SetUpHttpClient(HttpMethod.Get, path, false);

            try
            {
                var response = await _httpClient
                    .SendAsync(request)
                    .ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                string jsonResult = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<Order>(jsonResult);
            }
            catch (Exception ex)
            {
                _logger.Error(ErrorMessages.CannotGetOrder, ex);
                throw new Exception(ErrorMessages.CannotGetOrder);
            }
        }

        #endregion Order

        /// <summary>
        /// Get MAC Addresses of current machine
        /// </summary>
        /// <returns>MAC Addresses</returns>
        public static string GetMachineMACAddress()
        {
            var resultList = new List<string>();
            var interfaceList = new List<NetworkInterface>();
            var allInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            // The first pass drops loopback and tunnel interfaces.
            foreach (var ni in allInterfaces)
            {
                if (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback && ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                {
                    interfaceList.Add(ni);
                }
            }

            // The second pass keeps only Ethernet and Wireless80211 adapters, so every other
            // interface type is left out. Adapters are not filtered by operational status.
            foreach (var item in interfaceList)
            {
                if (item.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                    item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    // PhysicalAddress.ToString gives uppercase hex with no separators, for example
                    // 001122AABBCC.
                    resultList.Add(item.GetPhysicalAddress().ToString());
                }
            }

            // Two adapters give "001122AABBCC|001122DDEEFF", and no matching adapters give an
            // empty string. Order follows GetAllNetworkInterfaces.
            return string.Join("|", resultList.ToArray());
        }

        /// <summary>
        /// Verifies current machine's MAC if can register new ones or is already registered with license key
        /// </summary>
        /// <param name="currentMACs">MAC Adresses of current machine</param>
        /// <param name="recordedMACs">MAC Addresses already assigned to license key</param>
        /// <param name="maxMACAllowed">Optional limit of machines to be registered per license key</param>
        public static async Task ValidateMACAddresses(string currentMACs, IEnumerable<string> recordedMACs, Domain.Models.Licensing.License license, int? maxMACAllowed)
        {
            // Nothing is checked when the current MAC string is empty or no MACs are recorded. The
            // limit check sits inside this branch, so an empty recorded list always passes.
            if (!string.IsNullOrEmpty(currentMACs) && recordedMACs != null && recordedMACs.Any())
            {
                bool doesMachineRegistered = false;
                foreach (var recordedMAC in recordedMACs)
                {
                    // Both sides are split on '|', the format GetMachineMACAddress produces.
                    var currentMACsList = currentMACs.Split('|');
                    var recordedMACsList = recordedMAC.Split('|');

                    // Except keeps the recorded MACs that are absent from the current ones, and an
                    // unchanged count means no overlap. For recorded "A|B" and current "B|C",
                    // Except gives {A}, and since 1 differs from 2 the machine counts as
                    // registered.
                    doesMachineRegistered = (recordedMACsList.Except(currentMACsList).Count() == recordedMACsList.Count()) ? false : true;
                    if (doesMachineRegistered)
                    {
                        // The whole matching entry is deleted on the server. The break means at
                        // most one record is removed per call.
                        await DeleteMACsByLicenseIdAsync(license.LicenseKey, recordedMAC, license.Id);
                        break;
                    }
                }

                // A null limit falls back to MaxActivatedMACs.
                int maxMACAllowedValue = maxMACAllowed ?? LicensingConstants.MaxActivatedMACs;
                // With a limit of 3, three recorded entries and no match, this throws
                // LicenseKeyMachineLimitReached. If a match was found, no exception is thrown.
                if (recordedMACs.Count() == maxMACAllowedValue && !doesMachineRegistered)
                {
                    throw new Exception(ErrorMessages.LicenseKeyMachineLimitReached);
                }
            }
        }

        /// <summary>
        /// Validates connection with zenleLin.i Web&Cloud API
        /// </summary>
        private static async Task ValidateAPIConnection()
        {
            // The probe GETs the first-version route with the second credentials pair. Both the
            // request and the response are disposed.
            using (var request = SetUpHttpClient(HttpMethod.Get, LicensingConstants.LicenseManagerAPIFirstVersionRoute, false))
            {
                try
                {
                    using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
                    {
                        response.EnsureSuccessStatusCode();
                    }
                }
                catch (Exception)
                {
                    // Every probe failure, whether a network error or a bad status, surfaces as
                    // CannotConnectToRemoteServer.
                    _logger.Error(ErrorMessages.CannotConnectToRemoteServer);
                    throw new Exception(ErrorMessages.CannotConnectToRemoteServer);
                }
            }
        }

        /// <summary>
        /// Builds url for request
        /// </summary>
        /// <param name="path">Route path</param>
        /// <param name="parameters">List of parameters</param>
        /// <returns>Url</returns>
        private static UriBuilder BuildUrl(string path, IEnumerable<KeyValuePair<string, object>> parameters = null)
        {
            // The host comes from IsStage, the scheme from a shared constant, and the path is used
            // as given.
            var ub = new UriBuilder()
            {
                Host = IsStage ? LicensingConstants.RenmeMexWebSiteStageHost : LicensingConstants.RenmeMexWebSiteLiveHost,
                Path = path,
                Scheme = CommonConstants.HttpsUriSchema,
            };

            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    // The key and value are inserted by string interpolation, so the value's
                    // ToString form is what appears in the query.
                    string param = $"{parameter.Key}={parameter.Value}";
                    // The Query getter returns the text with a leading '?'. Substring(1) strips it
                    // before appending so it is not doubled. For example, "?licenseId=5" plus
                    // mac=X becomes "licenseId=5&mac=X".
                    if (ub.Query?.Length > 1)
                    {
                        ub.Query = $"{ub.Query.Substring(1)}&{param}";
                    }
                    else
                    {
                        ub.Query = $"{param}";
                    }
                }
            }

            return ub;
        }

        /// <summary>
        /// Authenticates the http client using login password
        /// </summary>
        /// <param name="login">Login</param>
        /// <param name="password">Password</param>
        private static void SetUpAuth(string login, string password)
        {
            // The pair is joined as login:password and then Base64-encoded from its
            // Encoding.Default bytes, the Basic scheme's format.
            var encodedAuthenticationCode = string.Join(":", login, password);
            // Setting the header replaces any earlier Authorization value on the shared client.
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.Default.GetBytes(encodedAuthenticationCode)));
        }

        /// <summary>
        /// Sets up the http client before start execution
        /// </summary>
        /// <param name="method">HttpMethod</param>
        /// <param name="path">Path</param>
        /// <param name="isLmfwcApi">TRUE if Lmfwc API otherwise Woo Commerce</param>
        /// <param name="parameters">List of parameters</param>
        /// <returns>Http Request</returns>
        private static HttpRequestMessage SetUpHttpClient(HttpMethod method, string path, bool isLmfwcApi, IEnumerable<KeyValuePair<string, object>> parameters = null)
        {
            var url = BuildUrl(path, parameters);
            var request = new HttpRequestMessage(method, url.Uri);

            // IsStage and isLmfwcApi together pick one of four credentials pairs from
            // LicensingConstants.
            if (IsStage)
            {
                if (isLmfwcApi)
                {
                    SetUpAuth(LicensingConstants.lmfwcApiLoginStageKey, LicensingConstants.lmfwcApiPasswordStageKey);
                }
                else
                {
                    SetUpAuth(LicensingConstants.WooCommerceApiLoginStageKey, LicensingConstants.WooCommerceApiPasswordStageKey);
                }
            }
            else
            {
                if (isLmfwcApi)
                {
                    SetUpAuth(LicensingConstants.lmfwcApiLoginLiveKey, LicensingConstants.lmfwcApiPasswordLiveKey);
                }
                else
                {
                    SetUpAuth(LicensingConstants.WooCommerceApiLoginLiveKey, LicensingConstants.WooCommerceApiPasswordLiveKey);
                }
            }

            // The returned request holds no credentials of its own, because they live on the
            // client's default headers. It should therefore be sent before any other
            // SetUpHttpClient call switches to a different pair.
            return request;
        }
    }
}
