/*
 * Builds outgoing packets and parses incoming payloads over one byte list. Writers append values,
 * and Finish then puts the command byte and, for variable-length packets, a length field in front.
 * Readers consume bytes from the front, so fields must be read in exactly the order they were
 * sent, and Size tells how many bytes remain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

public class SockBuf
{

    byte cmd;
    bool fixed_len;
    List<byte> buf;
    public int Size { get=>buf.Count; }

    /// <summary>
    /// For building packets; with fixed_len false, Finish adds a length field.
    /// </summary>
    public SockBuf(NetworkManager.CommandsCS command, bool fixed_len = true)
    {
        this.buf = new List<byte>();
        this.cmd = (byte)command;
        this.fixed_len = fixed_len;
    }

    /// <summary>
    /// For parsing a received payload; cmd and fixed_len keep their defaults.
    /// </summary>
    public SockBuf(byte[] buf){
        this.buf = new List<byte>(buf);
    }

    //Getters
    public byte GetByte()
    {
        byte ret = buf[0];
        buf.RemoveAt(0); //yes this is O(n)
        return ret;
    }

    public sbyte GetSByte()
    {
        sbyte ret = (sbyte)buf[0];
        buf.RemoveAt(0); //yes this is O(n)
        return ret;
    }

    public int GetInt(){
        // Multi-byte reads use BitConverter in the machine's byte order, and GetRange throws if
        // fewer bytes remain.
        int value = BitConverter.ToInt32(buf.GetRange(0, 4).ToArray(), 0);
        buf.RemoveRange(0, 4);
        return value;
    }
    public UInt32 GetUInt32(){
        // Read as signed, then cast, so the bytes FF FF FF FF give 4294967295.
        int value = BitConverter.ToInt32(buf.GetRange(0, 4).ToArray(), 0);
        buf.RemoveRange(0, 4);
        return (uint)value;
    }
    public string GetString(){
        // Reads up to the first zero byte and drops that terminator; with no zero it takes
        // everything. E.g. 'h','i',0,5 gives "hi" and leaves 5.
        int index = buf.IndexOf(0);
        byte[] bytes;
        if(index < 0)
            bytes = buf.GetRange(0, buf.Count).ToArray();
        else
            bytes = buf.GetRange(0, index).ToArray();
        string s = Encoding.ASCII.GetString(bytes);
        buf.RemoveRange(0, index < 0 ? buf.Count : index+1);

        return s;
    }
    public string GetString(int len){
        byte[] bytes = buf.GetRange(0, len).ToArray();
        string s = Encoding.ASCII.GetString(bytes);
        buf.RemoveRange(0, len);
        return s;
    }
    public short GetShort(){
        short value = BitConverter.ToInt16(buf.GetRange(0, 2).ToArray(), 0);
        buf.RemoveRange(0, 2);
        return value;
    }

    public ushort GetUShort(){
        ushort value = (ushort)BitConverter.ToInt16(buf.GetRange(0, 2).ToArray(), 0);
        buf.RemoveRange(0, 2);
        return value;
    }

    public MemoryStream GetStream(){
        // Copies the unread bytes without consuming them.
        return new MemoryStream(buf.ToArray());
    }

    public byte[] GetByteArray(){
        return buf.ToArray();
    }

    //Setters
    public void AddBytes(byte[] bytes){
        buf.AddRange(bytes);
    }

    public void AddByte(byte data){
        buf.Add(data);
    }

    public void AddInt(int data)
    {
        buf.AddRange(BitConverter.GetBytes(data));
    }
    public void AddShort(short data)
    {
        buf.AddRange(BitConverter.GetBytes(data));
    }
    public void AddString(string str)
    {
        buf.AddRange(Encoding.ASCII.GetBytes(str));
        // Zero terminator, which GetString looks for.
        buf.Add(0);
    }

    /// <summary>
    /// Mutates buf, so it should be called once. For a variable-length packet over 65535 bytes it
    /// sets the command's high bit and adds a 4-byte length, otherwise a 2-byte one, both swapped
    /// to network order; e.g. AddString("ab") then Finish gives cmd, 0x00, 0x03, 'a', 'b', 0.
    /// </summary>
    public byte[] Finish(){
        if(!fixed_len) {
            if(buf.Count > 65535)
            {
                cmd |= 0x80;
                buf.InsertRange(0, BitConverter.GetBytes((UInt32)IPAddress.HostToNetworkOrder(buf.Count)));
            }
            else
                buf.InsertRange(0, BitConverter.GetBytes((UInt16)IPAddress.HostToNetworkOrder((short)buf.Count)));
        }
        buf.Insert(0, cmd); //add command to the beginning
        return buf.ToArray();
    }
}
