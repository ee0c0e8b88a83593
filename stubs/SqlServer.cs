// Stand-in for Microsoft SQL Server: speaks the TDS that Mono's SqlClient uses with Encrypt=false and
// does the work on PostgreSQL. Arguments: TDS port, WebAPI port, PostgreSQL connection string.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

class SqlServer
{
  static readonly byte[] Collation = { 9, 4, 0xD0, 0, 0x34 };

  // The rows that SqlCommandBuilder.DeriveParameters reads, from PostgreSQL's catalog.
  const string ParametersOf = @"SELECT '@' || parameter_name ""PARAMETER_NAME"",
    (CASE parameter_mode WHEN 'IN' THEN 1 WHEN 'INOUT' THEN 2 ELSE 3 END)::int2 ""PARAMETER_TYPE"",
    (CASE p.data_type WHEN 'integer' THEN 8 WHEN 'bigint' THEN 0 WHEN 'smallint' THEN 16 WHEN 'boolean' THEN 2
      WHEN 'double precision' THEN 6 ELSE 12 END)::int2 ""MANAGED_DATA_TYPE"", 0 ""CHARACTER_MAXIMUM_LENGTH""
    FROM information_schema.parameters p JOIN information_schema.routines USING (specific_schema, specific_name)
    WHERE routine_name = lower(@procedure_name) ORDER BY ordinal_position";

  Stream net;
  NpgsqlConnection pg;
  NpgsqlTransaction tx;
  BinaryWriter w;

  static void Main(string[] args)
  {
    new Thread(() => WebApi.Listen(int.Parse(args[1]))).Start();
    var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
    listener.Start();
    while (true)
    {
      var client = listener.AcceptTcpClient();
      new Thread(() =>
      {
        using (client)
          new SqlServer { net = client.GetStream(), pg = new NpgsqlConnection(args[2]) }.Serve();
      }).Start();
    }
  }

