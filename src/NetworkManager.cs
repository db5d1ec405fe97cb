/*
 * Keeps one TCP connection to the game server, sends a fixed setup packet on start and turns the
 * incoming byte stream into commands. A chain of asynchronous one-byte reads picks up each command
 * code, then blocking reads fetch its length and payload on the same callback thread, and each
 * finished command is queued under a lock. Update runs on Unity's main thread and drains the queue
 * through one handler per server command, set with AddCallback, so handlers never run on the read
 * thread. Commands with no handler stay queued until one is registered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class NetworkManager : MonoBehaviour
{

    /// <summary>
    /// Client-to-server codes; each value becomes the first byte of a packet built by SockBuf.
    /// </summary>
    public enum CommandsCS
    {
        PING,
        SETUP,
        REQUESTFILE,
        CHECKNAME,
        LOGIN,
        NEWCHAR,
        DELCHAR,
        ADDME,
        FACE,
        MOVE,
        APPLY,
        EXAMINE,
        INVMOVE,
        GUITALK,
        LOCK,
        MARK,
        FIRE,
        GENERIC,
        NROF
    }

    /// <summary>
    /// Server-to-client codes, matched against the low seven bits of each incoming command byte;
    /// NROF sizes the handler table and is the first invalid code.
    /// </summary>
    public enum CommandsSC
    {
        PING,
        DRAWINFO,
        ADDME_FAIL,
        MAP2,
        DRAWINFO2,
        ITEMX,
        SOUND,
        TARGET,
        UPITEM,
        DELITEM,
        STATS,
        IMAGE,
        FACE,
        SKILLRDY,
        PLAYER,
        SPELL_LIST,
        SKILL_LIST,
        GOLEMCMD,
        ACCNAME_SUC,
        SETUP,
        DATA,
        ITEMY,
        GROUP,
        INVITE,
        GROUP_UPDATE,
        INTERFACE,
        BOOK,
        MARK,
        ACCOUNT,
        CHANNELMSG,
        NROF
    }


    public delegate void NetworkCallback(byte[] data);
    /// <summary>
    /// Indexed by CommandsSC value; each slot holds at most one handler.
    /// </summary>
    NetworkCallback[] CallbacksSC = new NetworkCallback[(int)CommandsSC.NROF];
    struct incoming_command
    {
        public CommandsSC cmd;
        public byte[] data;
    }
    /// <summary>
    /// Filled by FinishRead on the read thread and emptied by Update on the main thread, so every
    /// access takes its lock.
    /// </summary>
    List<incoming_command> callbacks_queue = new List<incoming_command>();


    TcpClient sock;
    NetworkStream ns;
    public GameObject Prefab;
    string host;
    int port;
    /// <summary>
    /// Lengths above this go through read_more, which also reads in chunks of this size.
    /// </summary>
    const int MTU = 65535; //honestly only needs to be 'unusual' for the current protocol, but if used again should be made more user-friendly.

    /// <summary>
    /// A component can't be built with new, so this factory creates it; host and port are set
    /// before Unity calls Start, which opens the connection, and DontDestroyOnLoad keeps the object
    /// across scene loads.
    /// </summary>
    public static NetworkManager Create (string host, int port){
        GameObject obj = new GameObject();
        NetworkManager network = obj.AddComponent<NetworkManager>();
        obj.name = "NetworkManager";
        network.host = host;
        network.port = port;
        DontDestroyOnLoad(obj);
        return network;
    }

    void Start()
    {
        try
        {
            // Connects synchronously; a refused or unresolved host throws SocketException, which
            // posts the CantConnect notice and destroys this object.
            sock = new TcpClient(host, port);
            if(!sock.Connected){
                Global.Messenger.Notify(Global.Messenger.Connection.CantConnect);
                Destroy(gameObject);
                return;
            }
            ns = sock.GetStream();
        }
        catch(SocketException)
        {
            Global.Messenger.Notify(Global.Messenger.Connection.CantConnect);
            Destroy(gameObject);
            return;
        }
        catch(DirectoryNotFoundException)
        {
            
            // Reports only whether /tmp exists, and returns without destroying the object.
            Global.Messenger.Notify("HAVE TMP DIR: " + Directory.Exists("/tmp").ToString());
            return;
        }

        byte[] setup = new byte[] { 0x01, 0x00, 0x8C, 0x64, 0x76, 0x20, 0x30, 0x2E, 0x31, 0x30, 0x2E, 0x38, 0x20, 0x70, 0x76, 0x20, 0x39, 0x39, 0x31, 0x30, 0x33, 0x31, 0x20, 0x73, 0x6E, 0x20, 0x33, 0x31, 0x37, 0x33, 0x7C, 0x66, 0x61, 0x33, 0x62, 0x32, 0x65, 0x38, 0x63, 0x20, 0x6D, 0x7A, 0x20, 0x31, 0x37, 0x78, 0x31, 0x37, 0x20, 0x73, 0x6B, 0x66, 0x20, 0x34, 0x32, 0x35, 0x35, 0x7C, 0x34, 0x37, 0x63, 0x30, 0x64, 0x31, 0x62, 0x30, 0x20, 0x73, 0x70, 0x66, 0x20, 0x33, 0x32, 0x37, 0x39, 0x7C, 0x36, 0x32, 0x36, 0x37, 0x33, 0x61, 0x37, 0x65, 0x20, 0x62, 0x70, 0x66, 0x20, 0x33, 0x34, 0x31, 0x37, 0x33, 0x39, 0x7C, 0x38, 0x66, 0x35, 0x34, 0x64, 0x33, 0x32, 0x34, 0x20, 0x73, 0x74, 0x66, 0x20, 0x32, 0x35, 0x38, 0x39, 0x7C, 0x62, 0x36, 0x34, 0x38, 0x30, 0x35, 0x63, 0x32, 0x20, 0x61, 0x6D, 0x66, 0x20, 0x33, 0x36, 0x31, 0x38, 0x35, 0x31, 0x7C, 0x62, 0x65, 0x39, 0x34, 0x36, 0x39, 0x30, 0x39, 0x00 };
        // The packet is sent as is, and FinishWrite completes the write.
        ns.BeginWrite(setup, 0, setup.Length, FinishWrite, setup);

        // SETUP gets its handler before reading starts; without one, the server's SETUP reply
        // would wait in the queue.
        AddCallback(CommandsSC.SETUP, DataSync.ParseSetupCmd);
        BeginRead();
    }

    void Update(){
        // The read thread adds to the queue, so both hold its lock
        lock(callbacks_queue)
            for(int i=0; i<callbacks_queue.Count; i++){
                // Handles entries in arrival order; i-- after RemoveAt keeps the index on the next
                // entry, and entries whose slot is null are skipped but kept.
                NetworkCallback func = CallbacksSC[(int)callbacks_queue[i].cmd];
                if(func != null){
                    func.Invoke(callbacks_queue[i].data);
                    callbacks_queue.RemoveAt(i);
                    i--;
                }
            }
    }

    void BeginRead()
    {
        byte[] cmd_buffer = new byte[1];
        // The buffer travels as AsyncState so FinishRead can read the code byte.
        ns.BeginRead(cmd_buffer, 0, cmd_buffer.Length, FinishRead, cmd_buffer);
    }

    void FinishRead(IAsyncResult result)
    {
        CommandsSC cmd = CommandsSC.NROF;
        int len = 0;
        // Unity's == treats a destroyed component as null, and Disconnect sets ns to null, so a
        // read that completes after either ends the chain here.
        if(this == null || ns == null)
            return;

        //Pausing for more data is not typically supported, so I'm reading across sub-FinishReads
        //This is why there's a try-catch here, it'll throw an exception if the server boots
        try{
            byte[] input = new byte[0];
            if(ns.EndRead(result) == 0)
                throw new EndOfStreamException("The server closed the connection");
            int cmd_byte = ((byte[])result.AsyncState)[0];

            // A set high bit means a 4-byte length follows, otherwise a 2-byte one; e.g. 0x93
            // gives code 19, SETUP, with a 4-byte length, while 0x03 gives MAP2 with a 2-byte
            // length.
            if((cmd_byte & 0x80) == 0x80)
            {
                cmd = (CommandsSC)(cmd_byte & 0x7f);
                byte[] len_bytes = new byte[4];
                fill_buffer(ref len_bytes, 4);
                // BitConverter decodes lengths in the machine's byte order, with no swap.
                len = BitConverter.ToInt32(len_bytes, 0);
                if(len < 0)
                    throw new InvalidDataException("Negative command length: " + len);
                // Payloads longer than MTU are read in chunks; any other length fills one
                // exact-size buffer.
                if(len > MTU)
                    input = read_more(len);
                else
                {
                    input = new byte[len];
                    fill_buffer(ref input, len);
                }
            }
            else
            {
                cmd = (CommandsSC)cmd_byte;
                byte[] len_bytes = new byte[2];
                fill_buffer(ref len_bytes, 2);
                len = BitConverter.ToUInt16(len_bytes, 0);
                input = new byte[len];
                fill_buffer(ref input, len);
            }

            // Code 0, PING, is read and dropped, never queued.
            if(cmd > 0)
            {
                if(cmd >= CommandsSC.NROF)
                    Debug.Log("Got bad cmd from server: " + cmd.ToString());
                else
                    lock(callbacks_queue)
                        callbacks_queue.Add(new incoming_command{
                            cmd = cmd,
                            data = input
                        });
            }
            // The next read starts only after a whole command is consumed, so reads never overlap;
            // after an exception this line is skipped and no further read starts.
            BeginRead(); //One we're done, do the next
        } catch(System.Exception e){
            Debug.Log("Exception on command: " + cmd.ToString() + " len: " + len);
            Debug.Log(e.ToString());
        }

    }

    /// <summary>
    /// Blocks until exactly len bytes fill buf from offset 0, looping because one Read may return
    /// fewer bytes.
    /// </summary>
    private void fill_buffer(ref byte[] buf, int len)
    {
        int total_bytes=0;
        while(total_bytes < len)
        {
            // Read waits for data, and gives 0 once the server has closed the connection
            int read = ns.Read(buf, total_bytes, len-total_bytes);
            if(read == 0)
                throw new EndOfStreamException("The server closed the connection");
            total_bytes += read;
        }
    }

    /// <summary>
    /// Collects len bytes in reads of at most MTU; e.g. len 70000 reads up to 65535 first, then the
    /// remaining 4465, and returns them as one array.
    /// </summary>
    private byte[] read_more(int len)
    {
        int total_bytes = 0;
        int left_to_read = len;
        byte[] chunk = new byte[MTU];
        using (MemoryStream buf = new MemoryStream())
        {
            while(total_bytes < len)
            {
                int read = ns.Read(chunk, 0, (left_to_read > MTU ? MTU : left_to_read));
                if(read == 0)
                    throw new EndOfStreamException("The server closed the connection");
                buf.Write(chunk, 0, read);
                total_bytes += read;
                left_to_read = len - total_bytes;
            }
            return buf.ToArray();
        }
    }

    public void Send(byte[] data)
    {
        try{
            // If ns is null after Disconnect, the exception is caught here and logged, not thrown.
            ns.BeginWrite(data, 0, data.Length, FinishWrite, null);
        } catch (Exception e){
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// Completes a write begun by Start or Send and logs any failure.
    /// </summary>
    void FinishWrite(IAsyncResult result)
    {
        try{
            ns.EndWrite(result);
        } catch (Exception e){
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// Closing and nulling ns also ends the read chain, since FinishRead returns once ns is null.
    /// </summary>
    public void Disconnect()
    {
        if(ns != null){
            ns.Close();
            ns = null;
        }
        if(sock != null){
            sock.Close();
            sock = null;
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Replaces any handler already set for cmd; a null callback is ignored, so RemoveCallback is
    /// the way to clear a slot.
    /// </summary>
    public void AddCallback(CommandsSC cmd, NetworkCallback callback)
    {
        if(callback != null)
            CallbacksSC[(int)cmd] = callback;
    }
    /// <summary>
    /// Commands for a cleared slot keep piling up in callbacks_queue until a handler is added
    /// again.
    /// </summary>
    public void RemoveCallback(CommandsSC cmd)
    {
        CallbacksSC[(int)cmd] = null;
    }
}
