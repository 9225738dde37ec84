// Stand-in for SQL Server's in-process CLR host, which does not run on these machines.
// The context connection reads the SQLite database that CLRPERF_DB names, the pipe prints
// each result set to standard output, and Main does what EXEC does.
using System;
using System.Data.SqlTypes;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.Server;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        private readonly SqliteConnection connection;

        // Any connection string means the context connection here.
        public SqlConnection(string connectionString)
        {
            connection = new SqliteConnection("Data Source=" + Environment.GetEnvironmentVariable("CLRPERF_DB"));
        }

        public void Open()
        {
            connection.Open();
        }

        public SqlCommand CreateCommand()
        {
            return new SqlCommand(connection.CreateCommand());
        }

        // Closing the SQLite connection also disposes its commands and their open readers.
        public void Dispose()
        {
            connection.Dispose();
        }
    }

    public class SqlCommand
    {
        private readonly SqliteCommand command;

        public SqlCommand(SqliteCommand command)
        {
            this.command = command;
        }

        public string CommandText
        {
            get { return command.CommandText; }
            set { command.CommandText = value; }
        }

        public SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(command.ExecuteReader());
        }
    }

    public class SqlDataReader
    {
        private readonly SqliteDataReader reader;

        public SqlDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public int GetInt32(int i)
        {
            return reader.GetInt32(i);
        }

        public SqlChars GetSqlChars(int i)
        {
            return new SqlChars(reader.GetString(i).ToCharArray());
        }

        public SqlDateTime GetSqlDateTime(int i)
        {
            return new SqlDateTime(reader.GetDateTime(i));
        }

        public void Close()
        {
            reader.Close();
        }
    }
}

namespace Microsoft.SqlServer.Server
{
    public static class SqlContext
    {
        public static SqlPipe Pipe { get; } = new SqlPipe();
    }

    // Prints a result set as a line of column names, a line a row with tab-parted fields, then an
    // empty line.
    public class SqlPipe
    {
        public void SendResultsStart(SqlDataRecord record)
        {
            string[] names = new string[record.FieldCount];
            for (int i = 0; i < names.Length; i++)
                names[i] = record.GetName(i);
            Console.WriteLine(string.Join("\t", names));
        }

        public void SendResultsRow(SqlDataRecord record)
        {
            string[] fields = new string[record.FieldCount];
            for (int i = 0; i < fields.Length; i++)
            {
                object value = record.GetValue(i);
                fields[i] = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd") : value.ToString();
            }
            Console.WriteLine(string.Join("\t", fields));
        }

        public void SendResultsEnd()
        {
            Console.WriteLine();
        }
    }
}

public static class SqlServer
{
    // Does what EXEC clr_ProdSched_MemLow_DataHigh_SO @startDate, @numWeeks, @K does.
    public static int Main(string[] args)
    {
        return ClrPerf.ProdSched_MemLow_DataHigh_SO(SqlDateTime.Parse(args[0]), int.Parse(args[1]), int.Parse(args[2]));
    }
}