  void Serve()
  {
    using var _ = pg;
    pg.Open();
    var header = new byte[8];
    while (true)
    {
      var message = new MemoryStream();
      do
      {
        if (net.ReadAtLeast(header, 8, false) < 8)
          return;
        var body = new byte[(header[2] << 8 | header[3]) - 8];
        net.ReadExactly(body);
        message.Write(body);
      } while ((header[1] & 1) == 0);
      message.Position = 0;
      var r = new BinaryReader(message, Encoding.Unicode);
      var response = new MemoryStream();
      w = new BinaryWriter(response, Encoding.Unicode);
      try
      {
        if (header[0] == 18) // PRELOGIN: version, and encryption not supported
          w.Write([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2]);
        else if (header[0] == 16) // LOGIN7
        {
          // Any LOGIN7 gets this reply without its user or password being checked, unlike SQL
          // Server, which refuses wrong credentials.
          EnvChange(7, Collation);
          w.Write([0xAD, 30, 0, 1, 0x74, 0, 0, 4]);
          BVarChar("PostgreSQL");
          w.Write(0x10000000);
          Done(0, 0);
        }
        else
        {
          r.ReadBytes(r.ReadInt32() - 4);
          if (header[0] == 1) // SQL batch
            Execute(new string(r.ReadChars((int)(message.Length - message.Position) / 2)), []);
          else if (header[0] == 3)
            Rpc(r);
          else if (header[0] == 14)
            Transaction(r.ReadUInt16());
        }
      }
      catch (Exception e)
      {
        response.SetLength(0);
        string text = (e as PostgresException)?.MessageText ?? e.Message;
        w.Write((byte)0xAA);
        w.Write((ushort)(14 + 2 * text.Length));
        w.Write([0x50, 0xC3, 0, 0, 1, 16]);
        w.Write((ushort)text.Length);
        w.Write(text.ToCharArray());
        w.Write([0, 0, 0, 0, 0, 0]);
        Done(2, 0);
      }
      var data = response.ToArray();
      for (int offset = 0, length; offset == 0 || offset < data.Length; offset += length)
      {
        length = Math.Min(4088, data.Length - offset);
        net.Write([4, (byte)(offset + length == data.Length ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 0, 0]);
        net.Write(data, offset, length);
      }
    }
  }

  // RPC: sp_executesql, the parameter query of SqlCommandBuilder.DeriveParameters, or a procedure.
  void Rpc(BinaryReader r)
  {
    int nameLength = r.ReadUInt16();
    string procedure = nameLength < 0xFFFF ? new string(r.ReadChars(nameLength))
      : r.ReadUInt16() == 10 ? null : throw new NotSupportedException("RPC id");
    r.ReadUInt16();
    var parameters = new List<(string Name, object Value)>();
    while (r.BaseStream.Position < r.BaseStream.Length)
    {
      string name = new string(r.ReadChars(r.ReadByte())).TrimStart('@');
      r.ReadByte();
      parameters.Add((name, ReadValue(r)));
    }
    // Because SELECT @@ERROR is replaced with SELECT 0, the flag a batch reads here is always 0.
    // SQL Server instead gives the error number of the statement before it.
    if (procedure == null)
      Execute(((string)parameters[0].Value).Replace("\nSELECT @@ERROR", ";\nSELECT 0"), parameters.Skip(2));
    else if (procedure.Contains("sp_procedure_params_"))
      Execute(ParametersOf, parameters);
    else
    {
      var kind = new NpgsqlCommand("SELECT prokind FROM pg_proc WHERE proname = lower(@n)", pg, tx) { Parameters = { new("n", procedure) } }.ExecuteScalar();
      Execute((kind is 'p' ? "CALL " : "SELECT * FROM ") + procedure + "(" + string.Join(", ", parameters.Select(p => p.Name + " => @" + p.Name)) + ")",
        parameters, kind is 'p');
    }
  }

  // A parameter's value: int, bigint, smallint, tinyint, bit, float, real, nchar or nvarchar.
  static object ReadValue(BinaryReader r)
  {
    byte type = r.ReadByte();
    if (type == 0xE7 || type == 0xEF)
    {
      int maximum = r.ReadUInt16();
      r.ReadBytes(5);
      if (maximum < 0xFFFF)
      {
        int length = r.ReadUInt16();
        return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
      }
      if (r.ReadInt64() == -1)
        return null;
      var text = new MemoryStream();
      for (int chunk; (chunk = r.ReadInt32()) > 0;)
        text.Write(r.ReadBytes(chunk));
      return Encoding.Unicode.GetString(text.ToArray());
    }
    // A parameter of any other type, such as datetime or decimal, throws here, unlike SQL Server,
    // which accepts them.
    if (type != 0x26 && type != 0x68 && type != 0x6D)
      throw new NotSupportedException("TDS type " + type);
    r.ReadByte();
    var value = r.ReadBytes(r.ReadByte());
    return (type, value.Length) switch
    {
      (_, 0) => null,
      (0x68, _) => value[0] != 0,
      (0x6D, 4) => BitConverter.ToSingle(value),
      (0x6D, _) => BitConverter.ToDouble(value),
      (_, 1) => value[0],
      (_, 2) => BitConverter.ToInt16(value),
      (_, 4) => BitConverter.ToInt32(value),
      _ => BitConverter.ToInt64(value)
    };
  }

  // Runs the SQL on PostgreSQL; a procedure's row comes back as output parameters, any other row as a result set.
  void Execute(string sql, IEnumerable<(string Name, object Value)> parameters, bool outputs = false)
  {
    using var cmd = new NpgsqlCommand(sql, pg, tx);
    foreach (var p in parameters)
      cmd.Parameters.Add(p.Value is string ? new(p.Name, NpgsqlDbType.Unknown) { Value = p.Value } : new NpgsqlParameter(p.Name, p.Value ?? DBNull.Value));
    using var reader = cmd.ExecuteReader();
    do
    {
      if (reader.FieldCount > 0 && !outputs)
      {
        w.Write((byte)0x81);
        w.Write((ushort)reader.FieldCount);
        for (int i = 0; i < reader.FieldCount; i++)
        {
          Column(reader, i);
          BVarChar(reader.GetName(i));
        }
      }
      while (reader.Read())
      {
        if (!outputs)
          w.Write((byte)0xD1);
        for (int i = 0; i < reader.FieldCount; i++)
        {
          if (outputs)
          {
            w.Write((byte)0xAC);
            w.Write((ushort)i);
            BVarChar("@" + reader.GetName(i));
            w.Write((byte)1);
            Column(reader, i);
          }
          Value(reader, i);
        }
      }
      Done(1, 0);
    } while (reader.NextResult());
    Done(0x10, Math.Max(0, reader.RecordsAffected));
  }

  // User type, flags (nullable) and TYPE_INFO: int, bigint, smallint, bit, float, else nvarchar(max).
  void Column(NpgsqlDataReader reader, int i)
  {
    w.Write(0);
    w.Write((ushort)1);
    w.Write(TypeInfo(reader.GetFieldType(i)));
  }

  /// <summary>
  /// Columns of any other type, dates and decimals among them, are sent as nvarchar(max) text made
  /// with the invariant culture, unlike SQL Server, which sends each in its own type.
  /// </summary>
  static byte[] TypeInfo(Type type) => type == typeof(short) ? [0x26, 2] : type == typeof(int) ? [0x26, 4] : type == typeof(long) ? [0x26, 8]
    : type == typeof(bool) ? [0x68, 1] : type == typeof(double) || type == typeof(float) ? [0x6D, 8] : [0xE7, 0xFF, 0xFF, .. Collation];

  void Value(NpgsqlDataReader reader, int i)
  {
    object value = reader.IsDBNull(i) ? null : reader.GetValue(i);
    byte[] info = TypeInfo(reader.GetFieldType(i));
    if (info[0] != 0xE7)
    {
      byte[] bytes = value == null ? [] : info[0] == 0x6D ? BitConverter.GetBytes(Convert.ToDouble(value)) : BitConverter.GetBytes(Convert.ToInt64(value))[..info[1]];
      w.Write((byte)bytes.Length);
      w.Write(bytes);
      return;
    }
    var text = value == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
    w.Write(text?.Length ?? -1L);
    if (text?.Length > 0)
    {
      w.Write(text.Length);
      w.Write(text);
    }
    if (text != null)
      w.Write(0);
  }

  // Transaction manager request: begin (5), commit (7) or rollback (8) on the PostgreSQL connection.
  void Transaction(ushort request)
  {
    if (request == 5)
    {
      tx = pg.BeginTransaction();
      // Every transaction begun here reports the same descriptor, unlike SQL Server, which gives
      // each transaction its own.
      EnvChange(8, BitConverter.GetBytes(1L));
    }
    else if (request == 7 || request == 8)
    {
      if (request == 7)
        tx.Commit();
      else
        tx.Rollback();
      tx = null;
      EnvChange((byte)(request + 2), []);
    }
    Done(0, 0);
  }

  void EnvChange(byte type, byte[] value)
  {
    w.Write([0xE3, (byte)(3 + value.Length), 0, type, (byte)value.Length]);
    w.Write(value);
    w.Write((byte)0);
  }

  void BVarChar(string text)
  {
    w.Write((byte)text.Length);
    w.Write(text.ToCharArray());
  }

  void Done(ushort status, long count)
  {
    w.Write((byte)0xFD);
    w.Write(status);
    w.Write((ushort)0);
    w.Write(count);
  }
}
