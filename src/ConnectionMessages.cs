namespace Messages
{
    /// <summary>
    /// The connection messages, filled from Messages/LANG/connection.json.
    /// </summary>
    [System.Serializable]
    public class Connection
    {
        public string CantConnect;
    }
}
