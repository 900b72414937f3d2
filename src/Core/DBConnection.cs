/*
 * Wraps one SQLite database file in the app library folder, opening it lazily through sqlite-net
 * and serializing every call that takes LockPoint. The static Databases registry builds itself on
 * first access from the icons, metadata, blogs and duplicates connections plus each place
 * database, keyed by Identifier. OpenConnection copies a bundled default asset into place when the
 * file is missing. Subclasses that widen OpenFlags to writable must override
 * InitializeNewDatabase, which runs after each such open. Read helpers catch and log failures and
 * return empty or default results, while insert, update and delete let exceptions through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using SQLite;

namespace zalraRen.Core
{
    public class DBConnection
    {
        /// <summary>
        /// Exposed so outside code can lock the same object around several calls; Monitor locks are
        /// reentrant, so these methods can still be called on the thread that holds it.
        /// </summary>
        public object LockPoint { get { return _lockPoint; } }
        private readonly object _lockPoint = new object();

        // Strongly held dictionary of databases
        protected static Dictionary<string, DBConnection> _databases;

        protected string _identifier;
        protected string _filePath;
        protected string _defaultAssetName;
        protected SQLiteConnection _connection;

        /// <summary>
        /// Keyed by Identifier, so a second connection with the same identifier replaces the first
        /// instead of throwing.
        /// </summary>
        protected static void AddDatabase(DBConnection db)
        {
            _databases[db.Identifier] = db;
        }

        public static Dictionary<string, DBConnection> Databases
        {
            get
            {
                // Built on first read only; 16 is an initial capacity, not a limit, so any number
                // of place databases can be added.
                if (_databases == null)
                {
                    _databases = new Dictionary<string, DBConnection>(16);

                    AddDatabase(IconsDBConnection.DBConnection);
                    AddDatabase(MetadataDBConnection.DBConnection);
                    AddDatabase(BlogsDBConnection.DBConnection);
                    AddDatabase(DuplicatesDBConnection.DBConnection);
                    foreach (var db in PlacesDBConnection.DBConnection.PlaceDBs)
                    {
                        AddDatabase(db);
                    }
                }
                return _databases;
            }
        }

        public string Identifier { get { return _identifier; } }

        public string FilePath { get { return _filePath; } }

        /// <summary>
        /// Identifier and asset name are the same string, and the file lives in the library folder,
        /// e.g. an asset name "blogs" gives &lt;library&gt;/blogs.sqlite3.
        /// </summary>
        public DBConnection(string defaultAssetName)
        {
            _identifier = defaultAssetName;
            _defaultAssetName = defaultAssetName;
            _filePath = Path.Combine(FileUtil.GetLibraryPath(), defaultAssetName + ".sqlite3");
        }

        /// <summary>
        /// Base connections open read-only; subclasses override this to add ReadWrite or Create,
        /// which also makes OpenConnection call InitializeNewDatabase.
        /// </summary>
        protected virtual SQLiteOpenFlags OpenFlags
        {
            get { return SQLiteOpenFlags.ReadOnly; }
        }

        /// <summary>
        /// Runs after every writable open, not just when the file is new, so overrides must cope
        /// with an existing schema; this base version throws, so a writable subclass must override
        /// it.
        /// </summary>
        protected virtual void InitializeNewDatabase()
        {
            throw new NotImplementedException("InitializeNewDatabase must be implemented by sub-class");
        }

        public void OpenConnection()
        {
            lock (LockPoint)
            {
                if (_connection == null)
                {
                    Console.WriteLine("Opening database '{0}' from '{1}'", _defaultAssetName, _filePath);
                    var flags = OpenFlags;
                    // A missing file is first filled from the bundled sqlite3 asset of the same
                    // name; with no asset, a read-only open has nothing to open and throws, while
                    // writable flags go on to the open with no file in place.
                    if (!File.Exists(_filePath))
                    {
                        if (FileUtil.AssetExists(_defaultAssetName, "sqlite3"))
                        {
                            Console.WriteLine(" Database '{0}' doesn't exist; copying into place from default", _defaultAssetName);
                            FileUtil.CopyAssetNoBackup(_defaultAssetName, "sqlite3", _filePath);
                        }
                        else if ((flags & SQLiteOpenFlags.ReadOnly) != 0)
                        {
                            throw new ArgumentException("Don't know how to create database");
                        }
                    }

                    // Always open threadsafe database
                    flags |= SQLiteOpenFlags.FullMutex;
                    // FullMutex is added after the existence check, so it plays no part in
                    // deciding whether a missing file is an error.
                    _connection = new SQLiteConnection(_filePath, flags, false);

                    // Checked on the final flags, so InitializeNewDatabase runs on every writable
                    // open, including reopens through ResetConnection or ResetDatabase.
                    if (((flags & SQLiteOpenFlags.ReadWrite) != 0) || ((flags & SQLiteOpenFlags.Create) != 0))
                    {
                        InitializeNewDatabase();
                    }
                }
            }
        }

        protected SQLiteConnection Connection
        {
            get
            {
                lock (LockPoint)
                {
                    // Opens on demand, so callers get a live connection unless OpenConnection
                    // throws; the lock inside OpenConnection is simply re-entered by the same
                    // thread.
                    if (_connection == null)
                    {
                        OpenConnection();
                    }
                    return _connection;
                }
            }
        }

        public T GetModelWithClientId<T>(int id) where T : Model, new()
        {
            lock (LockPoint)
            {
                var retval = default(T);
                // sqlite-net's Get throws when no row has this primary key; that is logged and
                // default(T), null for these model classes, is returned instead.
                try
                {
                    retval = Connection.Get<T>(id);
                }
                catch (Exception e)
                {
                    ErrorUtil.LogWarn(e, "GetModelWithClientId: Couldn't find {0} with ID {1}", typeof(T).Name, id);
                }
                return retval;
            }
        }

        public int Count<T>() where T : Model, new()
        {
            lock (LockPoint)
            {
                var count = 0;
                // A failure logs and returns 0, the same as an empty table.
                try
                {
                    count = Connection.Table<T>().Count();
                }
                catch (Exception e)
                {
                    ErrorUtil.LogWarn(e, "Count: Couldnt' count {0}", typeof(T).Name);
                }
                return count;
            }
        }

        public List<T> Query<T>(string query, params object[] args) where T : Model, new()
        {
            lock (LockPoint)
            {
                List<T> retval = null;
                // On failure an empty list is returned, so callers never get null from Query or
                // GetAll.
                try
                {
                    retval = Connection.Query<T>(query, args).ToList();
                }
                catch (Exception e)
                {
                    ErrorUtil.LogWarn(e, "Couldn't query type '{0}', query: {1}", typeof(T).Name, query);
                    retval = new List<T>();
                }
                return retval;
            }
        }

        public T QueryScalar<T>(string query, params object[] args)
        {
            lock (LockPoint)
            {
                var retval = default(T);
                // Failures give default(T), e.g. 0 for int or null for string, which callers
                // cannot tell from a real result of that value.
                try
                {
                    retval = Connection.ExecuteScalar<T>(query, args);
                }
                catch (Exception e)
                {
                    ErrorUtil.LogWarn(e, "Couldn't query scalar type '{0}', query: {1}", typeof(T).Name, query);
                }
                return retval;
            }
        }

        public List<T> GetAll<T>() where T : Model, new()
        {
            lock (LockPoint)
            {
                List<T> all = null;
                try
                {
                    all = Connection.Table<T>().ToList();
                }
                catch (Exception e)
                {
                    ErrorUtil.LogWarn(e, "GetAll(): couldn't get all of type {0}", typeof(T).Name);
                    all = new List<T>();
                }
                return all;
            }
        }

        public List<T> Where<T>(Expression<Func<T, bool>> expr) where T : Model, new()
        {
            // Unlike the read helpers above, errors here reach the caller; sqlite-net translates
            // the expression to SQL for the Table query.
            return Connection.Table<T>().Where(expr).ToList();
        }

        /// <summary>
        /// Inserts, updates and deletes return sqlite-net's row count and let exceptions propagate
        /// to the caller.
        /// </summary>
        public int InsertAll(System.Collections.IEnumerable objects)
        {
            lock (LockPoint)
            {
                return Connection.InsertAll(objects);
            }
        }

        public int Insert(object obj)
        {
            lock (LockPoint)
            {
                return Connection.Insert(obj);
            }
        }
        public int Delete(object obj)
        {
            lock (LockPoint)
            {
                return Connection.Delete(obj);
            }
        }
        public int Update(object obj)
        {
            lock (LockPoint)
            {
                return Connection.Update(obj);
            }
        }

        public int UpdateAll(System.Collections.IEnumerable objects)
        {
            lock (LockPoint)
            {
                return Connection.UpdateAll(objects);
            }
        }

        public void CloseConnection()
        {
            lock (LockPoint)
            {
                if (_connection != null)
                {
                    _connection.Close();
                    // Clearing the field lets the next Connection access or OpenConnection reopen
                    // the file.
                    _connection = null;
                }
            }
        }

        /// <summary>
        /// Closes the old connection, then opens a fresh one.
        /// </summary>
        public void ResetConnection()
        {
            lock (LockPoint)
            {
                CloseConnection();
                OpenConnection();
            }
        }

        public void ResetDatabase()
        {
            lock (LockPoint)
            {
                if (_connection != null)
                {
                    _connection.Close();
                    _connection = null;
                }
                Console.WriteLine("Resetting database {0}: {1}", _defaultAssetName, _filePath);
                // With the file deleted, OpenConnection copies the bundled default back in, or
                // throws for a read-only connection with no asset.
                FileUtil.Delete(_filePath);
                OpenConnection();
            }
        }

        public string MD5()
        {
            // Opening first means a missing file is copied from its default asset before it is
            // hashed.
            if (_connection == null) { OpenConnection(); }
            return FileUtil.MD5(_filePath);
        }

        public string DatabaseInfoString()
        {
            var md5 = MD5();
            var size = FileUtil.FileSize(_filePath);
            // Shows the first 10 characters of the hash and the size with group separators, e.g.
            // 1234567 as 1,234,567 in an English culture.
            return string.Format("Database '{0}' Info\nMD5: {1}\nSize: {2}",
                                 _defaultAssetName, md5.Substring(0, 10), size.ToString("N0"));
        }
    }
}
