// SQL Server stand-in: the TDS front end. Part of a plain test stand-in for SQL Server (see Program.cs):
// it speaks MS-TDS 7.4 without encryption, as System.Data.SqlClient needs it, and hands every login,
// batch and RPC to an IEngine.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public sealed class TdsServer
    {
        readonly IEngine engine;
        readonly TcpListener listener;

        public TdsServer(IEngine engine, int port)
        {
            this.engine = engine;
            // The listener binds only to the loopback address, so only clients on the same machine
            // can connect, unlike SQL Server, which listens on the addresses it is configured for.
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start() { listener.Start(); }

        /// <summary>Accepts clients for ever, each on its own thread.</summary>
        public void Serve()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new TdsConnection(engine, client).Run()) { IsBackground = true }.Start();
            }
        }
    }

    sealed class TdsConnection
    {
        const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, Login7 = 0x10, PreLogin = 0x12;
        const byte DoneTok = 0xFD, DoneProcTok = 0xFE, DoneInProcTok = 0xFF, ErrorTok = 0xAA, InfoTok = 0xAB;
        const ushort DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttn = 0x20;
        const ushort NVarCharMax = 4000, VarBinaryMax = 8000;
        // SQL_Latin1_General_CP1_CI_AS
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        /// <summary>
        /// Every connection reports this same fixed version in PRELOGIN and LOGINACK, whatever
        /// --edition says, unlike SQL Server, which reports the version of the build that is
        /// running.
        /// </summary>
        static readonly byte[] ServerVersion = { 14, 0, 0x03, 0xE8 };

        readonly IEngine engine;
        readonly TcpClient client;
        readonly Stream stream;
        int packetSize = 4096, negotiated = 4096;
        string user, password, initialDatabase, database;
        ISession session;
        MemoryStream ms;
        BinaryWriter w;
        long lastDoneEnd = -1;
        bool errorSinceDone;

        public TdsConnection(IEngine engine, TcpClient client)
        {
            this.engine = engine;
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                using (client)
                    while (Handle()) { }
            }
            catch (Exception) { }
        }

        bool Handle()
        {
            byte type, status;
            byte[] data = ReadMessage(out type, out status);
            if (data == null)
                return false;
            ms = new MemoryStream();
            w = new BinaryWriter(ms);
            lastDoneEnd = -1;
            errorSinceDone = false;
            bool keep = true;
            if (type == PreLogin)
                PreLoginReply();
            else if (type == Login7)
                keep = Login(data);
            else if (type == Attention)
                Done(DoneTok, DoneAttn, 0);
            else if (session == null)
                return false;
            else
            {
                try
                {
                    if ((status & 0x18) != 0)
                        ResetSession();
                    if (type == SqlBatch)
                        Batch(data);
                    else if (type == Rpc)
                        RpcRequest(data);
                    else
                        throw new NotSupportedException("TDS message type " + type + " is not supported by the stand-in");
                }
                catch (Exception e)
                {
                    Error(e.Message);
                    Done(DoneTok, 0, 0);
                }
            }
            Send();
            packetSize = negotiated;
            return keep;
        }

        byte[] ReadMessage(out byte type, out byte status)
        {
            var body = new MemoryStream();
            byte[] header = new byte[8];
            type = status = 0;
            for (bool first = true; ; first = false)
            {
                if (!ReadFull(header))
                    return null;
                if (first)
                {
                    type = header[0];
                    status = header[1];
                }
                byte[] part = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFull(part))
                    return null;
                body.Write(part, 0, part.Length);
                if ((header[1] & 1) != 0)
                    return body.ToArray();
            }
        }

        bool ReadFull(byte[] buffer)
        {
            for (int at = 0, n; at < buffer.Length; at += n)
                if ((n = stream.Read(buffer, at, buffer.Length - at)) <= 0)
                    return false;
            return true;
        }

        /// <summary>Sends the reply built in ms, split into packets of the negotiated size.</summary>
        void Send()
        {
            byte[] data = ms.ToArray();
            int at = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(packetSize - 8, data.Length - at);
                byte[] packet = new byte[n + 8];
                packet[0] = Reply;
                packet[1] = (byte)(at + n == data.Length ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = id++;
                Buffer.BlockCopy(data, at, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                at += n;
            } while (at < data.Length);
            stream.Flush();
        }

        /// <summary>
        /// The reply always offers ENCRYPT_NOT_SUP and MARS off, whatever the client asked for. A
        /// client that requires encryption or MARS cannot connect, unlike SQL Server, which can
        /// negotiate TLS and MARS.
        /// </summary>
        void PreLoginReply()
        {
            // VERSION, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, THREADID, MARS off
            byte[][] options = { new byte[] { ServerVersion[0], ServerVersion[1], ServerVersion[2], ServerVersion[3], 0, 0 },
                new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write((byte)i);
                w.Write(new[] { (byte)(offset >> 8), (byte)offset, (byte)0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] option in options)
                w.Write(option);
        }

        bool Login(byte[] d)
        {
            Func<int, int> offset = i => BitConverter.ToUInt16(d, 36 + 4 * i);
            Func<int, int> length = i => 2 * BitConverter.ToUInt16(d, 38 + 4 * i);
            Func<int, string> text = i => Encoding.Unicode.GetString(d, offset(i), length(i));
            user = text(1);
            initialDatabase = text(8);
            byte[] secret = new byte[length(2)];
            for (int i = 0; i < secret.Length; i++)
            {
                int x = d[offset(2) + i] ^ 0xA5;
                secret[i] = (byte)(x << 4 | x >> 4);
            }
            password = Encoding.Unicode.GetString(secret);
            try
            {
                session = engine.Login(user, password, initialDatabase);
            }
            catch (Exception e)
            {
                int number = e is LoginFailedException ? ((LoginFailedException)e).Number : 50000;
                Message(ErrorTok, number, 1, (byte)(number == 4060 ? 11 : number == 18456 ? 14 : 16), e.Message, "", 1);
                Done(DoneTok, DoneError, 0);
                return false;
            }
            int requested = BitConverter.ToInt32(d, 8);
            negotiated = requested >= 512 && requested <= 32767 ? requested : 4096;
            database = session.Database;
            EnvChange(1, database, "master");
            // The collation sent here is always SQL_Latin1_General_CP1_CI_AS, whatever the
            // database holds, unlike SQL Server, which reports the collation of the current
            // database.
            Token(0xE3, () => { w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0); });
            EnvChange(2, "us_english", "");
            Token(0xAD, () =>
            {
                w.Write((byte)1);
                w.Write(new byte[] { 0x74, 0, 0, 4 });
                BVarChar("Microsoft SQL Server");
                w.Write(ServerVersion);
            });
            EnvChange(4, negotiated.ToString(CultureInfo.InvariantCulture), packetSize.ToString(CultureInfo.InvariantCulture));
            Done(DoneTok, 0, 0);
            return true;
        }

        /// <summary>A pooled connection comes back: the login's session starts afresh.</summary>
        void ResetSession()
        {
            session = engine.Login(user, password, initialDatabase);
            database = session.Database;
        }

        void Batch(byte[] d)
        {
            int headers = BitConverter.ToInt32(d, 0);
            string sql = Encoding.Unicode.GetString(d, headers, d.Length - headers);
            Outputs(() => engine.ExecuteBatch(session, sql, new Parameter[0]), DoneTok);
            if (lastDoneEnd == ms.Length)
            {
                ms.Position = lastDoneEnd - 12;
                ushort status = (ushort)(BitConverter.ToUInt16(ms.GetBuffer(), (int)ms.Position) & ~DoneMore);
                w.Write((ushort)(status | (errorSinceDone ? DoneError : 0)));
                ms.Position = ms.Length;
            }
            else
                Done(DoneTok, 0, 0);
        }

        void RpcRequest(byte[] d)
        {
            var r = new TdsReader(d, BitConverter.ToInt32(d, 0));
            while (r.Pos < d.Length)
            {
                int n = r.U16();
                // Only well-known procedure id 10 is recognised, as sp_executesql. Any other id
                // reaches the engine under a made-up name such as "procedure id 11", whereas SQL
                // Server runs the matching system procedure, such as sp_prepexec.
                string name = n == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "procedure id " + d[r.Pos - 2]) : r.Text(n);
                r.U16();
                var parameters = new List<Parameter>();
                while (r.Pos < d.Length && d[r.Pos] < 0x80)
                    parameters.Add(r.Param());
                bool more = r.Pos < d.Length;
                if (more)
                    r.Pos++;
                string bare = name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']');
                bool executeSql = bare.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase);
                bool returned;
                if (executeSql)
                {
                    string sql = parameters.Count > 0 ? parameters[0].Value as string : null;
                    returned = Outputs(() => engine.ExecuteBatch(session, sql, parameters.GetRange(Math.Min(2, parameters.Count), Math.Max(0, parameters.Count - 2))), DoneInProcTok);
                }
                else
                    returned = Outputs(() => engine.ExecuteProcedure(session, name, parameters), DoneInProcTok);
                if (!returned)
                    ReturnStatus(0);
                Done(DoneProcTok, more ? DoneMore : (ushort)0, 0);
            }
        }

        /// <summary>Writes what the engine sends back; returns whether a RETURNSTATUS was among it.</summary>
        bool Outputs(Func<IEnumerable<Output>> run, byte doneToken)
        {
            int? open = null;
            bool returned = false;
            long mark = ms.Length;
            try
            {
                foreach (Output output in run())
                {
                    mark = ms.Length;
                    var results = output as ResultSet;
                    var done = output as StatementDone;
                    var message = output as Message;
                    var status = output as ReturnStatus;
                    if (done != null)
                    {
                        int? count = done.RowCount ?? open;
                        Done(doneToken, (ushort)(DoneMore | (count != null ? DoneCount : 0)), count ?? 0, (ushort)(open != null ? 0xC1 : 0));
                        open = null;
                    }
                    else if (message != null)
                        Message(message.IsError ? ErrorTok : InfoTok, message.Number, message.State, message.Class, message.Text, message.Procedure, message.Line);
                    else
                    {
                        if (open != null)
                            Done(doneToken, DoneMore | DoneCount, open.Value, 0xC1);
                        open = null;
                        if (results != null && results.Columns.Count > 0)
                        {
                            Results(results);
                            open = results.Rows.Count;
                        }
                        else if (status != null)
                        {
                            ReturnStatus(status.Value);
                            returned = true;
                        }
                    }
                    if (session.Database != database)
                    {
                        EnvChange(1, session.Database, database);
                        database = session.Database;
                    }
                }
            }
            catch (Exception e)
            {
                ms.SetLength(mark);
                ms.Position = mark;
                Error(e.Message);
            }
            if (open != null)
                Done(doneToken, DoneMore | DoneCount, open.Value, 0xC1);
            return returned;
        }

        void Results(ResultSet results)
        {
            int n = results.Columns.Count;
            bool[] max = new bool[n];
            byte[] scale = new byte[n];
            foreach (object[] row in results.Rows)
                for (int i = 0; i < n; i++)
                {
                    object v = row[i];
                    SqlType type = results.Columns[i].Type;
                    if (v == null || v is DBNull)
                        continue;
                    if (type == SqlType.NVarChar)
                        max[i] |= Convert.ToString(v, CultureInfo.InvariantCulture).Length > NVarCharMax;
                    else if (type == SqlType.VarBinary)
                        max[i] |= ((byte[])v).Length > VarBinaryMax;
                    else if (type == SqlType.Decimal)
                        scale[i] = Math.Max(scale[i], (byte)(decimal.GetBits(Convert.ToDecimal(v, CultureInfo.InvariantCulture))[3] >> 16));
                }
            w.Write((byte)0x81);
            w.Write((ushort)n);
            for (int i = 0; i < n; i++)
            {
                w.Write(0);
                w.Write((ushort)1);
                TypeInfo(results.Columns[i].Type, max[i], scale[i]);
                BVarChar(results.Columns[i].Name ?? "");
            }
            foreach (object[] row in results.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < n; i++)
                    Value(results.Columns[i].Type, max[i], scale[i], row[i]);
            }
        }

        void TypeInfo(SqlType type, bool max, byte scale)
        {
            switch (type)
            {
                case SqlType.Int: w.Write(new byte[] { 0x26, 4 }); break;
                case SqlType.BigInt: w.Write(new byte[] { 0x26, 8 }); break;
                case SqlType.SmallInt: w.Write(new byte[] { 0x26, 2 }); break;
                case SqlType.TinyInt: w.Write(new byte[] { 0x26, 1 }); break;
                case SqlType.Bit: w.Write(new byte[] { 0x68, 1 }); break;
                case SqlType.Float: w.Write(new byte[] { 0x6D, 8 }); break;
                case SqlType.Decimal: w.Write(new byte[] { 0x6A, 17, 38, scale }); break;
                case SqlType.DateTime: w.Write(new byte[] { 0x6F, 8 }); break;
                case SqlType.DateTime2: w.Write(new byte[] { 0x2A, 7 }); break;
                case SqlType.UniqueIdentifier: w.Write(new byte[] { 0x24, 16 }); break;
                case SqlType.NVarChar:
                    w.Write((byte)0xE7);
                    w.Write(max ? (ushort)0xFFFF : (ushort)(2 * NVarCharMax));
                    w.Write(Collation);
                    break;
                case SqlType.VarBinary:
                    w.Write((byte)0xA5);
                    w.Write(max ? (ushort)0xFFFF : VarBinaryMax);
                    break;
                default: throw new NotSupportedException("column type " + type);
            }
        }

        void Value(SqlType type, bool max, byte scale, object v)
        {
            if (v == null || v is DBNull)
            {
                if (type == SqlType.NVarChar || type == SqlType.VarBinary)
                {
                    if (max)
                        w.Write(ulong.MaxValue);
                    else
                        w.Write(ushort.MaxValue);
                }
                else
                    w.Write((byte)0);
                return;
            }
            IFormatProvider c = CultureInfo.InvariantCulture;
            switch (type)
            {
                case SqlType.Int: w.Write((byte)4); w.Write(Convert.ToInt32(v, c)); break;
                case SqlType.BigInt: w.Write((byte)8); w.Write(Convert.ToInt64(v, c)); break;
                case SqlType.SmallInt: w.Write((byte)2); w.Write(Convert.ToInt16(v, c)); break;
                case SqlType.TinyInt: w.Write((byte)1); w.Write(Convert.ToByte(v, c)); break;
                case SqlType.Bit: w.Write((byte)1); w.Write(Convert.ToBoolean(v, c)); break;
                case SqlType.Float: w.Write((byte)8); w.Write(Convert.ToDouble(v, c)); break;
                case SqlType.Decimal:
                    SqlDecimal d = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(v, c)), 38, scale);
                    w.Write((byte)17);
                    w.Write((byte)(d.IsPositive ? 1 : 0));
                    foreach (int part in d.Data)
                        w.Write(part);
                    break;
                case SqlType.DateTime:
                    var dt = new SqlDateTime(Convert.ToDateTime(v, c));
                    w.Write((byte)8);
                    w.Write(dt.DayTicks);
                    w.Write(dt.TimeTicks);
                    break;
                case SqlType.DateTime2:
                    DateTime t = Convert.ToDateTime(v, c);
                    w.Write((byte)8);
                    w.Write(BitConverter.GetBytes(t.TimeOfDay.Ticks), 0, 5);
                    w.Write(BitConverter.GetBytes((int)(t.Date - DateTime.MinValue).TotalDays), 0, 3);
                    break;
                case SqlType.UniqueIdentifier:
                    w.Write((byte)16);
                    w.Write((v is Guid ? (Guid)v : new Guid(Convert.ToString(v, c))).ToByteArray());
                    break;
                default:
                    byte[] b = type == SqlType.VarBinary ? (byte[])v : Encoding.Unicode.GetBytes(Convert.ToString(v, c));
                    if (!max)
                        w.Write((ushort)b.Length);
                    else
                    {
                        w.Write((ulong)b.Length);
                        if (b.Length > 0)
                            w.Write(b.Length);
                    }
                    w.Write(b);
                    if (max)
                        w.Write(0);
                    break;
            }
        }

        void Token(byte token, Action body)
        {
            w.Write(token);
            long at = ms.Position;
            w.Write((ushort)0);
            body();
            long end = ms.Position;
            ms.Position = at;
            w.Write((ushort)(end - at - 2));
            ms.Position = end;
        }

        void EnvChange(byte type, string now, string before)
        {
            Token(0xE3, () => { w.Write(type); BVarChar(now); BVarChar(before); });
        }

        void Message(byte token, int number, byte state, byte cls, string text, string procedure, int line)
        {
            if (token == ErrorTok)
                errorSinceDone = true;
            text = text ?? "";
            Token(token, () =>
            {
                w.Write(number);
                w.Write(state);
                w.Write(cls);
                w.Write((ushort)Math.Min(text.Length, 30000));
                w.Write(Encoding.Unicode.GetBytes(text.Length > 30000 ? text.Substring(0, 30000) : text));
                // Every message names the server as SQLSTANDIN, unlike SQL Server, which puts its
                // own server or instance name here.
                BVarChar("SQLSTANDIN");
                BVarChar(procedure ?? "");
                w.Write(line);
            });
        }

        void Error(string text)
        {
            Message(ErrorTok, 50000, 1, 16, text, "", 1);
        }

        void ReturnStatus(int value)
        {
            w.Write((byte)0x79);
            w.Write(value);
        }

        void Done(byte token, ushort status, long count, ushort command = 0)
        {
            if (errorSinceDone)
                status |= DoneError;
            errorSinceDone = false;
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(count);
            lastDoneEnd = ms.Length;
        }

        void BVarChar(string s)
        {
            if (s.Length > 255)
                s = s.Substring(0, 255);
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }
    }

    /// <summary>Reads RPC parameters: their TYPE_INFO and values.</summary>
    sealed class TdsReader
    {
        static readonly DateTime DateBase = new DateTime(1900, 1, 1);
        readonly byte[] d;
        public int Pos;

        public TdsReader(byte[] data, int pos)
        {
            d = data;
            Pos = pos;
        }

        public byte U8() { return d[Pos++]; }
        public int U16() { Pos += 2; return BitConverter.ToUInt16(d, Pos - 2); }
        public int I32() { Pos += 4; return BitConverter.ToInt32(d, Pos - 4); }
        public long I64() { Pos += 8; return BitConverter.ToInt64(d, Pos - 8); }
        public string Text(int chars) { return Encoding.Unicode.GetString(Bytes(2 * chars)); }

        public byte[] Bytes(int n)
        {
            byte[] b = new byte[n];
            Buffer.BlockCopy(d, Pos, b, 0, n);
            Pos += n;
            return b;
        }

        long Integer(int len)
        {
            byte[] b = Bytes(len);
            return len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b, 0) : len == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
        }

        public Parameter Param()
        {
            var p = new Parameter { Name = Text(U8()) };
            U8();
            byte t = U8();
            int fixedLength = t == 0x30 || t == 0x32 ? 1 : t == 0x34 ? 2 : t == 0x38 || t == 0x3B || t == 0x7A || t == 0x3A ? 4
                : t == 0x7F || t == 0x3E || t == 0x3C || t == 0x3D ? 8 : 0;
            int size = fixedLength, len = fixedLength, precision = 0, scale = 0;
            byte[] data = null;
            switch (t)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                    size = U8();
                    len = U8();
                    break;
                case 0x6A: case 0x6C:
                    U8();
                    precision = U8();
                    scale = U8();
                    len = U8();
                    break;
                case 0x28:
                    len = U8();
                    break;
                case 0x2A:
                    scale = U8();
                    len = U8();
                    break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    size = U16();
                    if (t != 0xA5 && t != 0xAD)
                        Pos += 5;
                    if (size == 0xFFFF)
                        data = Plp();
                    else if ((len = U16()) != 0xFFFF)
                        data = Bytes(len);
                    break;
                case 0x63: case 0x23: case 0x22:
                    I32();
                    if (t != 0x22)
                        Pos += 5;
                    if ((len = I32()) != -1)
                        data = Bytes(len);
                    break;
                case 0x1F:
                    break;
                default:
                    if (fixedLength == 0)
                        throw new NotSupportedException("parameter " + p.Name + " has TDS type 0x" + t.ToString("X2"));
                    break;
            }
            p.Value = DBNull.Value;
            switch (t)
            {
                case 0x26: case 0x30: case 0x34: case 0x38: case 0x7F:
                    p.Type = size == 1 ? SqlType.TinyInt : size == 2 ? SqlType.SmallInt : size == 4 ? SqlType.Int : SqlType.BigInt;
                    if (len > 0)
                        p.Value = len == 1 ? (byte)Integer(1) : len == 2 ? (short)Integer(2) : len == 4 ? (object)(int)Integer(4) : Integer(8);
                    break;
                case 0x32: case 0x68:
                    p.Type = SqlType.Bit;
                    if (len > 0)
                        p.Value = U8() != 0;
                    break;
                case 0x3B: case 0x3E: case 0x6D:
                    p.Type = SqlType.Float;
                    if (len > 0)
                        p.Value = len == 4 ? BitConverter.ToSingle(Bytes(4), 0) : BitConverter.ToDouble(Bytes(8), 0);
                    break;
                case 0x3C: case 0x7A: case 0x6E:
                    p.Type = SqlType.Decimal;
                    if (len > 0)
                        p.Value = (len == 4 ? I32() : (long)I32() << 32 | (uint)I32()) / 10000m;
                    break;
                case 0x3A: case 0x3D: case 0x6F:
                    p.Type = SqlType.DateTime;
                    if (len == 4)
                        p.Value = DateBase.AddDays(U16()).AddMinutes(U16());
                    else if (len > 0)
                        p.Value = new SqlDateTime(I32(), I32()).Value;
                    break;
                case 0x6A: case 0x6C:
                    p.Type = SqlType.Decimal;
                    if (len > 0)
                    {
                        bool positive = U8() == 1;
                        byte[] b = new byte[16];
                        Buffer.BlockCopy(Bytes(len - 1), 0, b, 0, len - 1);
                        int[] parts = { BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4), BitConverter.ToInt32(b, 8), BitConverter.ToInt32(b, 12) };
                        p.Value = new SqlDecimal((byte)precision, (byte)scale, positive, parts).Value;
                    }
                    break;
                case 0x28: case 0x2A:
                    p.Type = SqlType.DateTime2;
                    if (len > 0)
                    {
                        byte[] b = new byte[8];
                        Buffer.BlockCopy(Bytes(len - 3), 0, b, 0, len - 3);
                        long ticks = t == 0x28 ? 0 : BitConverter.ToInt64(b, 0) * (long)Math.Pow(10, 7 - scale);
                        p.Value = DateTime.MinValue.AddDays(Integer(2) & 0xFFFF | (long)U8() << 16).AddTicks(ticks);
                    }
                    break;
                case 0x24:
                    p.Type = SqlType.UniqueIdentifier;
                    if (len > 0)
                        p.Value = new Guid(Bytes(16));
                    break;
                case 0xA5: case 0xAD: case 0x22:
                    p.Type = SqlType.VarBinary;
                    if (data != null)
                        p.Value = data;
                    break;
                case 0x1F:
                    p.Type = SqlType.NVarChar;
                    break;
                default:
                    p.Type = SqlType.NVarChar;
                    if (data != null)
                        p.Value = (t == 0xA7 || t == 0xAF || t == 0x23 ? Encoding.GetEncoding(1252) : Encoding.Unicode).GetString(data);
                    break;
            }
            return p;
        }

        byte[] Plp()
        {
            if (I64() == -1)
                return null;
            var body = new MemoryStream();
            for (int n; (n = I32()) != 0; )
                body.Write(Bytes(n), 0, n);
            return body.ToArray();
        }
    }
}
