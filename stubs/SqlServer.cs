// Stand-in for Microsoft SQL Server, which no registry here serves. It speaks the part of the
// TDS 7.x wire protocol that System.Data.SqlClient uses for plain queries and sp_executesql,
// and hands the SQL on to an in-memory SQLite database (Mono.Data.Sqlite), rewriting the few
// T-SQL forms that the site's queries use. Any login is accepted.
// Usage: mono SqlServer.exe PORT SCRIPT...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

/// <summary>
/// Unlike SQL Server, every connection here shares one in-memory SQLite database filled from the
/// script files. Each statement runs under a lock on that database, so statements run one at a
/// time.
/// </summary>
public class SqlServer
{
    static SqliteConnection Db;
    const string ServerName = "SqlServer";
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public static void Main(string[] Args)
    {
        Db = new SqliteConnection("Data Source=:memory:");
        Db.Open();
        for (int i = 1; i < Args.Length; i++)
        {
            new SqliteCommand(File.ReadAllText(Args[i]), Db).ExecuteNonQuery();
        }
        TcpListener Listener = new TcpListener(IPAddress.Loopback, int.Parse(Args[0]));
        Listener.Start();
        Console.WriteLine("SqlServer: 127.0.0.1:" + Args[0]);
        while (true)
        {
            TcpClient Client = Listener.AcceptTcpClient();
            new Thread(() => Serve(Client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient Client)
    {
        try
        {
            NetworkStream Stream = Client.GetStream();
            int Type;
            byte[] Msg;
            while ((Msg = ReadMessage(Stream, out Type)) != null)
            {
                BinaryWriter Out = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                if (Type == 0x12)
                {
                    // PRELOGIN: VERSION 11.0, ENCRYPTION 0x02 (not supported), terminator
                    Out.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 11, 0, 0, 0, 0, 0, 0x02 });
                }
                else if (Type == 0x10)
                {
                    Out.Write((byte)0xAD);
                    Out.Write((ushort)(10 + ServerName.Length * 2));
                    Out.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
                    WriteBVarChar(Out, ServerName);
                    Out.Write(new byte[] { 11, 0, 0, 0 });
                    Out.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
                    Out.Write(Collation);
                    Out.Write((byte)0);
                    WriteDone(Out, 0, 0);
                }
                else if (Type == 0x01)
                {
                    int Skip = BitConverter.ToInt32(Msg, 0);
                    Execute(Out, Encoding.Unicode.GetString(Msg, Skip, Msg.Length - Skip), new Dictionary<string, object>());
                }
                else if (Type == 0x03)
                {
                    ExecuteRpc(Out, Msg);
                }
                else if (Type == 0x06)
                {
                    WriteDone(Out, 0x20, 0);
                }
                Send(Stream, ((MemoryStream)Out.BaseStream).ToArray());
            }
        }
        catch (IOException)
        {
        }
        finally
        {
            Client.Close();
        }
    }

    static byte[] ReadMessage(Stream S, out int Type)
    {
        MemoryStream Msg = new MemoryStream();
        byte[] Header = new byte[8];
        Type = 0;
        do
        {
            if (!ReadFull(S, Header, 8))
            {
                return null;
            }
            Type = Header[0];
            byte[] Body = new byte[(Header[2] << 8 | Header[3]) - 8];
            if (!ReadFull(S, Body, Body.Length))
            {
                return null;
            }
            Msg.Write(Body, 0, Body.Length);
        }
        while ((Header[1] & 0x01) == 0);
        return Msg.ToArray();
    }

    static bool ReadFull(Stream S, byte[] Buffer, int Count)
    {
        for (int Got = 0, N; Got < Count; Got += N)
        {
            if ((N = S.Read(Buffer, Got, Count - Got)) <= 0)
            {
                return false;
            }
        }
        return true;
    }

    static void Send(Stream S, byte[] Data)
    {
        int Offset = 0;
        byte PacketId = 1;
        do
        {
            int Size = Math.Min(4096 - 8, Data.Length - Offset);
            bool Last = Offset + Size == Data.Length;
            S.Write(new byte[] { 0x04, (byte)(Last ? 1 : 0), (byte)((Size + 8) >> 8), (byte)(Size + 8), 0, 0, PacketId++, 0 }, 0, 8);
            S.Write(Data, Offset, Size);
            Offset += Size;
        }
        while (Offset < Data.Length);
    }

    // RPC: ALL_HEADERS, proc (0xFFFF and id 10, sp_executesql), option flags, then the parameters:
    // the statement, the declarations and the named values.
    static void ExecuteRpc(BinaryWriter Out, byte[] Msg)
    {
        BinaryReader In = new BinaryReader(new MemoryStream(Msg), Encoding.Unicode);
        In.ReadBytes(In.ReadInt32() - 4);
        // The procedure name or id is read and dropped, so every RPC request is run as
        // sp_executesql, whatever procedure it names.
        if (In.ReadUInt16() == 0xFFFF)
        {
            In.ReadUInt16();
        }
        In.ReadUInt16();
        List<string> Names = new List<string>();
        List<object> Values = new List<object>();
        while (In.BaseStream.Position < Msg.Length)
        {
            Names.Add(new string(In.ReadChars(In.ReadByte())));
            In.ReadByte();
            byte Type = In.ReadByte();
            if (Type == 0xE7)
            {
                In.ReadBytes(7);
                int Length = In.ReadUInt16();
                Values.Add(Length == 0xFFFF ? (object)DBNull.Value : Encoding.Unicode.GetString(In.ReadBytes(Length)));
            }
            else if (Type == 0x26)
            {
                In.ReadByte();
                int Length = In.ReadByte();
                Values.Add(Length == 0 ? (object)DBNull.Value : Length == 8 ? In.ReadInt64() : (long)In.ReadInt32());
            }
            else
            {
                // Only nvarchar and intn parameters are accepted. SQL Server takes many more
                // parameter types.
                throw new IOException("SqlServer: parameter type 0x" + Type.ToString("X2") + " is not supported");
            }
        }
        Dictionary<string, object> Parameters = new Dictionary<string, object>();
        for (int i = 2; i < Names.Count; i++)
        {
            Parameters[Names[i]] = Values[i];
        }
        Execute(Out, (string)Values[0], Parameters);
    }

    // The T-SQL forms of the site's queries in SQLite's words.
    static string ToSqlite(string Sql)
    {
        Sql = Regex.Replace(Sql, @"\bTOP\s+100\s+PERCENT\s+", "", RegexOptions.IgnoreCase);
        Sql = Regex.Replace(Sql, @"\+\s*(?=')|(?<=')\s*\+", "||");
        Match Top = Regex.Match(Sql, @"^\s*SELECT\s+TOP\s+(\d+)\s", RegexOptions.IgnoreCase);
        if (Top.Success)
        {
            Sql = "SELECT " + Sql.Substring(Top.Length) + " LIMIT " + Top.Groups[1].Value;
        }
        return Sql;
    }

    static void Execute(BinaryWriter Out, string Sql, Dictionary<string, object> Parameters)
    {
        BinaryWriter Result = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
        try
        {
            lock (Db)
            {
                SqliteCommand Cmd = new SqliteCommand(ToSqlite(Sql), Db);
                foreach (KeyValuePair<string, object> P in Parameters)
                {
                    Cmd.Parameters.AddWithValue(P.Key, P.Value);
                }
                // Only the first result set of a batch is sent back, where SQL Server returns
                // every one.
                using (SqliteDataReader Rdr = Cmd.ExecuteReader())
                {
                    long Rows = 0;
                    if (Rdr.FieldCount > 0)
                    {
                        Result.Write((byte)0x81);
                        Result.Write((ushort)Rdr.FieldCount);
                        for (int i = 0; i < Rdr.FieldCount; i++)
                        {
                            // Every column is described as nvarchar and each value is sent as
                            // invariant-culture text, where SQL Server sends each column with its
                            // own type.
                            Result.Write(new byte[] { 0, 0, 0, 0, 0x01, 0x00, 0xE7, 0x40, 0x1F });
                            Result.Write(Collation);
                            WriteBVarChar(Result, Rdr.GetName(i));
                        }
                        for (; Rdr.Read(); Rows++)
                        {
                            Result.Write((byte)0xD1);
                            for (int i = 0; i < Rdr.FieldCount; i++)
                            {
                                object Value = Rdr.GetValue(i);
                                if (Value is DBNull)
                                {
                                    Result.Write((ushort)0xFFFF);
                                    continue;
                                }
                                byte[] Text = Encoding.Unicode.GetBytes(Convert.ToString(Value, CultureInfo.InvariantCulture));
                                Result.Write((ushort)Text.Length);
                                Result.Write(Text);
                            }
                        }
                    }
                    else
                    {
                        Rows = Math.Max(Rdr.RecordsAffected, 0);
                    }
                    WriteDone(Result, 0x10, Rows);
                }
            }
            Out.Write(((MemoryStream)Result.BaseStream).ToArray());
        }
        catch (Exception E)
        {
            Out.Write((byte)0xAA);
            Out.Write((ushort)(4 + 1 + 1 + 2 + E.Message.Length * 2 + 1 + ServerName.Length * 2 + 1 + 4));
            // Every failure is reported as error 50000 with state 1 and class 16. SQL Server sends
            // each error's own number and severity.
            Out.Write(50000);
            Out.Write(new byte[] { 1, 16 });
            Out.Write((ushort)E.Message.Length);
            Out.Write(E.Message.ToCharArray());
            WriteBVarChar(Out, ServerName);
            Out.Write((byte)0);
            Out.Write(1);
            WriteDone(Out, 0x02, 0);
        }
    }

    static void WriteBVarChar(BinaryWriter Out, string Text)
    {
        Out.Write((byte)Text.Length);
        Out.Write(Text.ToCharArray());
    }

    static void WriteDone(BinaryWriter Out, ushort Status, long Rows)
    {
        Out.Write((byte)0xFD);
        Out.Write(Status);
        Out.Write((ushort)0xC1);
        Out.Write(Rows);
    }
}
