/*
 * Stores program data in SQL Server in two ways. DB opens one shared SisoDb database for the
 * PAAsService connection and hands out sessions for typed document queries and saves.
 * ObjectPressister keeps ServiceStack JSON strings in a key-value table with created and modified
 * times. Both set up their storage on first use and keep a static flag so later calls skip the
 * setup. ObjectPressister's helpers bind the key and value as SQL parameters and format only the
 * constant table and column names into the query text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MilaLia.Core;
using MilaLia.Core.Extensions;
using MilaLia.Core.Extensions.Data;
using MilaLia.Core.Shared;
using MilaLia.Core.Shared.Enumerados;
using SisoDb;
using SisoDb.Sql2005;
using ServiceStack.Text;
using System.Data.SqlClient;

namespace PAAServices
{
    internal static class DB
    {
        static bool Created;
        static object InitLock = new object();

        static ISisoDatabase Connection;

        /// <summary>
        /// Callers own the returned session and must dispose it; Query and Save do this with using
        /// blocks.
        /// </summary>
        internal static ISession GetSession()
        {
            Init();
            return Connection.BeginSession();
        }

        internal static ISisoDatabase GetConnection()
        {
            Init();
            return Connection;
        }

        internal static List<T> Query<T>() where T : class
        {
            // ToList runs the query while the session is still open, because the results must be
            // read before the using block disposes the session.
            using (var session = GetSession())
                return session.Query<T>().ToList();
        }

        /// <summary>
        /// Inserts a document that has no Id yet and rewrites a stored one.
        /// </summary>
        internal static void Save<T>(T document, int id) where T : class
        {
            using (var session = GetSession())
            {
                // An id of 0 marks a document not yet stored; any other value, including a
                // negative one, goes to Update.
                if (id == 0)
                    session.Insert(document);
                else
                    session.Update(document);
            }
        }

        internal static void ResetData()
        {
            Init();
            Connection.Maintenance.Reset();
        }

        /// <summary>
        /// The first test skips the lock once setup is done, and the second stops a thread that
        /// waited on the lock from building a second database. Created is set only after
        /// InitializeExisting returns, so if that call throws, the next call tries again.
        /// </summary>
        static void Init()
        {
            if (Created)
                return;
            lock (InitLock)
            {
                if (Created)
                    return;
                var info = new Sql2005ConnectionInfo(SQL.GetConnectionString(BdItem.PAAsService));

                Connection = new Sql2005DbFactory()
                    .CreateDatabase(info, null);
                Connection.InitializeExisting();
                Created = true;
            }
        }
    }

    public class ObjectPressister
    {

        /// <summary>
        /// Static for the process. It is set once the table exists and any copy has run, so the
        /// setup queries repeat only until one call completes.
        /// </summary>
        static bool DataStoreCreated;

        const string OldDataStoreName = "_ModelPressistence";
        const string DataStoreName = "_NewModelPersistence";
        const string PkField = "Pk_NewModelPersistence";

        const string updateQuery = "update {0} set Model = @value, ModifiedOn = getdate() where {1} = @key";
        /// <summary>
        /// There is no column list, so the insert relies on the column order CreateDataStore
        /// creates: key, Model, CreatedOn, ModifiedOn. Both dates start at the server's current
        /// time.
        /// </summary>
        const string insertQuery = "insert into {0} values(@key, @value, getdate(), getdate())";
        const string existsQuery = "select 1 from {0} where {1} = @key";
        const string fresherThanQuery = "select 1 from {0} where {1} = @key and ModifiedOn > @data";
        const string loadQuery = "select Model from {0} where {1} = @key";

        static void CreateDataStore()
        {
            if (DataStoreCreated)
                return;

            SQL.X(BdItem.PAAsService, "if not exists (select table_name from information_schema.tables where table_name = '{0}')create table dbo.{0} (Pk_NewModelPersistence varchar(100) primary key, Model text, CreatedOn datetime, ModifiedOn datetime)".FormatWith(DataStoreName), SQL.EmptyParam);

            // Old rows are copied only while the new table is empty, so a rerun after a copy or
            // after the first save copies nothing. When the old table does not exist, the inner
            // check skips the insert. Copied rows get the current time as both CreatedOn and
            // ModifiedOn.
            if (SQL.Q(BdItem.PAAsService, "select count(*) from {0}".FormatWith(DataStoreName), SQL.EmptyParam).FirstCell<int>(0) == 0)
            {
                SQL.X(BdItem.PAAsService, "if exists (select table_name from information_schema.tables where table_name = '{0}')insert into {1} (Pk_NewModelPersistence, Model, CreatedOn, ModifiedOn) select Pk_ModelPressistence, Model, getdate(), getdate() from {0}".FormatWith(OldDataStoreName, DataStoreName), SQL.EmptyParam);
            }

            DataStoreCreated = true;
        }
        public static void SerializeModel<T>(T m, string key)
        {
            CreateDataStore();
            var value = new JsonSerializer<T>().SerializeToString(m);
            Save(key, value);
        }

        /// <summary>
        /// Returns null when no row has the key; otherwise it reads the stored text and
        /// deserializes it as T.
        /// </summary>
        public static T DeSerializeModel<T>(string key) where T : class
        {
            CreateDataStore();
            if (Exists(key) == false)
                return null;

            var value = Load(key);

            return new JsonSerializer<T>().DeserializeFromString(value);
        }

        /// <summary>
        /// Returns null unless the row exists and its ModifiedOn is strictly later than
        /// fresherThan. For a row modified at 10:00, passing 09:30 loads the model, while passing
        /// 10:00 gives null.
        /// </summary>
        public static T DeSerializeModel<T>(string key, DateTime fresherThan) where T : class
        {
            CreateDataStore();
            if (IsFresherThan(key, fresherThan) == false)
                return null;

            var value = Load(key);
            return new JsonSerializer<T>().DeserializeFromString(value);
        }

        /// <summary>
        /// An upsert in two statements: an existence check, then either an update that also
        /// refreshes ModifiedOn or an insert.
        /// </summary>
        static void Save(string key, string value)
        {
            CreateDataStore();
            if (Exists(key))
                Update(key, value);
            else
                Insert(key, value);
        }

        static void Update(string key, string value)
        {
            var keyparam = new SqlParameter("@key", key);
            var valueparam = new SqlParameter("@value", value);
            SQL.X(BdItem.PAAsService, updateQuery.FormatWith(DataStoreName, PkField), keyparam, valueparam);
        }

        static void Insert(string key, string value)
        {
            var keyparam = new SqlParameter("@key", key);
            var valueparam = new SqlParameter("@value", value);

            SQL.X(BdItem.PAAsService, insertQuery.FormatWith(DataStoreName), keyparam, valueparam);
        }

        static bool Exists(string key)
        {
            var keyparam = new SqlParameter("@key", key);
            return SQL.Q(BdItem.PAAsService, existsQuery.FormatWith(DataStoreName, PkField), keyparam).FirstCell<int>(0) > 0;
        }

        static bool IsFresherThan(string key, DateTime validity)
        {
            var keyparam = new SqlParameter("@key", key);
            // Sent as a date and time, so a moment later on the row's own day is not read as midnight.
            var dateparam = new SqlParameter("@data", validity);
            return SQL.Q(BdItem.PAAsService, fresherThanQuery.FormatWith(DataStoreName, PkField), keyparam, dateparam).FirstCell<int>(0) > 0;
        }

        static string Load(string key)
        {
            var keyparam = new SqlParameter("@key", key);
            return SQL.Q(BdItem.PAAsService, loadQuery.FormatWith(DataStoreName, PkField), keyparam).FirstCell("");
        }
    }
}
