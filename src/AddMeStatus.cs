namespace Protocol.Login
{
    /// <summary>
    /// First byte of the server's ADDME_FAIL reply to a new character.
    /// </summary>
    public enum AddMeStatus
    {
        ADDME_MSG_OK = 0,
        ADDME_MSG_TAKEN,
        ADDME_MSG_WRONGPWD
    }
}
