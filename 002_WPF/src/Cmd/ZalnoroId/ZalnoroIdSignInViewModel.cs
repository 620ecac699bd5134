/*
 * Drives a sign-in screen by reacting to messages on one topic and reporting back through
 * RequestDataSdo. An INIT message stores the server URL, client id, idp, redirect URI list,
 * instance UUID, stored refresh token and browser flags. SIGNIN, RELOGIN, QUEUED, SIGNIN_ERROR and
 * BROWSER_CLOSED then start a sign-in or update the error and busy properties bound to the view.
 * DoSignIn builds an OAuth helper from the stored settings, either exchanges the refresh token or
 * runs the browser code flow, and sends the resulting tokens as a login-result message. Errors
 * appear in ErrorMsg and ErrorMsgDetail and are also sent as log messages.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using WPF.Common;

namespace WPF.Cmd.ZalnoroId
{
    /// <summary>
    /// Result of DoSignIn. OnSignIn acts only on ErrorExchangeRefreshTokenFailed, by retrying
    /// through the browser.
    /// </summary>
    public enum DoSignInReturnStatus
    {
        Success,
        ErrorRequestAuthCodeFailed,
        ErrorExchangeAuthCodeFailed,
        ErrorExchangeRefreshTokenFailed
    };

    /// <summary>
    /// View model for the sign-in screen. The host configures it through INIT messages on the
    /// ZalnoroIdTopic and receives tokens, errors and log lines back through RequestDataSdo.
    /// </summary>
    public class ZalnoroIdSignInViewModel : ViewModelBase, IComponentRequestSdo
    {
        private string _errorMsg = "";
        /// <summary>
        /// Captured in the constructor, so the view model must be created on the UI thread for
        /// SafeOnSignInError to marshal back to it.
        /// </summary>
        private readonly Dispatcher _uiDispatcher;
        private string _errorMsgDetail = "";
        public event RequestDataSdoHandler RequestDataSdo;
        private bool _loggingIn;
        private bool _initError;

        private string mBaseUrl = "";
        private string mClientId = "";
        private string mIdp = "";
        private string mRedirectUriList = "";
        private string mInstanceUuid = "";
        /// <summary>
        /// Set by INIT, replaced after each successful exchange and cleared when a refresh exchange
        /// fails. Whether it is blank decides between refresh sign-in and browser sign-in.
        /// </summary>
        private string mRefreshToken = "";

        private const int CT_ZALNORO = 2;

        private const SdoTopic ZalnoroIdTopic = (SdoTopic)2361;
        private const SdoTopic InternalBrowserTopic = (SdoTopic)2652;
        private const SdoTopic MessageLoggingTopic = (SdoTopic)406;
        private const SdoTopic LoginVerificationTopic = (SdoTopic)815;
        private const SdoTopic LoginResultTopic = (SdoTopic)509;

        private const SdoField RequestTypeField = (SdoField)1781;
        private const SdoField TokenSignInField = (SdoField)3196;
        private const SdoField InstanceUuidField = (SdoField)3799;
        /// <summary>
        /// Used in three ways: INIT reads the stored refresh token at index 0, and the login-result
        /// message carries the access token at index 0 and the refresh token at index 1.
        /// </summary>
        private const SdoField IdTokensField = (SdoField)6140;
        private const SdoField SemiProdOrDevelField = (SdoField)9984;
        private const SdoField UrlField = (SdoField)3392;
        private const SdoField ClientIdField = (SdoField)484;
        private const SdoField IdpField = (SdoField)6863;
        private const SdoField RedirectUriField = (SdoField)2226;
        private const SdoField InternalBrowserField = (SdoField)8565;
        private const SdoField RejectReasonField = (SdoField)1073;
        private const SdoField CommandLevelField = (SdoField)1321;
        private const SdoField ErrorTextField = (SdoField)719;
        private const SdoField LoadingField = (SdoField)11631;
        private const SdoField NoAutoLoginField = (SdoField)8689;
        private const SdoField ClientTypeField = (SdoField)489;

        private const int CommandLevelOperation = 1;

        private bool mUseInternalBrowser = false;
        private bool mIsSemiProdOrDevel = false;

        public ZalnoroIdSignInViewModel()
        {
            // The command starts a browser sign-in, because OnSignIn's defaults pass autoLogin as
            // false.
            SignInCommand = new DelegateCommand(() => { OnSignIn(); });

            _uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }
        public ICommand SignInCommand { get; private set; }

        public string ErrorMsg
        {
            get { return _errorMsg; }
            set { SetField(ref _errorMsg, value); }
        }

        public string ErrorMsgDetail
        {
            get { return _errorMsgDetail; }
            set { SetField(ref _errorMsgDetail, value); }
        }

        public bool LoggingIn
        {
            get { return _loggingIn; }
            set { SetField(ref _loggingIn, value); }
        }

        public bool InitError
        {
            get { return _initError; }
            set { SetField(ref _initError, value); }
        }

        [ZalnoroComponent(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID)
        {
            // Messages on other topics are ignored but still report success.
            if (sdo.Topic != ZalnoroIdTopic)
                return true;

            // An absent request type reads as NONE and matches no case.
            ZalnoroIdRequest requestType = SdoHelper.Query(sdo, RequestTypeField, 0, ZalnoroIdRequest.NONE);
            string errorMsg;
            
            switch (requestType)
            {
                case ZalnoroIdRequest.SIGNIN:
                    if (!IsOAuthConfigValid())
                        break;

                    // The flag defaults to true when absent. Sign-in is skipped only when it is
                    // false and no refresh token is stored. Otherwise OnSignIn runs with autoLogin
                    // true, so DoSignIn uses the stored refresh token if there is one and the
                    // browser code flow if not.
                    var autoLogin = SdoHelper.Query(sdo, TokenSignInField, 0, true);

                    if (!autoLogin && String.IsNullOrWhiteSpace(mRefreshToken))
                        break;

                    OnSignIn(true, autoLogin);
                    break;

                case ZalnoroIdRequest.SIGNIN_ERROR:
                    OnSignInError(sdo);
                    break;

                case ZalnoroIdRequest.INIT:
                    mInstanceUuid = SdoHelper.Query(sdo, InstanceUuidField, 0, "");
                    mRefreshToken = SdoHelper.Query(sdo, IdTokensField, 0, "");
                    mIsSemiProdOrDevel = SdoHelper.Query(sdo, SemiProdOrDevelField, 0, false);

                    mBaseUrl = SdoHelper.Query(sdo, UrlField, 0, "");
                    mClientId = SdoHelper.Query(sdo, ClientIdField, 0, "");
                    mIdp = SdoHelper.Query(sdo, IdpField, 0, "");
                    mRedirectUriList = SdoHelper.Query(sdo, RedirectUriField, 0, "");
                    mUseInternalBrowser = SdoHelper.Query(sdo, InternalBrowserField, 0, false);

                    // Only the four OAuth settings are checked; a missing instance UUID or refresh
                    // token is accepted. On failure InitError is set and the values are shown as a
                    // generic error. Later SIGNIN messages do nothing until a valid INIT arrives.
                    if (!IsOAuthConfigValid())
                    {
                        InitError = true;
                        string errorMessage =
                        $"There is a problem with the configuration of the Zalnoro server.\n\n" +
                        $"Base URL: {mBaseUrl}\n" +
                        $"Client Id: {mClientId}\n" +
                        $"Idp: {mIdp}\n" +
                        $"Redirect URIs: {mRedirectUriList}";
                        OnSignInError(ErrorType.GenericError, errorMessage);
                    }
                    break;

                case ZalnoroIdRequest.QUEUED:
                    errorMsg = "";
                    sdo.GetAt(RejectReasonField, 0, out errorMsg);
                    // The server's reject reason is shown to the user as a friendly message with
                    // no detail text.
                    OnSignInError(ErrorType.FriendlyError, errorMsg);
                    break;

                case ZalnoroIdRequest.RELOGIN:
                    // RELOGIN always uses the browser code flow, whatever refresh token is stored.
                    OnSignIn(false);
                    break;

                case ZalnoroIdRequest.BROWSER_CLOSED:
                    LoggingIn = false;
                    break;
            }
            return true;
        }

        public virtual void RequestData(SDO request, bool v)
        {
            RequestDataSdo?.Invoke(request, v);
        }

        private void NavigateBrowser(string url)
        {
            // Set before either browser path, so the view shows the busy state while the user
            // completes the login page.
            LoggingIn = true;
            if (mUseInternalBrowser)
            {
                // use internal browser
                SDO sdo = new SDO();
                sdo.Topic = InternalBrowserTopic;
                sdo.SetAtGrow(CommandLevelField, 0, CommandLevelOperation);
                sdo.SetAtGrow(UrlField, 0, url);

                RequestData(sdo, false);
            }
            else
            {
                // use default browser    
                Uri uri;
                // Only absolute http or https URLs are handed to the system shell. Anything else
                // is reported through the dispatcher, because this method is the OAuth helper's
                // browser callback.
                if (Uri.TryCreate(url, UriKind.Absolute, out uri)
                    && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp))
                    Process.Start(url);
                else
                    SafeOnSignInError(ErrorType.GenericError, $"Invalid login URL: {url}");
            }
        }

        /// <summary>
        /// Passed to ZalnoroOAuth as its log callback, which can run off the UI thread. Invoke is
        /// synchronous, so the caller waits until the properties have been updated.
        /// </summary>
        private void SafeOnSignInError(ErrorType errorType, string errorMsg)
        {
            _uiDispatcher.Invoke(() => { OnSignInError(errorType, errorMsg); });
        }

        private void OnSignInError(ErrorType errorType, string errorMsg)
        {
            // Every error ends the sign-in attempt, so the busy flag is cleared before the message
            // is shown and logged.
            LoggingIn = false;
            LogError(errorType, errorMsg);
        }

        private void LogError(ErrorType errorType, string errorMsg)
        {
            // Friendly errors show the text itself. Generic errors show fixed support text and put
            // the text, prefixed by the instance UUID, in the detail. An ErrorType matched by
            // neither case leaves both properties unchanged. In every case the raw text is also
            // sent as a log message.
            switch (errorType)
            {
                case ErrorType.FriendlyError:
                    ErrorMsg = errorMsg;
                    ErrorMsgDetail = "";
                    break;
                case ErrorType.GenericError:
                    ErrorMsg = "If the problem persists, please copy and paste the following error message to Zalnoro support:";
                    ErrorMsgDetail = $"(Instance UUID: {mInstanceUuid}):\n{errorMsg}";
                    break;
            }

            //log
            SDO sdoLog = new SDO();
            sdoLog.Topic = MessageLoggingTopic;
            sdoLog.SetAtGrow(CommandLevelField, 0, CommandLevelOperation);
            sdoLog.SetAtGrow(ErrorTextField, 0, errorMsg);
            RequestData(sdoLog, false);
        }

        private string GetPostloginContent()
        {
            var resourceAssembly = Assembly.GetExecutingAssembly();
            var contentResourceFile = "WPF.Resources.PostLogin.html";

            // The HTML must be embedded under exactly this resource name. The stream and reader
            // are disposed once the whole text has been read.
            using (Stream resourceStream = resourceAssembly.GetManifestResourceStream(contentResourceFile))
            using (StreamReader resourceReader = new StreamReader(resourceStream))
            {
                string content = resourceReader.ReadToEnd();
                return content;
            }
        }

        public async void OnSignIn(bool autoLogin = false, bool launchBrowser = true)
        {
            DoSignInReturnStatus doSignInStatus;

            doSignInStatus = await DoSignIn(autoLogin, ConstructDefaultZalnoroOAuth);

            // A failed refresh exchange gets one retry with autoLogin false, which forces the
            // browser code flow; DoSignIn has already cleared the stored refresh token by then.
            // Other failures end here because their errors were already reported.
            if (doSignInStatus == DoSignInReturnStatus.ErrorExchangeRefreshTokenFailed)
            {
                //Retry login, this time do not auto login.
                await DoSignIn(false, ConstructDefaultZalnoroOAuth);
            }
        }

        /// <summary>
        /// Default factory passed to DoSignIn. Because DoSignIn takes the factory as a parameter, a
        /// caller can supply another IZalnoroOAuth.
        /// </summary>
        public static ZalnoroOAuth ConstructDefaultZalnoroOAuth(string baseUrl, string clientId, string idp, string instanceUuid, string redirectUriList, Action<string> browserNavigateFn, Action<ErrorType, string> logFn)
        {
            return new ZalnoroOAuth(baseUrl, clientId, idp, instanceUuid, redirectUriList, browserNavigateFn, logFn);
        }

        /// <summary>
        /// Performs login process.
        /// </summary>
        /// <param name="autoLogin">True if we wish to attempt to login using a refresh token.</param>
        /// <returns>DoSignInReturnStatus enum value.</returns>
        public virtual async Task<DoSignInReturnStatus> DoSignIn(bool autoLogin, Func<string, string, string, string, string, Action<string>, Action<ErrorType, string>, IZalnoroOAuth> zalnoroOAuthConstructFn)
        {
            ErrorMsg = "";
            ErrorMsgDetail = "";
            // NavigateBrowser and SafeOnSignInError become the helper's browser and log callbacks,
            // so URL opening and error display stay in this view model.
            IZalnoroOAuth zalnoroOAuth = zalnoroOAuthConstructFn(mBaseUrl, mClientId, mIdp, mInstanceUuid, mRedirectUriList, NavigateBrowser, SafeOnSignInError);

            zalnoroOAuth.SetPostLoginContent(GetPostloginContent());
            if (mIsSemiProdOrDevel)
            {
                zalnoroOAuth.SetTesting();
            }

            // Clean up non-disposed server instances before starting up.
            zalnoroOAuth.StopLocalAuthCodeServer();
            
            // The listener is static and stays set after a previous attempt, and
            // requestAuthorisationCode refuses to start while it is set, which is why it is
            // stopped above first. The browser flow runs when auto-login is off or no refresh
            // token is stored.
            if (!autoLogin || String.IsNullOrWhiteSpace(mRefreshToken))
            {   // Standard code authorisation login
                AuthCodeReqReturnStatus status;

                status = await zalnoroOAuth.requestAuthorisationCode();

                // Happens when user starts login process with wrong (old) login page.
                if (status != AuthCodeReqReturnStatus.Success)
                {
                    // A state mismatch means the redirect came from a login page opened by an
                    // earlier attempt. The listener is stopped and the request is repeated once
                    // with the wrong-page message enabled, so a second mismatch is reported to the
                    // user and the sign-in fails.
                    if (status == AuthCodeReqReturnStatus.WrongLoginPageAttempt)
                    {
                        // Stop the server started by the previous attempt ...
                        zalnoroOAuth.StopLocalAuthCodeServer();
                        // ... and finish login using current wrap up page.
                        if (await zalnoroOAuth.requestAuthorisationCode(true) != AuthCodeReqReturnStatus.Success)
                            return DoSignInReturnStatus.ErrorRequestAuthCodeFailed;
                    }
                    else
                        return DoSignInReturnStatus.ErrorRequestAuthCodeFailed;
                }
            }
            
            // Both paths announce loading on the verification topic before the token exchange
            // starts.
            LoggingIn = true;
            SDO reqSDO = new SDO();
            reqSDO.Topic = LoginVerificationTopic;
            reqSDO.SetAtGrow(CommandLevelField, 0, CommandLevelOperation);
            reqSDO.SetAtGrow(LoadingField, 0, true);
            RequestData(reqSDO, false);

            // This condition is the exact opposite of the one above. The refresh exchange
            // therefore runs only when no code was requested, and the code exchange runs only
            // after a successful code request.
            if (autoLogin && !String.IsNullOrWhiteSpace(mRefreshToken))
            {   // Refresh token auto login
                zalnoroOAuth.setRefreshToken(mRefreshToken);
                if (!await zalnoroOAuth.exchangeRefreshToken())
                {   // Refresh token or exchange failed, force login page usage
                    // The failed token is dropped here and in the helper, and the host is told not
                    // to auto-login, so the retry in OnSignIn goes through the browser.
                    LoggingIn = false;
                    mRefreshToken = "";
                    zalnoroOAuth.setRefreshToken("");
                    SDO sdo = new SDO();
                    sdo.Topic = LoginResultTopic;
                    sdo.SetAtGrow(CommandLevelField, 0, CommandLevelOperation);
                    sdo.SetAtGrow(NoAutoLoginField, 0, true);
                    RequestData(sdo, false);
                    return DoSignInReturnStatus.ErrorExchangeRefreshTokenFailed;
                }
            }
            else
            {   // Standard code authorisation login
                if (!await zalnoroOAuth.exchangeAuthorisationCode())
                {
                    // No message is sent here because the exchange has already logged its error
                    // through SafeOnSignInError.
                    LoggingIn = false;
                    return DoSignInReturnStatus.ErrorExchangeAuthCodeFailed;
                }
            }

            string accessToken = zalnoroOAuth.getAccessToken();
            // After a code exchange whose reply has no refresh token this becomes empty. A refresh
            // exchange without a new token keeps the old one, because the helper overwrites only
            // the tokens present in the reply.
            mRefreshToken = zalnoroOAuth.getRefreshToken();
            SDO sdoIresssid = new SDO();
            sdoIresssid.Topic = LoginResultTopic;
            sdoIresssid.SetAtGrow(CommandLevelField, 0, CommandLevelOperation);
            sdoIresssid.SetAtGrow(IdTokensField, 0, accessToken);
            sdoIresssid.SetAtGrow(IdTokensField, 1, mRefreshToken);
            sdoIresssid.SetAtGrow(ClientTypeField, 0, CT_ZALNORO);

            RequestData(sdoIresssid, false);
            return DoSignInReturnStatus.Success;
        }

        private void OnSignInError(SDO sdo)
        {
            LoggingIn = false;
            string errorMsg = "";
            sdo.GetAt(ErrorTextField, 0, out errorMsg);
            LogError(ErrorType.GenericError, errorMsg);
        }

        private bool IsOAuthConfigValid()
        {
            // All four settings must be non-blank; the instance UUID is not required.
            return !string.IsNullOrWhiteSpace(mBaseUrl)
                && !string.IsNullOrWhiteSpace(mClientId)
                && !string.IsNullOrWhiteSpace(mIdp)
                && !string.IsNullOrWhiteSpace(mRedirectUriList);
        }

        protected override void OnDispose()
        {
            // When tearing down the WPF component, we need to make sure that
            // the local auth code server instance is stopped & disposed.
            ZalnoroOAuth.StopLocalAuthCodeServerStatic();
        }
    }
}
