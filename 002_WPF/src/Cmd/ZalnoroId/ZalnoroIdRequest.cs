namespace WPF.Cmd.ZalnoroId
{
    /// <summary>
    /// What the host asks of the sign-in view (its request type field).
    /// </summary>
    public enum ZalnoroIdRequest
    {
        NONE,
        INIT,
        SIGNIN,
        SIGNIN_ERROR,
        QUEUED,
        RELOGIN,
        BROWSER_CLOSED
    }
}
