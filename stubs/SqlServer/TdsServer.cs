// Stands in for Microsoft SQL Server: a TDS listener on 127.0.0.1 that speaks enough of the protocol for
// System.Data.SqlClient (pre-login without encryption, SQL login, SQL batches, RPC sp_executesql, transaction
// manager requests) and hands each statement to SQLite through SqliteBackend.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Acts as a SQL Server for System.Data.SqlClient that listens only on the loopback address and
    /// checks every login against the single name and password passed to Start, not against server
    /// logins. Each connection runs on its own background thread with its own SQLite-backed
    /// session.
    /// </summary>
    public static class TdsServer
    {
        #region Fields
        internal static string DataFolder, Login, Password;
        #endregion

        /// <summary>Starts listening on 127.0.0.1:vintPort (0 = any free port); returns the port. Each database is one SQLite file in vstrDataFolder.</summary>
        public static int Start(int vintPort, string vstrDataFolder, string vstrLogin, string vstrPassword)
        {
            DataFolder = vstrDataFolder; Login = vstrLogin; Password = vstrPassword;
            Directory.CreateDirectory(vstrDataFolder);
            SqliteBackend.RegisterFunctions();
            TcpListener objListener = new TcpListener(IPAddress.Loopback, vintPort);
            objListener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient objClient = objListener.AcceptTcpClient();
                        new Thread(() => new TdsSession(objClient).Run()) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)objListener.LocalEndpoint).Port;
        }
    }

    /// <summary>A result column: TDS type code, size in characters/bytes (-1 = MAX), precision, scale.</summary>
    internal class TdsColumn
    {
        public string Name; public byte Type; public int Size; public byte Precision, Scale;
    }

    internal class TdsSession
    {
        #region Fields
        private static int mintNextSpid = 51;
        private static long mlngNextTransaction;
        private readonly TcpClient mobjClient;
        private readonly NetworkStream mobjStream;
        private readonly int mintSpid = Interlocked.Increment(ref mintNextSpid);
        private int mintPacketSize = 4096;
        private long mlngTransaction;
        private string mstrLoginDatabase;
        private SqliteBackend mobjDb;
        private static readonly byte[] mbytCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        #endregion

        public TdsSession(TcpClient vobjClient) { mobjClient = vobjClient; mobjStream = vobjClient.GetStream(); }

        public void Run()
        {
            try
            {
                byte bytType, bytStatus; byte[] bytData;
                while ((bytData = ReadMessage(out bytType, out bytStatus)) != null)
                {
                    if ((bytStatus & 0x18) != 0 && mobjDb != null) { mobjDb.Reset(mstrLoginDatabase); mlngTransaction = 0; }
                    // Message types without a case here get no reply at all, so a client that
                    // sends one waits indefinitely, whereas SQL Server answers every request type
                    // it supports.
                    switch (bytType)
                    {
                        case 0x12: SendPreLogin(); break;
                        case 0x10: if (!DoLogin(bytData)) return; break;
                        case 0x01: int intHeaders = BitConverter.ToInt32(bytData, 0);
                            Respond(mobjDb.Execute(Encoding.Unicode.GetString(bytData, intHeaders, bytData.Length - intHeaders), null), false); break;
                        case 0x03: DoRpc(bytData); break;
                        case 0x0E: DoTransaction(bytData); break;
                        // The attention acknowledgement cancels nothing, because each batch has
                        // already run to completion before the next packet is read; SQL Server
                        // instead stops the request still running.
                        case 0x06: BinaryWriter w = new BinaryWriter(new MemoryStream()); Done(w, 0xFD, 0x20, 0, 0); Send(w); break;
                    }
                }
            }
            catch (Exception) { }
            finally { if (mobjDb != null) mobjDb.Dispose(); mobjClient.Close(); }
        }

        #region Packets
        private byte[] ReadExact(int vintCount)
        {
            byte[] bytBuffer = new byte[vintCount]; int intRead = 0;
            while (intRead < vintCount) { int n = mobjStream.Read(bytBuffer, intRead, vintCount - intRead); if (n <= 0) return null; intRead += n; }
            return bytBuffer;
        }

        private byte[] ReadMessage(out byte rbytType, out byte rbytStatus)
        {
            MemoryStream objMessage = new MemoryStream(); rbytType = 0; rbytStatus = 0; bool blnFirst = true;
            while (true)
            {
                byte[] bytHeader = ReadExact(8); if (bytHeader == null) return null;
                rbytType = bytHeader[0]; if (blnFirst) rbytStatus = bytHeader[1]; blnFirst = false;
                byte[] bytBody = ReadExact(((bytHeader[2] << 8) | bytHeader[3]) - 8); if (bytBody == null) return null;
                objMessage.Write(bytBody, 0, bytBody.Length);
                if ((bytHeader[1] & 0x01) != 0) return objMessage.ToArray();
            }
        }

        private void Send(BinaryWriter w)
        {
            byte[] bytData = ((MemoryStream)w.BaseStream).ToArray(); int intPos = 0; byte bytId = 1;
            do
            {
                int intLen = Math.Min(mintPacketSize - 8, bytData.Length - intPos);
                bool blnLast = intPos + intLen >= bytData.Length;
                byte[] bytPacket = new byte[intLen + 8];
                bytPacket[0] = 0x04; bytPacket[1] = (byte)(blnLast ? 1 : 0);
                bytPacket[2] = (byte)((intLen + 8) >> 8); bytPacket[3] = (byte)(intLen + 8);
                bytPacket[4] = (byte)(mintSpid >> 8); bytPacket[5] = (byte)mintSpid; bytPacket[6] = bytId++;
                Buffer.BlockCopy(bytData, intPos, bytPacket, 8, intLen);
                mobjStream.Write(bytPacket, 0, bytPacket.Length);
                intPos += intLen;
            } while (intPos < bytData.Length);
        }
        #endregion

        #region Requests
        private void SendPreLogin()
        {
            // VERSION 11.0.2100, ENCRYPTION = NOT_SUP, INSTOPT = 0, MARS = 0
            byte[] bytData = { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 11, 0, 0x08, 0x34, 0, 0, 2, 0, 0 };
            BinaryWriter w = new BinaryWriter(new MemoryStream()); w.Write(bytData); Send(w);
        }

        private static string LoginString(byte[] d, int vintPos)
        {
            return Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, vintPos), BitConverter.ToUInt16(d, vintPos + 2) * 2);
        }

        private bool DoLogin(byte[] d)
        {
            int intPacketSize = BitConverter.ToInt32(d, 8);
            mintPacketSize = intPacketSize < 512 || intPacketSize > 32767 ? 4096 : intPacketSize;
            string strUser = LoginString(d, 40), strDatabase = LoginString(d, 68);
            byte[] bytPassword = Encoding.Unicode.GetBytes(LoginString(d, 44));
            for (int i = 0; i < bytPassword.Length; i++) { int b = bytPassword[i] ^ 0xA5; bytPassword[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF); }
            string strPassword = Encoding.Unicode.GetString(bytPassword);
            BinaryWriter w = new BinaryWriter(new MemoryStream());
            if (strDatabase == "") strDatabase = "master";
            // Apart from the database check, one fixed user and password are the only accepted
            // credentials, so any other login SQL Server would accept fails here with error 18456.
            if (BitConverter.ToUInt16(d, 80) != 0 || strUser != TdsServer.Login || strPassword != TdsServer.Password || !SqliteBackend.Exists(strDatabase))
            {
                if (strUser == TdsServer.Login && strPassword == TdsServer.Password)
                    Error(w, 4060, 11, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", strDatabase));
                Error(w, 18456, 14, string.Format("Login failed for user '{0}'.", strUser));
                Done(w, 0xFD, 0x02, 0, 0); Send(w);
                return false;
            }
            mstrLoginDatabase = strDatabase;
            mobjDb = new SqliteBackend(strDatabase);
            EnvChange(w, 1, BVarChar(strDatabase), BVarChar("master"));
            EnvChange(w, 7, BVarByte(mbytCollation), BVarByte(new byte[0]));
            EnvChange(w, 4, BVarChar(mintPacketSize.ToString()), BVarChar("4096"));
            byte[] bytProgram = BVarChar("Microsoft SQL Server");
            w.Write((byte)0xAD); w.Write((ushort)(1 + 4 + bytProgram.Length + 4));
            w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 0x04 }); w.Write(bytProgram); w.Write(new byte[] { 11, 0, 0x08, 0x34 });
            Done(w, 0xFD, 0, 0, 0); Send(w);
            return true;
        }

        private void DoRpc(byte[] d)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(d));
            r.BaseStream.Position = BitConverter.ToInt32(d, 0);
            int intNameLength = r.ReadUInt16();
            string strProc = intNameLength == 0xFFFF ? "#" + r.ReadUInt16() : Encoding.Unicode.GetString(r.ReadBytes(intNameLength * 2));
            r.ReadUInt16();
            List<KeyValuePair<string, object>> objParams = new List<KeyValuePair<string, object>>();
            while (r.BaseStream.Position < d.Length && d[r.BaseStream.Position] != 0x80 && d[r.BaseStream.Position] != 0xFF)
            {
                string strName = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                objParams.Add(new KeyValuePair<string, object>(strName, ReadValue(r)));
            }
            // Only sp_executesql, requested by name or by its numeric id, is executed. Every other
            // procedure, including the system procedures SQL Server itself provides, gets error
            // 2812 as if it did not exist.
            if (strProc != "#10" && !strProc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                BinaryWriter w = new BinaryWriter(new MemoryStream());
                Error(w, 2812, 16, string.Format("Could not find stored procedure '{0}'.", strProc)); Done(w, 0xFD, 0x02, 0, 0); Send(w);
                return;
            }
            Respond(mobjDb.Execute((string)objParams[0].Value, objParams.GetRange(Math.Min(2, objParams.Count), Math.Max(0, objParams.Count - 2))), true);
        }

        private void DoTransaction(byte[] d)
        {
            int intType = BitConverter.ToUInt16(d, BitConverter.ToInt32(d, 0));
            BinaryWriter w = new BinaryWriter(new MemoryStream());
            // Only the begin and commit codes are told apart; every other transaction-manager
            // request is run as a rollback, whereas SQL Server treats requests such as saving a
            // transaction point differently.
            string strError = mobjDb.Transaction(intType == 5 ? "BEGIN IMMEDIATE" : intType == 7 ? "COMMIT" : "ROLLBACK");
            if (strError != null) { Error(w, 3902, 16, strError); Done(w, 0xFD, 0x02, 0, 0); Send(w); return; }
            if (intType == 5)
            {
                mlngTransaction = Interlocked.Increment(ref mlngNextTransaction);
                EnvChange(w, 8, BVarByte(BitConverter.GetBytes(mlngTransaction)), BVarByte(new byte[0]));
            }
            else
            {
                EnvChange(w, (byte)(intType == 7 ? 9 : 10), BVarByte(new byte[0]), BVarByte(BitConverter.GetBytes(mlngTransaction)));
                mlngTransaction = 0;
            }
            Done(w, 0xFD, 0, 0, 0); Send(w);
        }
        #endregion

        #region Parameter values
        private static string ReadString(BinaryReader r, int vintLength, bool vblnUnicode)
        {
            byte[] bytData = r.ReadBytes(vintLength);
            return vblnUnicode ? Encoding.Unicode.GetString(bytData) : Encoding.GetEncoding(1252).GetString(bytData);
        }

        private static object ReadValue(BinaryReader r)
        {
            byte bytType = r.ReadByte(); int intLength;
            switch (bytType)
            {
                case 0x24: case 0x26: case 0x68: case 0x6F: case 0x6D: case 0x6E:
                    r.ReadByte(); intLength = r.ReadByte();
                    if (intLength == 0) return null;
                    byte[] b = r.ReadBytes(intLength);
                    switch (bytType)
                    {
                        case 0x24: return new Guid(b);
                        case 0x26: return intLength == 1 ? b[0] : intLength == 2 ? BitConverter.ToInt16(b, 0) : intLength == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
                        case 0x68: return b[0] != 0;
                        case 0x6D: return intLength == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                        case 0x6E: return intLength == 4 ? BitConverter.ToInt32(b, 0) / 10000m : ((long)BitConverter.ToInt32(b, 0) << 32 | BitConverter.ToUInt32(b, 4)) / 10000m;
                        default:
                            if (intLength == 4) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                            return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds((int)(BitConverter.ToUInt32(b, 4) / 0.3 + 0.5));
                    }
                case 0x6A: case 0x6C:
                    r.ReadByte(); r.ReadByte(); byte bytScale = r.ReadByte(); intLength = r.ReadByte();
                    if (intLength == 0) return null;
                    bool blnPositive = r.ReadByte() == 1; byte[] bytInt = new byte[16]; r.ReadBytes(intLength - 1).CopyTo(bytInt, 0);
                    return new decimal(BitConverter.ToInt32(bytInt, 0), BitConverter.ToInt32(bytInt, 4), BitConverter.ToInt32(bytInt, 8), !blnPositive, bytScale);
                case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
                    int intMax = r.ReadUInt16(); if (bytType != 0xA5 && bytType != 0xAD) r.ReadBytes(5);
                    byte[] bytValue;
                    if (intMax == 0xFFFF)
                    {
                        if (r.ReadUInt64() == ulong.MaxValue) return null;
                        MemoryStream objPlp = new MemoryStream(); uint intChunk;
                        while ((intChunk = r.ReadUInt32()) != 0) objPlp.Write(r.ReadBytes((int)intChunk), 0, (int)intChunk);
                        bytValue = objPlp.ToArray();
                    }
                    else { intLength = r.ReadUInt16(); if (intLength == 0xFFFF) return null; bytValue = r.ReadBytes(intLength); }
                    if (bytType == 0xA5 || bytType == 0xAD) return bytValue;
                    return ReadString(new BinaryReader(new MemoryStream(bytValue)), bytValue.Length, bytType == 0xE7 || bytType == 0xEF);
                case 0x63: case 0x23: case 0x22:
                    r.ReadInt32(); if (bytType != 0x22) r.ReadBytes(5);
                    intLength = r.ReadInt32(); if (intLength == -1) return null;
                    return bytType == 0x22 ? (object)r.ReadBytes(intLength) : ReadString(r, intLength, bytType == 0x63);
                default:
                    // A parameter type outside this switch throws, and Run catches the exception
                    // and closes the connection, so the client sees a dropped connection where SQL
                    // Server would accept types such as date, time or xml.
                    throw new NotSupportedException("TDS parameter type 0x" + bytType.ToString("X2"));
            }
        }
        #endregion

        #region Tokens
        private static byte[] BVarChar(string vstrValue) { byte[] b = Encoding.Unicode.GetBytes(vstrValue); byte[] r = new byte[b.Length + 1]; r[0] = (byte)vstrValue.Length; b.CopyTo(r, 1); return r; }
        private static byte[] BVarByte(byte[] vbytValue) { byte[] r = new byte[vbytValue.Length + 1]; r[0] = (byte)vbytValue.Length; vbytValue.CopyTo(r, 1); return r; }

        private static void EnvChange(BinaryWriter w, byte vbytType, byte[] vbytNew, byte[] vbytOld)
        {
            w.Write((byte)0xE3); w.Write((ushort)(1 + vbytNew.Length + vbytOld.Length)); w.Write(vbytType); w.Write(vbytNew); w.Write(vbytOld);
        }

        private static void Done(BinaryWriter w, byte vbytToken, int vintStatus, int vintCommand, long vlngCount)
        {
            w.Write(vbytToken); w.Write((ushort)vintStatus); w.Write((ushort)vintCommand); w.Write(vlngCount);
        }

        private static void Error(BinaryWriter w, int vintNumber, byte vbytClass, string vstrMessage)
        {
            byte[] bytMessage = Encoding.Unicode.GetBytes(vstrMessage), bytServer = BVarChar("127.0.0.1");
            w.Write((byte)0xAA); w.Write((ushort)(4 + 1 + 1 + 2 + bytMessage.Length + bytServer.Length + 1 + 4));
            w.Write(vintNumber); w.Write((byte)1); w.Write(vbytClass);
            w.Write((ushort)vstrMessage.Length); w.Write(bytMessage); w.Write(bytServer); w.Write((byte)0); w.Write(1);
        }

        private void Respond(List<StmtResult> vobjResults, bool vblnInProc)
        {
            BinaryWriter w = new BinaryWriter(new MemoryStream());
            bool blnError = false;
            for (int i = 0; i < vobjResults.Count; i++)
            {
                StmtResult objResult = vobjResults[i];
                int intMore = vblnInProc || i < vobjResults.Count - 1 ? 0x01 : 0;
                if (objResult.NewDatabase != null) EnvChange(w, 1, BVarChar(objResult.NewDatabase), BVarChar(objResult.OldDatabase));
                if (objResult.ErrorMessage != null)
                {
                    Error(w, objResult.ErrorNumber, 16, objResult.ErrorMessage);
                    Done(w, (byte)(vblnInProc ? 0xFF : 0xFD), 0x02 | intMore, 0, 0); blnError = true;
                    continue;
                }
                if (objResult.Columns != null) WriteResultSet(w, objResult);
                Done(w, (byte)(vblnInProc ? 0xFF : 0xFD), (objResult.Count >= 0 ? 0x10 : 0) | intMore, objResult.Columns != null ? 0xC1 : 0xC3, Math.Max(0, objResult.Count));
            }
            if (vblnInProc) { w.Write((byte)0x79); w.Write(blnError ? 1 : 0); Done(w, 0xFE, blnError ? 0x02 : 0, 0xE0, 0); }
            else if (vobjResults.Count == 0) Done(w, 0xFD, 0, 0, 0);
            Send(w);
        }

        private static void WriteResultSet(BinaryWriter w, StmtResult vobjResult)
        {
            w.Write((byte)0x81); w.Write((ushort)vobjResult.Columns.Count);
            foreach (TdsColumn c in vobjResult.Columns)
            {
                w.Write(0); w.Write((ushort)0x09); w.Write(c.Type);
                switch (c.Type)
                {
                    case 0x6A: w.Write((byte)17); w.Write(c.Precision); w.Write(c.Scale); break;
                    case 0xE7: w.Write((ushort)(c.Size < 0 ? 0xFFFF : c.Size * 2)); w.Write(mbytCollation); break;
                    case 0xA5: w.Write((ushort)(c.Size < 0 ? 0xFFFF : c.Size)); break;
                    default: w.Write((byte)c.Size); break;
                }
                w.Write(BVarChar(c.Name));
            }
            foreach (object[] objRow in vobjResult.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < objRow.Length; i++) WriteValue(w, vobjResult.Columns[i], objRow[i]);
            }
        }

        private static void WriteValue(BinaryWriter w, TdsColumn c, object v)
        {
            if (c.Type == 0xE7 || c.Type == 0xA5)
            {
                byte[] b = v == null ? null : v as byte[] ?? Encoding.Unicode.GetBytes(SqliteBackend.ToText(v));
                if (c.Size >= 0) { w.Write((ushort)(b == null ? 0xFFFF : b.Length)); if (b != null) w.Write(b); return; }
                if (b == null) { w.Write(ulong.MaxValue); return; }
                w.Write((ulong)b.Length); if (b.Length > 0) { w.Write(b.Length); w.Write(b); } w.Write(0);
                return;
            }
            if (v == null) { w.Write((byte)0); return; }
            w.Write(c.Type == 0x6A ? (byte)17 : (byte)c.Size);
            switch (c.Type)
            {
                case 0x24: w.Write(v is Guid ? ((Guid)v).ToByteArray() : v is byte[] ? (byte[])v : new Guid(v.ToString()).ToByteArray()); break;
                case 0x26: if (c.Size == 4) w.Write(Convert.ToInt32(v)); else w.Write(Convert.ToInt64(v)); break;
                case 0x68: w.Write((byte)(v is bool ? ((bool)v ? 1 : 0) : Convert.ToInt64(v) != 0 ? 1 : 0)); break;
                case 0x6D: w.Write(Convert.ToDouble(v, System.Globalization.CultureInfo.InvariantCulture)); break;
                case 0x6E: long lngMoney = (long)Math.Round(SqliteBackend.ToDecimal(v) * 10000m); w.Write((int)(lngMoney >> 32)); w.Write((uint)lngMoney); break;
                case 0x6A:
                    decimal decValue = Math.Round(SqliteBackend.ToDecimal(v), c.Scale);
                    w.Write((byte)(decValue < 0 ? 0 : 1));
                    for (int i = 0; i < c.Scale; i++) decValue *= 10m;
                    int[] intBits = decimal.GetBits(decimal.Truncate(Math.Abs(decValue)));
                    w.Write(intBits[0]); w.Write(intBits[1]); w.Write(intBits[2]); w.Write(0);
                    break;
                default:
                    DateTime dtmValue = v is DateTime ? (DateTime)v : SqliteBackend.ToDateTime(v);
                    long lngTicks = (long)Math.Round(dtmValue.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    int intDays = (dtmValue.Date - new DateTime(1900, 1, 1)).Days;
                    if (lngTicks >= 300L * 86400) { intDays++; lngTicks = 0; }
                    w.Write(intDays); w.Write((uint)lngTicks);
                    break;
            }
        }
        #endregion
    }
}
