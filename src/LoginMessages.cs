namespace Messages
{
    /// <summary>
    /// The login, account and character messages, filled from Messages/LANG/login.json.
    /// </summary>
    [System.Serializable]
    public class Login
    {
        public string UnknownUsername;
        public string PasswordIncorrect;
        public string AccountBanned;
        public string ServerError;
        public string AccountNameInvalid;
        public string AccountPasswordInvalid;
        public string PasswordMismatch;
        public string AccountNameTaken;
        public string InvalidCharName;
        public string CharNameTaken;
        public string EnterReclaimPass;
    }
}
