// Stand-in for SisoDb, the document store that DB opens: documents are ServiceStack.Text JSON in one
// MariaDB table, keyed by type and Id, with only the members that PAAServices calls.
using System;
using System.Collections.Generic;
using MySqlConnector;
using ServiceStack.Text;

namespace SisoDb
{
    public interface ISisoDatabase
    {
        ISisoDatabaseMaintenance Maintenance { get; }
        void InitializeExisting();
        ISession BeginSession();
    }

    public interface ISisoDatabaseMaintenance
    {
        void Reset();
    }

    public interface ISession : IDisposable
    {
        IEnumerable<T> Query<T>() where T : class;
        void Insert<T>(T item) where T : class;
        void Update<T>(T item) where T : class;
    }
}

namespace SisoDb.Sql2005
{
    public class Sql2005ConnectionInfo
    {
        public Sql2005ConnectionInfo(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }
    }

    public class Sql2005DbFactory
    {
        public ISisoDatabase CreateDatabase(Sql2005ConnectionInfo info, object settings)
        {
            return new Sql2005Database(info.ConnectionString);
        }
    }

    class Sql2005Database : ISisoDatabase, ISisoDatabaseMaintenance
    {
        readonly string connectionString;

        public Sql2005Database(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public ISisoDatabaseMaintenance Maintenance
        {
            get { return this; }
        }

        public void InitializeExisting()
        {
            Execute("create table if not exists SisoDocuments (DocType varchar(200), Id int, Json longtext, primary key (DocType, Id))");
        }

        public void Reset()
        {
            Execute("delete from SisoDocuments");
        }

        public ISession BeginSession()
        {
            return new Sql2005Session(connectionString);
        }

        void Execute(string sql)
        {
            using (var session = new Sql2005Session(connectionString))
                session.Command<object>(sql, null).ExecuteNonQuery();
        }
    }

    class Sql2005Session : ISession
    {
        readonly MySqlConnection connection;

        public Sql2005Session(string connectionString)
        {
            connection = new MySqlConnection(connectionString);
            connection.Open();
        }

        public IEnumerable<T> Query<T>() where T : class
        {
            var documents = new List<T>();
            using (var reader = Command<T>("select Json from SisoDocuments where DocType = @type order by Id", null).ExecuteReader())
                while (reader.Read())
                    documents.Add(JsonSerializer.DeserializeFromString<T>(reader.GetString(0)));
            return documents;
        }

        public void Insert<T>(T item) where T : class
        {
            // Ids are given per type in creation order.
            var id = typeof(T).GetProperty("Id");
            if ((int)id.GetValue(item) == 0)
                id.SetValue(item, Convert.ToInt32(Command<T>("select coalesce(max(Id), 0) + 1 from SisoDocuments where DocType = @type", null).ExecuteScalar()));
            Command("insert into SisoDocuments values (@type, @id, @json)", item).ExecuteNonQuery();
        }

        public void Update<T>(T item) where T : class
        {
            Command("update SisoDocuments set Json = @json where DocType = @type and Id = @id", item).ExecuteNonQuery();
        }

        internal MySqlCommand Command<T>(string sql, T item) where T : class
        {
            var command = new MySqlCommand(sql, connection);
            command.Parameters.AddWithValue("@type", typeof(T).FullName);
            if (item != null)
            {
                command.Parameters.AddWithValue("@id", typeof(T).GetProperty("Id").GetValue(item));
                command.Parameters.AddWithValue("@json", JsonSerializer.SerializeToString(item));
            }
            return command;
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
