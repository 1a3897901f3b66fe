// A stand-in for SQL Server, for SQLDBInfo's catalog queries only. It listens on 127.0.0.1, speaks
// the part of TDS that Mono's SqlClient uses (PRELOGIN without encryption, LOGIN7, SQL batches)
// and answers each batch through Catalog, from a database file <folder>/<database>.xml. It is no
// database engine: a batch that Catalog does not know gets an error.
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
	/// <summary>
	/// An error that goes back to the client as an ERROR token, as SQL Server's own would.
	/// </summary>
	public class ServerError : Exception
	{
		public readonly int Number;
		public ServerError(int Number, string Message) : base(Message) { this.Number = Number; }
	}

	public class Server
	{
		readonly TcpListener Listener;
		readonly string Folder;

		/// <summary>The port listened on; 0 asks for a free one.</summary>
		public int Port { get { return ((IPEndPoint)Listener.LocalEndpoint).Port; } }

		public Server(int Port, string Folder)
		{
			this.Folder = Folder;
			Listener = new TcpListener(IPAddress.Loopback, Port);
			Listener.Start();
			// SqlClient keeps pooled connections open, so each one is served on its own thread.
			Thread Acceptor = new Thread(() => { while (true) { TcpClient Client = Listener.AcceptTcpClient(); new Thread(() => Serve(Client)) { IsBackground = true }.Start(); } });
			Acceptor.IsBackground = true;
			Acceptor.Start();
		}

		static void Main(string[] args)
		{
			if (args.Length != 2) { Console.Error.WriteLine("usage: SqlServer.exe <port> <folder of database files>"); Environment.Exit(2); }
			Server Stub = new Server(int.Parse(args[0]), args[1]);
			Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + Stub.Port + " for databases in " + Path.GetFullPath(args[1]));
			Thread.Sleep(Timeout.Infinite);
		}

		void Serve(TcpClient Client)
		{
			using (Client)
			using (NetworkStream Stream = Client.GetStream())
			{
				Catalog Db = null;
				byte Type;
				byte[] Message;
				try
				{
					while ((Message = Read(Stream, out Type)) != null)
					{
						if (Type == 0x12) Send(Stream, PreLoginReply());
						else if (Type == 0x10)
						{
							string Name = Login7Database(Message);
							string File = Path.Combine(Folder, Name + ".xml");
							if (!System.IO.File.Exists(File))
							{
								Send(Stream, Error(new ServerError(4060, "Cannot open database \"" + Name + "\" requested by the login. The login failed.")));
								return;
							}
							Db = new Catalog(File, Name);
							Send(Stream, LoginReply(Name));
						}
						else if (Type == 0x01 && Db != null)
						{
							int Headers = BitConverter.ToInt32(Message, 0);
							string Sql = Encoding.Unicode.GetString(Message, Headers, Message.Length - Headers);
							byte[] Reply;
							try
							{
								DataTable Result = Db.Answer(Sql);
								Reply = (Result == null ? Done(0x00, 0) : Rows(Result));
							}
							catch (ServerError e) { Reply = Error(e); }
							Send(Stream, Reply);
						}
						else Send(Stream, Error(new ServerError(50000, "The SQL Server stand-in does not take TDS packet type " + Type + " here.")));
					}
				}
				catch (IOException) { }
			}
		}

		/// <summary>Reads one message, packet after packet until the end-of-message status; null once the client has gone.</summary>
		static byte[] Read(Stream Stream, out byte Type)
		{
			MemoryStream Message = new MemoryStream();
			byte[] Header = new byte[8];
			Type = 0;
			do
			{
				if (!Fill(Stream, Header)) return null;
				Type = Header[0];
				byte[] Body = new byte[(Header[2] << 8 | Header[3]) - 8];
				if (!Fill(Stream, Body)) return null;
				Message.Write(Body, 0, Body.Length);
			} while ((Header[1] & 0x01) == 0);
			return Message.ToArray();
		}

		static bool Fill(Stream Stream, byte[] Buffer)
		{
			for (int Got = 0, n; Got < Buffer.Length; Got += n)
			{
				if ((n = Stream.Read(Buffer, Got, Buffer.Length - Got)) == 0) return false;
			}
			return true;
		}

		/// <summary>Sends a reply (packet type 4) in packets of at most 4096 bytes.</summary>
		static void Send(Stream Stream, byte[] Reply)
		{
			byte Id = 1;
			for (int At = 0; At < Reply.Length || At == 0; At += 4088)
			{
				int Length = Math.Min(4088, Reply.Length - At);
				bool Last = At + Length >= Reply.Length;
				byte[] Packet = new byte[8 + Length];
				Packet[0] = 0x04;
				Packet[1] = (byte)(Last ? 0x01 : 0x00);
				Packet[2] = (byte)((8 + Length) >> 8);
				Packet[3] = (byte)(8 + Length);
				Packet[6] = Id++;
				Array.Copy(Reply, At, Packet, 8, Length);
				Stream.Write(Packet, 0, Packet.Length);
				if (Last) break;
			}
		}

		static byte[] PreLoginReply()
		{
			// VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID, MARS; then 0xFF and the data.
			byte[] Reply = new byte[5 * 5 + 1 + 6 + 1 + 1 + 4 + 1];
			byte[] Lengths = { 6, 1, 1, 4, 1 };
			int Data = 26;
			for (int Option = 0; Option < 5; Option++)
			{
				Reply[Option * 5] = (byte)Option;
				Reply[Option * 5 + 2] = (byte)Data;
				Reply[Option * 5 + 4] = Lengths[Option];
				Data += Lengths[Option];
			}
			Reply[25] = 0xFF;
			Reply[26] = 8;
			Reply[32] = 2;
			return Reply;
		}

		static string Login7Database(byte[] Login)
		{
			int Offset = BitConverter.ToUInt16(Login, 68), Chars = BitConverter.ToUInt16(Login, 70);
			return Encoding.Unicode.GetString(Login, Offset, Chars * 2);
		}

		static byte[] LoginReply(string Database)
		{
			Tokens Reply = new Tokens();
			Tokens Env = new Tokens();
			Env.Write((byte)1); Env.BVarChar(Database); Env.BVarChar("master");
			Reply.Write((byte)0xE3); Reply.Write((ushort)Env.Length); Reply.Append(Env);
			Tokens Ack = new Tokens();
			Ack.Write((byte)1); Ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); Ack.BVarChar("Microsoft SQL Server"); Ack.Write(new byte[] { 8, 0, 0x07, 0xD0 });
			Reply.Write((byte)0xAD); Reply.Write((ushort)Ack.Length); Reply.Append(Ack);
			Reply.Write(Done(0x00, 0));
			return Reply.ToArray();
		}

		/// <summary>
		/// One result set: int columns as INTN, the others as NVARCHAR(4000), as the catalog views
		/// give them (so longer text is cut at 4000 characters).
		/// </summary>
		static byte[] Rows(DataTable Result)
		{
			Tokens Reply = new Tokens();
			Reply.Write((byte)0x81); Reply.Write((ushort)Result.Columns.Count);
			foreach (DataColumn Column in Result.Columns)
			{
				Reply.Write((uint)0); Reply.Write((ushort)0x0001);
				if (Column.DataType == typeof(int)) Reply.Write(new byte[] { 0x26, 4 });
				else { Reply.Write((byte)0xE7); Reply.Write((ushort)8000); Reply.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); }
				Reply.BVarChar(Column.ColumnName);
			}
			foreach (DataRow Row in Result.Rows)
			{
				Reply.Write((byte)0xD1);
				foreach (DataColumn Column in Result.Columns)
				{
					object Value = Row[Column];
					if (Column.DataType == typeof(int))
					{
						if (Value == DBNull.Value) Reply.Write((byte)0);
						else { Reply.Write((byte)4); Reply.Write((int)Value); }
					}
					else if (Value == DBNull.Value) Reply.Write((ushort)0xFFFF);
					else
					{
						string Text = (string)Value;
						byte[] Bytes = Encoding.Unicode.GetBytes(Text.Length > 4000 ? Text.Substring(0, 4000) : Text);
						Reply.Write((ushort)Bytes.Length); Reply.Write(Bytes);
					}
				}
			}
			Reply.Write(Done(0x10, Result.Rows.Count));
			return Reply.ToArray();
		}

		static byte[] Error(ServerError e)
		{
			Tokens Body = new Tokens();
			Body.Write(e.Number); Body.Write((byte)1); Body.Write((byte)(e.Number == 4060 ? 11 : 16));
			Body.Write((ushort)e.Message.Length); Body.Write(Encoding.Unicode.GetBytes(e.Message));
			Body.BVarChar("127.0.0.1"); Body.BVarChar(""); Body.Write(1);
			Tokens Reply = new Tokens();
			Reply.Write((byte)0xAA); Reply.Write((ushort)Body.Length); Reply.Append(Body);
			Reply.Write(Done(0x02, 0));
			return Reply.ToArray();
		}

		static byte[] Done(ushort Status, long Count)
		{
			Tokens Token = new Tokens();
			Token.Write((byte)0xFD); Token.Write(Status); Token.Write((ushort)0xC1); Token.Write(Count);
			return Token.ToArray();
		}

		/// <summary>A little-endian token buffer.</summary>
		class Tokens : BinaryWriter
		{
			public Tokens() : base(new MemoryStream()) { }
			public int Length { get { return (int)BaseStream.Length; } }
			public byte[] ToArray() { return ((MemoryStream)BaseStream).ToArray(); }
			public void Append(Tokens Other) { Write(Other.ToArray()); }
			public void BVarChar(string Text) { Write((byte)Text.Length); Write(Encoding.Unicode.GetBytes(Text)); }
		}
	}
}
