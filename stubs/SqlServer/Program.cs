// Stand-in for SQL Server: listens on 127.0.0.1 at the given port and speaks enough TDS 7.4 for
// a client to log in. PRELOGIN is answered without encryption; LOGIN7 is accepted only with the
// user and password this listener was started with, and answered with SQL Server's
// login-failed error (18456) otherwise. Any later request gets an empty DONE.
//   mono SqlServerStandIn.exe <port> <user> <password>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Each loopback connection is served on its own background thread. Serve reads whole TDS
    /// messages that ReadMessage rebuilds from packets, and it stops when the client disconnects,
    /// an I/O error occurs, or a login is refused. Every reply goes out through Send as a single
    /// end-of-message packet, and login replies are first built from tokens with WriteToken. The
    /// expected user and password are static fields, set once in Main and shared by all
    /// connections.
    /// </summary>
    public static class Program
    {
        private const byte PreLogin = 0x12, Login7 = 0x10, Attention = 0x06, TabularResult = 0x04;
        private static string user, password;

        public static void Main(string[] args)
        {
            user = args[1];
            password = args[2];
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while (ReadMessage(stream, out type, out message))
                    {
                        if (type == PreLogin)
                        {
                            Send(stream, PreLoginResponse());
                        }
                        else if (type == Login7)
                        {
                            if (!Login(stream, message))
                            {
                                return;
                            }
                        }
                        else
                        {
                            Send(stream, Done(type == Attention ? (ushort)0x0020 : (ushort)0));
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Reads the packets of one message, up to the one whose status has the end-of-message bit.
        /// </summary>
        private static bool ReadMessage(Stream stream, out byte type, out byte[] message)
        {
            MemoryStream body = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            message = null;
            while (true)
            {
                if (!ReadFully(stream, header, 8))
                {
                    return false;
                }
                type = header[0];
                byte[] data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(stream, data, data.Length))
                {
                    return false;
                }
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0)
                {
                    message = body.ToArray();
                    return true;
                }
            }
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        private static void Send(Stream stream, byte[] payload)
        {
            byte[] packet = new byte[payload.Length + 8];
            packet[0] = TabularResult;
            packet[1] = 0x01;
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            packet[6] = 1;
            Array.Copy(payload, 0, packet, 8, payload.Length);
            stream.Write(packet, 0, packet.Length);
        }

        /// <summary>
        /// VERSION, ENCRYPTION = not supported, INSTOPT, THREADID and MARS = off.
        /// </summary>
        private static byte[] PreLoginResponse()
        {
            return new byte[]
            {
                0x00, 0, 26, 0, 6,
                0x01, 0, 32, 0, 1,
                0x02, 0, 33, 0, 1,
                0x03, 0, 34, 0, 0,
                0x04, 0, 34, 0, 1,
                0xFF,
                16, 0, 0x07, 0xD0, 0, 0,
                0x02,
                0x00,
                0x00
            };
        }

        private static bool Login(Stream stream, byte[] login)
        {
            string loginUser = Field(login, 40);
            byte[] secret = new byte[BitConverter.ToUInt16(login, 46) * 2];
            Array.Copy(login, BitConverter.ToUInt16(login, 44), secret, 0, secret.Length);
            for (int i = 0; i < secret.Length; i++)
            {
                byte b = (byte)(secret[i] ^ 0xA5);
                secret[i] = (byte)((b << 4) | (b >> 4));
            }
            string database = Field(login, 68);

            MemoryStream reply = new MemoryStream();
            bool accepted = loginUser == user && Encoding.Unicode.GetString(secret) == password;
            if (accepted)
            {
                Console.WriteLine("Login accepted: " + loginUser + ", database " + database);
                // Any database name the client sends is accepted and reported as the new current
                // database, with master as the old one. SQL Server instead refuses a login whose
                // database cannot be opened.
                WriteToken(reply, 0xE3, EnvChange(1, database, "master"));
                WriteToken(reply, 0xE3, EnvChange(4, "4096", "4096"));
                WriteToken(reply, 0xE3, new byte[] { 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });
                MemoryStream ack = new MemoryStream();
                ack.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 }, 0, 5);
                WriteBVarChar(ack, "SQL Server stand-in");
                ack.Write(new byte[] { 16, 0, 0x07, 0xD0 }, 0, 4);
                WriteToken(reply, 0xAD, ack.ToArray());
            }
            else
            {
                Console.WriteLine("Login failed: " + loginUser);
                MemoryStream error = new MemoryStream();
                error.Write(BitConverter.GetBytes(18456), 0, 4);
                error.Write(new byte[] { 1, 14 }, 0, 2);
                string text = "Login failed for user '" + loginUser + "'.";
                error.Write(BitConverter.GetBytes((ushort)text.Length), 0, 2);
                error.Write(Encoding.Unicode.GetBytes(text), 0, text.Length * 2);
                WriteBVarChar(error, "stand-in");
                WriteBVarChar(error, "");
                error.Write(BitConverter.GetBytes(1), 0, 4);
                WriteToken(reply, 0xAA, error.ToArray());
            }
            byte[] done = Done(accepted ? (ushort)0 : (ushort)0x0002);
            reply.Write(done, 0, done.Length);
            Send(stream, reply.ToArray());
            return accepted;
        }

        private static string Field(byte[] login, int position)
        {
            return Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, position), BitConverter.ToUInt16(login, position + 2) * 2);
        }

        private static byte[] EnvChange(byte type, string newValue, string oldValue)
        {
            MemoryStream change = new MemoryStream();
            change.WriteByte(type);
            WriteBVarChar(change, newValue);
            WriteBVarChar(change, oldValue);
            return change.ToArray();
        }

        private static void WriteBVarChar(Stream stream, string value)
        {
            stream.WriteByte((byte)value.Length);
            stream.Write(Encoding.Unicode.GetBytes(value), 0, value.Length * 2);
        }

        private static void WriteToken(Stream stream, byte token, byte[] data)
        {
            stream.WriteByte(token);
            stream.Write(BitConverter.GetBytes((ushort)data.Length), 0, 2);
            stream.Write(data, 0, data.Length);
        }

        private static byte[] Done(ushort status)
        {
            byte[] done = new byte[13];
            done[0] = 0xFD;
            done[1] = (byte)status;
            done[2] = (byte)(status >> 8);
            return done;
        }
    }
}
