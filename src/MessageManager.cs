/*
 * Holds localized login and connection message sets loaded from JSON, and routes notice text to an
 * optional callback, formatting it with string.Format when arguments are given.
 */
using System.IO;

public class MessageManager
{
    public delegate void MessageFunction(string msg);
    public MessageFunction CallbackFunction=null;
    public Messages.Login Login = new Messages.Login();
    public Messages.Connection Connection = new Messages.Connection();
    public void LoadMessages(string lang)
    {
        FileResult<string> text = new FileResult<string>();
        // Files come from MessagePath/<lang>/, and the same holder is reused for both reads.
        Directories.LoadFile(Path.Combine(Directories.MessagePath, lang, "login.json"), text);
        Login = UnityEngine.JsonUtility.FromJson<Messages.Login>(text.Data);
        Directories.LoadFile(Path.Combine(Directories.MessagePath, lang, "connection.json"), text);
        Connection = UnityEngine.JsonUtility.FromJson<Messages.Connection>(text.Data);
    }
    public void BroadcastMessage(MessageFunction func, string msg){
        // A null callback drops the message silently.
        if(func != null){
            func(msg);
        }
    }
    public void BroadcastMessage(MessageFunction func, string msg, params object[] args)
    {
        BroadcastMessage(func, string.Format(msg, args));
    }

    public void Notify(string msg){
        BroadcastMessage(CallbackFunction, msg);
    }
    /// <summary>
    /// Formats the text, then sends it to CallbackFunction; for example ("{0} of {1}", 2, 5) sends
    /// "2 of 5".
    /// </summary>
    public void BroadcastMessage(string msg, params object[] args)
    {
        Notify(string.Format(msg, args));
    }
}
