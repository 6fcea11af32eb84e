// Stand-in for SQL Server's client: the System.Data.SqlClient members that the service calls,
// and no others, each handing on to Npgsql, so that the service's SQL runs on PostgreSQL.
using Npgsql;

namespace System.Data.SqlClient
{
  public class SqlConnection : IDisposable
  {
    internal readonly NpgsqlConnection connection;

    public SqlConnection(string connectionString)
    {
      connection = new NpgsqlConnection(connectionString);
    }

    public void Open()
    {
      connection.Open();
    }

    public void Dispose()
    {
      connection.Dispose();
    }
  }

  public class SqlCommand
  {
    private readonly NpgsqlCommand command;

    public SqlCommand(string sql, SqlConnection connection)
    {
      command = new NpgsqlCommand(sql, connection.connection);
      Parameters = new SqlParameterCollection(command.Parameters);
    }

    public SqlParameterCollection Parameters { get; }

    public SqlDataReader ExecuteReader()
    {
      return new SqlDataReader(command.ExecuteReader());
    }

    public object ExecuteScalar()
    {
      return command.ExecuteScalar();
    }

    public int ExecuteNonQuery()
    {
      return command.ExecuteNonQuery();
    }
  }

  public class SqlParameterCollection
  {
    private readonly NpgsqlParameterCollection parameters;

    internal SqlParameterCollection(NpgsqlParameterCollection parameters)
    {
      this.parameters = parameters;
    }

    /// <summary>
    /// Returns nothing, unlike SqlClient's AddWithValue, which returns the added SqlParameter.
    /// </summary>
    public void AddWithValue(string parameterName, object value)
    {
      parameters.AddWithValue(parameterName, value);
    }
  }

  /// <summary>
  /// Has no Dispose or Close, unlike SqlClient's SqlDataReader, so the Npgsql reader inside is not
  /// closed through this class.
  /// </summary>
  public class SqlDataReader
  {
    private readonly NpgsqlDataReader reader;

    internal SqlDataReader(NpgsqlDataReader reader)
    {
      this.reader = reader;
    }

    public bool Read()
    {
      return reader.Read();
    }

    public object this[int i] => reader[i];

    public object this[string name] => reader[name];
  }
}
