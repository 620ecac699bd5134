/*
 * Runs an OAuth authorization-code sign-in with a PKCE S256 challenge, plus refresh-token renewal,
 * against the server's authorize and token endpoints. requestAuthorisationCode opens a local
 * HttpListener on the first usable redirect URI and sends the browser to the login page through a
 * callback. It then waits for one redirect, answers it with PostLoginContent and keeps the
 * returned code and verifier. exchangeAuthorisationCode or exchangeRefreshToken then posts a form
 * to the token endpoint through requestTokens, which stores whichever tokens the JSON reply
 * contains. Handled errors go to the log callback instead of being thrown, and the listener sits
 * in a static field shared by all instances.
 */
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace WPF.Cmd.ZalnoroId
{
    public class ZalnoroOAuth : IZalnoroOAuth
    {
        private string mClientId = "";
        private string mIdp = "";
        private string mAuthorisationEndpoint = "";
        private string mTokenEndpoint = "";
        private string mInstanceUuid = "";

        private string mCode = "";
        private string mCodeVerifier = "";
        private string mRedirectUri = "";
        private string mAccessToken = "";
        private string mRefreshToken = "";

        public string PostLoginContent { get; set;} = "Okta login successful";
        private string[] mRedirectUriList;
        private Action<string> mBrowserNavigateFn;
        private Action<ErrorType, string> mLogFn;

        private bool mTesting = false;

        /// <summary>
        /// Static, so one listener is shared across instances. While it is non-null,
        /// requestAuthorisationCode refuses to start, and only StopLocalAuthCodeServerStatic sets
        /// it back to null.
        /// </summary>
        private static HttpListener mLocalAuthCodeServer;

        // Constants for local/pre/dev environments only
        private const string TestingState = "ya_hfWDoM8Df6AeFxUOGOA";
        /// <summary>
        /// Used only after SetTesting: a redirect carrying this state is accepted and paired with
        /// this verifier.
        /// </summary>
        private const string TestingCodeVerifier = "lPvgPMAIWXjIzn6H6nZXm-BiYAWlRnKXDhrfvGw3_dU";

        public void SetPostLoginContent(string newPostLoginContent)
        {
            PostLoginContent = newPostLoginContent;
        }

        public ZalnoroOAuth(string baseUrl, string clientId, string idp, string instanceUuid, string redirectUriList, Action<string> browserNavigateFn, Action<ErrorType, string> logFn)
        {
            mClientId = clientId;
            mIdp = idp;
            mInstanceUuid = instanceUuid;
            // Redirect URIs are separated by semicolons and tried in order, so "a;b" gives two
            // candidates. Each endpoint is the base URL with a path appended, with no handling of
            // slashes.
            mRedirectUriList = redirectUriList.Split(';');
            mAuthorisationEndpoint = baseUrl + "/v1/authorize";
            mTokenEndpoint = baseUrl + "/v1/token";
            mBrowserNavigateFn = browserNavigateFn;
            mLogFn = logFn;
        }

        public void SetTesting()
        {
            mTesting = true;
        }

        public async Task<AuthCodeReqReturnStatus> requestAuthorisationCode(bool logWrongLoginPageError=false)
        {
            int responseCode = 0;
            string errorMsg;

            // The field stays set after the listener below is disposed, so a second call on any
            // instance ends here until StopLocalAuthCodeServerStatic clears it.
            if (mLocalAuthCodeServer != null)
            {
                errorMsg = "A login process had already started. Please try again later.";
                mLogFn?.Invoke(ErrorType.FriendlyError, errorMsg);
                return AuthCodeReqReturnStatus.LoginProcessAlreadyStarted;
            }

            // 32 random bytes encode to 43 unpadded base64url characters, for both the state and
            // the PKCE verifier. The challenge is the base64url SHA-256 of the verifier, and only
            // the challenge appears in the login URL.
            string state = genRandomBase64Url(32);
            string codeVerifier = genRandomBase64Url(32);
            string codeChallenge = Base64UrlEncoder.Encode(getSha256(codeVerifier));

            // Listener error 183 moves on to the next redirect URI, and any other listener error
            // returns HttpListenerStopped. mRedirectUri keeps the URI that worked, for use in the
            // token exchange.
            foreach (var redirectUri in mRedirectUriList)
            {
                mRedirectUri = redirectUri;
                try
                {
                    using (mLocalAuthCodeServer = new HttpListener())
                    {
                        try
                        {
                            // An invalid prefix ends the whole request instead of trying the next
                            // URI.
                            mLocalAuthCodeServer.Prefixes.Add(mRedirectUri);
                        }
                        catch (ArgumentException add_error)
                        {
                            errorMsg = $"Failed to set redirect uri '{mRedirectUri}' for Local Auth Code Server - an ArgumentException was thrown: {add_error.Message}";
                            mLogFn?.Invoke(ErrorType.GenericError, errorMsg);
                            return AuthCodeReqReturnStatus.FailedToSetRedirectUri;
                        }

                        mLocalAuthCodeServer.Start();

                        // Only the redirect URI is escaped; the other query values are inserted as
                        // they are.
                        string loginUrl = $"{mAuthorisationEndpoint}?response_type=code&scope=openid%20offline_access%20ue2%20profile&redirect_uri={Uri.EscapeDataString(mRedirectUri)}&client_id={mClientId}&state={state}&code_challenge={codeChallenge}&code_challenge_method={"S256"}&idp={mIdp}&device_token={mInstanceUuid}";
                        mBrowserNavigateFn(loginUrl);

                        // Waits for exactly one request on the listener and handles only that one.
                        var localServerContext = await mLocalAuthCodeServer.GetContextAsync();
                        var localServerContextResponse = localServerContext.Response;

                        // Prepare content to be shown to our user
                        byte[] postLoginContentInBytes = Encoding.UTF8.GetBytes(PostLoginContent);
                        // The length is set before writing. The page is also sent before the query
                        // is checked, so the browser shows PostLoginContent even when the reply
                        // carries an error.
                        localServerContextResponse.ContentLength64 = postLoginContentInBytes.Length;

                        // Flush our content
                        System.IO.Stream authCodeResponseOutput = localServerContextResponse.OutputStream;
                        await authCodeResponseOutput.WriteAsync(postLoginContentInBytes, 0, postLoginContentInBytes.Length).ContinueWith(task =>
                        {
                            authCodeResponseOutput.Close();
                        });

                        // Handle errors from the authorisation server
                        var authResponseError = localServerContext.Request.QueryString.Get("error");
                        if (authResponseError != null)
                        {
                            var authResponseErrorDescription = localServerContext.Request.QueryString.Get("error_description");
                            string errorDescription = authResponseErrorDescription != null ? authResponseErrorDescription : "";
                            errorMsg = $"OAuth authorization error: {authResponseError}. {errorDescription}";
                            mLogFn?.Invoke(ErrorType.GenericError, errorMsg);
                            return AuthCodeReqReturnStatus.OAuthAuthorizationError;
                        }

                        if (localServerContext.Request.QueryString.Get("code") == null ||
                            localServerContext.Request.QueryString.Get("state") == null)
                        {
                            errorMsg = $"Malformed authorization response. {localServerContext.Request.QueryString}";
                            mLogFn?.Invoke(ErrorType.GenericError, errorMsg);
                            return AuthCodeReqReturnStatus.MalformedAuthorizationResponse;
                        }

                        var code = localServerContext.Request.QueryString.Get("code");
                        var receivedState = localServerContext.Request.QueryString.Get("state"); 
                     
                        // In testing mode, a reply carrying the fixed test state is checked
                        // against that state and later exchanged with the fixed verifier instead
                        // of the generated pair.
                        if (mTesting && receivedState == TestingState)
                        {
                            state = TestingState;
                            codeVerifier = TestingCodeVerifier;
                        }

                        // A different state means the redirect belongs to some other login page.
                        // The caller's logWrongLoginPageError decides whether the user is told.
                        if (receivedState != state)
                        {
                            if (logWrongLoginPageError)
                            {
                                errorMsg = "You have attempted to log in using the wrong login window. Please close all login windows in your browser and try again.";
                                mLogFn?.Invoke(ErrorType.FriendlyError, errorMsg);
                            }
                            return AuthCodeReqReturnStatus.WrongLoginPageAttempt;
                        }

                        // Code and verifier are kept only after every check passes;
                        // exchangeAuthorisationCode uses them.
                        mCode = code;
                        mCodeVerifier = codeVerifier;
                    }
                    
                    // Reset so that a 183 on an earlier URI does not count once a later URI
                    // succeeds.
                    responseCode = 0;
                }
                catch (HttpListenerException http_httpListenerExec)
                {
                    responseCode = http_httpListenerExec.NativeErrorCode;
                    if (http_httpListenerExec.NativeErrorCode == 183)
                    {   // 183, other instances of pro are running
                        continue;
                    }
                    else
                        return AuthCodeReqReturnStatus.HttpListenerStopped;
                }
                break;
            }

            // Reached with 183 only when the last URI failed that way, because a success on any
            // URI breaks out of the loop first.
            if (responseCode == 183)
            {
                errorMsg = "You may have multiple instances of Zalnoro Pro open. Please close all Zalnoro Pro applications and try again.";
                mLogFn?.Invoke(ErrorType.FriendlyError, errorMsg);
                return AuthCodeReqReturnStatus.MultipleZalnoroProInstances;
            }
            return AuthCodeReqReturnStatus.Success;
        }

        public async Task<bool> exchangeAuthorisationCode()
        {
            string errorMsg;

            // mCode is empty until a code request succeeds, and the exchange below clears it
            // again, so each code can be exchanged only once.
            if (mCode == "")
            {
                errorMsg = "Cannot exchange an empty authorisation code!";
                mLogFn?.Invoke(ErrorType.GenericError, errorMsg);
                return false;
            }

            var tokenRequestParams = new Dictionary<string, string>
            {
                { "code", mCode },
                { "code_verifier", mCodeVerifier },
                { "redirect_uri", mRedirectUri },
                { "client_id", mClientId },
                { "grant_type", "authorization_code" }
            };

            var ok = await requestTokens(tokenRequestParams);

            // Cleared whether or not the request succeeded.
            mCode = "";
            mCodeVerifier = "";

            return ok;
        }

        public void setRefreshToken(string refreshToken)
        {
            mRefreshToken = refreshToken;
        }

        public async Task<bool> exchangeRefreshToken()
        {
            string errorMsg;
            if (mRefreshToken == "")
            {
                errorMsg = "Cannot exchange an empty refresh token!";
                mLogFn?.Invoke(ErrorType.GenericError, errorMsg);
                return false;
            }

            var tokenRequestParams = new Dictionary<string, string>
            {
                { "refresh_token", mRefreshToken },
                { "redirect_uri", mRedirectUri },
                { "client_id", mClientId },
                { "grant_type", "refresh_token" },
                { "scope", "openid offline_access ue2 profile" }
            };

            return await requestTokens(tokenRequestParams);
        }

        public async Task<bool> requestTokens(Dictionary<string, string> tokenRequestParams)
        {
            // The handler and client are built per call and use the current Windows credentials.
            // The client is disposed in the finally block on every path.
            var tokenRequestClientHttpHandler = new HttpClientHandler();
            tokenRequestClientHttpHandler.UseDefaultCredentials = true;
            var tokenRequestClient = new HttpClient(tokenRequestClientHttpHandler);
            try
            {
                var tokenRequestContent = new FormUrlEncodedContent(tokenRequestParams);
                HttpResponseMessage tokenResponse = await tokenRequestClient.PostAsync(mTokenEndpoint, tokenRequestContent);

                var tokenResponseContent = await tokenResponse.Content.ReadAsStringAsync();

                // Any status other than 200 fails, and the log records the grant type, the numeric
                // status and the reply body.
                if (tokenResponse.StatusCode != HttpStatusCode.OK)
                {
                    string grantType = tokenRequestParams["grant_type"];
                    string errorMsg = $"Failed to request authentication tokens (grant type {grantType}) - HTTP status {(int)tokenResponse.StatusCode}: {tokenResponseContent}";
                    mLogFn?.Invoke(ErrorType.GenericError, errorMsg);
                    return false;
                }

                // Each token is read separately. A missing key leaves that token's previous value
                // in place and still counts as success.
                var outputDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(tokenResponseContent);

                try
                {
                    mAccessToken = outputDictionary["access_token"];
                }
                catch (KeyNotFoundException)
                {
                    // Some Okta authorisation policies may not return an access token as part
                    // of the authorisation request - this is OK, as the Binder will do that exchange.
                }

                try
                {
                    mRefreshToken = outputDictionary["refresh_token"];
                }
                catch (KeyNotFoundException)
                {
                    // Some Okta authorisation policies may not return a refresh token
                    // either (same deal).
                }
            }
            catch (HttpRequestException http_requestExec)
            {
                string errorMsg = $"Failed to request authentication tokens - HttpRequestException was thrown: {http_requestExec.Message}, Inner Exception {http_requestExec.InnerException?.Message}, Endpoint: {mTokenEndpoint}";
                mLogFn?.Invoke(ErrorType.GenericError, errorMsg);
                return false;
            }
            catch (UriFormatException uri_formatEx)
            {
                // The stack trace is base64 encoded into the logged message.
                string base64JsonResult = base64Encode(uri_formatEx.StackTrace);
                string errorMsg = $"Failed to request authentication tokens - UriFormatException was thrown: {uri_formatEx.Message}, Details: {base64JsonResult}";
                mLogFn?.Invoke(ErrorType.GenericError, errorMsg);
                return false;
            }
            finally
            {
                tokenRequestClient.Dispose();
            }
            return true;
        }

        private static string base64Encode(String msg)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(msg));
        }

        public string getAccessToken()
        {
            return mAccessToken;
        }

        public string getRefreshToken()
        {
            return mRefreshToken;
        }

        public static string genRandomBase64Url(uint size)
        {
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            byte[] digest = new byte[size];
            rng.GetBytes(digest);
            return Base64UrlEncoder.Encode(digest);
        }

        public static byte[] getSha256(string hashStr)
        {
            // Each character is cast to a byte, which keeps only its low 8 bits. Every character
            // of a base64url verifier is ASCII, so this equals its ASCII bytes.
            byte[] hashBytes = new byte[hashStr.Length];
            for (int i = 0; i < hashBytes.Length; i++)
            {
                hashBytes[i] = (byte)hashStr[i];
            }

            SHA256 mySHA256 = SHA256Managed.Create();

            return mySHA256.ComputeHash(hashBytes);
        }

        public void StopLocalAuthCodeServer()
        {
            StopLocalAuthCodeServerStatic();
        }

        /// <summary>
        /// Static method that stops the HttpListener used to serve the local auth code
        /// post-auth redirect.
        /// </summary>
        public static void StopLocalAuthCodeServerStatic()
        {
            // Stop runs only on a listener that is still listening. The field is cleared either
            // way, which lets the next code request start.
            if ((mLocalAuthCodeServer != null) && mLocalAuthCodeServer.IsListening)
            {
                mLocalAuthCodeServer.Stop();
            }
            mLocalAuthCodeServer = null;
        }
    }
}
