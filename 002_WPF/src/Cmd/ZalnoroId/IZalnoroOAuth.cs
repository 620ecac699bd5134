using System.Threading.Tasks;

namespace WPF.Cmd.ZalnoroId
{
    /// <summary>
    /// Kinds of sign-in error: one to show to the user as it is, and one for everything else.
    /// </summary>
    public enum ErrorType
    {
        FriendlyError,
        GenericError
    }

    /// <summary>
    /// How a request for an authorisation code ended.
    /// </summary>
    public enum AuthCodeReqReturnStatus
    {
        Success,
        LoginProcessAlreadyStarted,
        FailedToSetRedirectUri,
        OAuthAuthorizationError,
        MalformedAuthorizationResponse,
        WrongLoginPageAttempt,
        HttpListenerStopped,
        MultipleZalnoroProInstances
    }

    /// <summary>
    /// The OAuth sign-in that the sign-in view model drives (ZalnoroOAuth, or a test's own).
    /// </summary>
    public interface IZalnoroOAuth
    {
        void SetPostLoginContent(string newPostLoginContent);
        void SetTesting();
        void StopLocalAuthCodeServer();
        Task<AuthCodeReqReturnStatus> requestAuthorisationCode(bool logWrongLoginPageError = false);
        Task<bool> exchangeAuthorisationCode();
        void setRefreshToken(string refreshToken);
        Task<bool> exchangeRefreshToken();
        string getAccessToken();
        string getRefreshToken();
    }
}
