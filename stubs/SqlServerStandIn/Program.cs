// Stand-in for SQL Server, for development and tests only: SQL Server can't be had on this machine.
// It listens on 127.0.0.1, speaks the part of TDS 7.4 that System.Data.SqlClient uses (PRELOGIN
// without encryption, LOGIN7 with no logins, SQL batch, RPC by name and sp_executesql) and runs each
// statement on SQLite, after TSql.Translate has turned the project's T-SQL into SQLite's.
// Use: SqlServerStandIn <port> <sqlite file> [T-SQL script ...]  (scripts are split on GO lines)
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

static class StandIn
{
	static SqliteConnection db;
	static readonly object dbLock = new object();
	static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x00 }; // Latin1_General_CI_AS, code page 1252

	static int Main(string[] args)
	{
		db = new SqliteConnection("Data Source=" + args[1]);
		db.Open();
		TSql.AddFunctions(db);
		foreach (string script in args.Skip(2))
			foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
			{
				if (batch.Trim().Length == 0) continue;
				string error = Run(new BinaryWriter(Stream.Null), batch, new Dictionary<string, object>());
				if (error != null) { Console.Error.WriteLine(script + ": " + error + "\n" + batch); return 1; }
			}
		var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
		listener.Start();
		Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + args[0] + ", data in " + args[1]);
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() => Session(client)) { IsBackground = true }.Start();
		}
	}

	static void Session(TcpClient client)
	{
		using (client)
		{
			Stream s = client.GetStream();
			try
			{
				while (ReadMessage(s, out int type, out byte[] data))
				{
					var r = new BinaryReader(new MemoryStream(data), Encoding.Unicode);
					var ms = new MemoryStream();
					var w = new BinaryWriter(ms);
					switch (type)
					{
						case 0x12: PreLogin(w); break;
						case 0x10: Login(w); break;
						case 0x01: r.ReadBytes(r.ReadInt32() - 4); Run(w, new string(r.ReadChars((data.Length - (int)r.BaseStream.Position) / 2)), new Dictionary<string, object>()); break;
						case 0x03: Rpc(r, w); break;
						case 0x06: Done(w, 0x20, 0); break;
						default: Error(w, "TDS message 0x" + type.ToString("X2") + " is not served here"); Done(w, 0x02, 0); break;
					}
					Send(s, ms.ToArray());
				}
			}
			catch (Exception) { } // the client went away, or sent what is not served: the connection closes
		}
	}

	static bool ReadMessage(Stream s, out int type, out byte[] data)
	{
		var ms = new MemoryStream();
		int status;
		type = 0;
		do
		{
			byte[] h = ReadN(s, 8);
			if (h == null) { data = null; return false; }
			type = h[0];
			status = h[1];
			ms.Write(ReadN(s, ((h[2] << 8) | h[3]) - 8));
		} while ((status & 1) == 0);
		data = ms.ToArray();
		return true;
	}

	static byte[] ReadN(Stream s, int n)
	{
		byte[] b = new byte[n];
		for (int i = 0, k; i < n; i += k)
			if ((k = s.Read(b, i, n - i)) == 0) return null;
		return b;
	}

	static void Send(Stream s, byte[] payload)
	{
		const int max = 4096 - 8;
		for (int off = 0, id = 1; off < payload.Length || off == 0; off += max, id++)
		{
			int n = Math.Min(max, payload.Length - off);
			bool last = off + n >= payload.Length;
			s.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id, 0 });
			s.Write(payload, off, n);
			if (last) break;
		}
	}

	/// <summary>
	/// Encryption is answered as not supported, so a client that requires encryption can't connect,
	/// unlike SQL Server, which can encrypt the connection.
	/// </summary>
	static void PreLogin(BinaryWriter w)
	{
		// VERSION at offset 11 (6 bytes), ENCRYPTION at 17 (1 byte: 2, not supported), terminator
		w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 11, 0, 0x0C, 0x38, 0, 0, 0x02 });
	}

	/// <summary>
	/// The LOGIN7 message is never read, so any login and password are accepted and the reply
	/// always names the same database, unlike SQL Server, which checks the login and uses the
	/// requested database.
	/// </summary>
	static void Login(BinaryWriter w)
	{
		Token(w, 0xE3, t => { t.Write((byte)1); BVarChar(t, "dorvenex"); BVarChar(t, "master"); });
		Token(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(collation); t.Write((byte)0); });
		Token(w, 0xAD, t =>
		{
			t.Write((byte)1);
			t.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
			BVarChar(t, "SqlServerStandIn");
			t.Write(new byte[] { 11, 0, 0x0C, 0x38 });
		});
		Done(w, 0, 0);
	}

	static void Rpc(BinaryReader r, BinaryWriter w)
	{
		r.ReadBytes(r.ReadInt32() - 4);
		int nameLength = r.ReadUInt16();
		string proc = nameLength == 0xFFFF ? "#" + r.ReadUInt16() : new string(r.ReadChars(nameLength));
		r.ReadUInt16();
		var values = new List<object>();
		var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		while (r.BaseStream.Position < r.BaseStream.Length)
		{
			byte length = r.ReadByte();
			if (length == 0xFF || length == 0x80) break; // a further RPC in the same batch is not served
			string name = new string(r.ReadChars(length));
			r.ReadByte();
			object value = ReadValue(r);
			values.Add(value);
			parameters[name] = value;
		}
		if (proc == "#10" || proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
			Run(w, (string)values[0], parameters);
		else
			Run(w, proc, parameters, true);
	}

	static object ReadValue(BinaryReader r)
	{
		byte type = r.ReadByte();
		switch (type)
		{
			case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:
			{
				r.ReadByte();
				int n = r.ReadByte();
				if (n == 0) return null;
				byte[] d = r.ReadBytes(n);
				switch (type)
				{
					case 0x26: return n == 1 ? d[0] : n == 2 ? BitConverter.ToInt16(d) : n == 4 ? BitConverter.ToInt32(d) : BitConverter.ToInt64(d);
					case 0x68: return d[0] != 0 ? 1L : 0L;
					case 0x6D: return n == 4 ? BitConverter.ToSingle(d) : BitConverter.ToDouble(d);
					case 0x6E: return (n == 4 ? BitConverter.ToInt32(d) : ((long)BitConverter.ToInt32(d) << 32) | BitConverter.ToUInt32(d, 4)) / 10000.0;
					default:
						// datetime values are kept as text to the second, so the milliseconds that
						// SQL Server would keep are dropped.
						return TSql.DateText(new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(d)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(d, 4) * 10 / 3.0)));
				}
			}
			case 0x6A: case 0x6C:
			{
				r.ReadBytes(2);
				int scale = r.ReadByte();
				int n = r.ReadByte();
				if (n == 0) return null;
				int sign = r.ReadByte() == 1 ? 1 : -1;
				// decimal and numeric values become double here, losing the exact value that SQL
				// Server keeps.
				return sign * (double)new BigInteger(r.ReadBytes(n - 1), true) / Math.Pow(10, scale);
			}
			case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
			{
				int max = r.ReadUInt16();
				bool binary = type == 0xA5 || type == 0xAD;
				if (!binary) r.ReadBytes(5);
				byte[] d = max == 0xFFFF ? ReadPlp(r) : r.ReadUInt16() is var n && n == 0xFFFF ? null : r.ReadBytes(n);
				if (d == null || binary) return d;
				return (type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.Latin1).GetString(d);
			}
		}
		// Parameter types other than these throw, and Session then closes the connection, whereas
		// SQL Server accepts them.
		throw new NotSupportedException("parameter type 0x" + type.ToString("X2") + " is not served here");
	}

	static byte[] ReadPlp(BinaryReader r)
	{
		if (r.ReadUInt64() == ulong.MaxValue) return null;
		var ms = new MemoryStream();
		for (uint n; (n = r.ReadUInt32()) != 0; ) ms.Write(r.ReadBytes((int)n));
		return ms.ToArray();
	}

	/// Runs a batch, or the stored procedure of that name; writes its results, and returns the error, if any.
	static string Run(BinaryWriter w, string sql, Dictionary<string, object> parameters, bool procedure = false)
	{
		try
		{
			lock (dbLock)
			{
				if (!procedure && TSql.DefineProcedure(sql)) { Done(w, 0, 0); return null; }
				string forXml;
				string text = procedure ? TSql.Procedure(sql, parameters, out forXml) : TSql.Translate(sql, out forXml);
				using var cmd = db.CreateCommand();
				cmd.CommandText = text;
				foreach (var p in parameters)
					if (p.Key.StartsWith("@"))
						cmd.Parameters.AddWithValue(p.Key.ToLowerInvariant(), p.Value ?? DBNull.Value);
				using var reader = cmd.ExecuteReader();
				do
				{
					if (reader.FieldCount == 0) continue;
					var names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
					var rows = new List<object[]>();
					while (reader.Read())
						rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray());
					if (forXml != null)
					{
						string xml = string.Concat(rows.Select(row => "<" + forXml + string.Concat(names.Select((n, i) => row[i] == null ? ""
							: " " + n + "=\"" + System.Security.SecurityElement.Escape(Convert.ToString(row[i], System.Globalization.CultureInfo.InvariantCulture)) + "\"")) + "/>"));
						names = new List<string> { "XML_F52E2B61-18A1-11d1-B105-00805F49916B" };
						rows = xml.Chunk(2033).Select(c => new object[] { new string(c) }).ToList();
					}
					WriteResult(w, names, rows);
				} while (reader.NextResult());
				Done(w, reader.RecordsAffected >= 0 ? 0x10 : 0, Math.Max(reader.RecordsAffected, 0));
				return null;
			}
		}
		catch (Exception e) when (e is SqliteException || e is InvalidOperationException || e is FormatException || e is KeyNotFoundException)
		{
			Error(w, e.Message);
			Done(w, 0x02, 0);
			return e.Message;
		}
	}

	static void WriteResult(BinaryWriter w, List<string> names, List<object[]> rows)
	{
		// A column's kind comes from its values: text wins over float, float over integer.
		char[] kinds = names.Select((n, i) =>
		{
			var v = rows.Select(row => row[i]).Where(x => x != null).ToList();
			// Columns are typed from their values and not from declared types: integers are sent
			// as bigint and text as nvarchar(8000), unlike SQL Server, which reports each column's
			// declared type.
			return v.Count == 0 || v.Any(x => x is string) ? 's' : v.Any(x => x is double) ? 'f' : v.All(x => x is long) ? 'i' : v.All(x => x is byte[]) ? 'b' : 's';
		}).ToArray();
		w.Write((byte)0x81);
		w.Write((ushort)names.Count);
		for (int i = 0; i < names.Count; i++)
		{
			w.Write(0);
			w.Write((ushort)1);
			switch (kinds[i])
			{
				case 'i': w.Write(new byte[] { 0x26, 8 }); break;
				case 'f': w.Write(new byte[] { 0x6D, 8 }); break;
				case 'b': w.Write((byte)0xA5); w.Write((ushort)8000); break;
				default: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(collation); break;
			}
			BVarChar(w, names[i]);
		}
		foreach (object[] row in rows)
		{
			w.Write((byte)0xD1);
			for (int i = 0; i < names.Count; i++)
			{
				object v = row[i];
				if (kinds[i] == 'i' || kinds[i] == 'f')
				{
					w.Write((byte)(v == null ? 0 : 8));
					if (v != null) { if (kinds[i] == 'i') w.Write((long)v); else w.Write(Convert.ToDouble(v)); }
					continue;
				}
				byte[] d = v == null ? null : kinds[i] == 'b' ? (byte[])v
					: Encoding.Unicode.GetBytes(v is byte[] bytes ? Convert.ToHexString(bytes) : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
				w.Write((ushort)(d == null ? 0xFFFF : d.Length));
				if (d != null) w.Write(d);
			}
		}
		Done(w, 0x11, rows.Count);
	}

	static void Done(BinaryWriter w, int status, long count)
	{
		w.Write((byte)0xFD);
		w.Write((ushort)status);
		w.Write((ushort)0xC1);
		w.Write(count);
	}

	static void Error(BinaryWriter w, string message)
	{
		Token(w, 0xAA, t =>
		{
			// Every error carries number 50000, state 1 and severity 16 whatever its cause, unlike
			// SQL Server, whose errors carry their own numbers.
			t.Write(50000);
			t.Write((byte)1);
			t.Write((byte)16);
			t.Write((ushort)message.Length);
			t.Write(Encoding.Unicode.GetBytes(message));
			BVarChar(t, "SqlServerStandIn");
			BVarChar(t, "");
			t.Write(1);
		});
	}

	static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
	{
		var ms = new MemoryStream();
		body(new BinaryWriter(ms));
		w.Write(token);
		w.Write((ushort)ms.Length);
		w.Write(ms.ToArray());
	}

	static void BVarChar(BinaryWriter w, string s)
	{
		w.Write((byte)s.Length);
		w.Write(Encoding.Unicode.GetBytes(s));
	}
}
