namespace Protocol.Login
{
    /// <summary>
    /// First byte of the server's ACCNAME_SUC and ACCOUNT replies.
    /// </summary>
    public enum LoginStatus
    {
        OK = 0,
        EXISTS,
        UNKNOWN,
        WRONGPWD,
        BANNED
    }
}
