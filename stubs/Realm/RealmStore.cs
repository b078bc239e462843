// Stand-in for Realm (not served here): the object store shared by every Realm of one file path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Realms
{
    /// <summary>
    /// Keeps the object instances per type (table) in memory and saves them as JSON to its file after each
    /// committed write. A table read from the file stays as JSON until its type is first used.
    /// </summary>
    internal class RealmStore
    {
        private static readonly object StoresLock = new object();
        private static readonly Dictionary<string, RealmStore> Stores = new Dictionary<string, RealmStore>(StringComparer.Ordinal);
        private static readonly Dictionary<Type, ModelInfo> Models = new Dictionary<Type, ModelInfo>();
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None
        });

        private readonly string _path;
        private readonly ulong _schemaVersion;
        private readonly object _sync = new object();
        private readonly object _writeLock = new object();
        private readonly Dictionary<string, Table> _tables = new Dictionary<string, Table>(StringComparer.Ordinal);
        private readonly Dictionary<string, JArray> _unreadTables = new Dictionary<string, JArray>(StringComparer.Ordinal);
        private int _writerThreadId;
        private Dictionary<Table, RowState[]> _rollback;

        private RealmStore(RealmConfiguration config)
        {
            _path = config.DatabasePath;
            _schemaVersion = config.SchemaVersion;
            Instance = new Realm(this);
        }

        public Realm Instance { get; }

        public static RealmStore Open(RealmConfiguration config)
        {
            lock (StoresLock)
            {
                if (!Stores.TryGetValue(config.DatabasePath, out var store))
                {
                    store = new RealmStore(config);
                    store.Load(config.ShouldDeleteIfMigrationNeeded);
                    Stores.Add(config.DatabasePath, store);
                }

                return store;
            }
        }

        public List<RealmObject> Rows(Type type)
        {
            lock (_sync)
            {
                return new List<RealmObject>(GetTable(type).Rows);
            }
        }

        public RealmObject Find(Type type, object key)
        {
            lock (_sync)
            {
                var table = GetTable(type);
                if (table.Model.Key == null)
                {
                    // Realm throws RealmClassLacksPrimaryKeyException here; this stub throws
                    // InvalidOperationException instead.
                    throw new InvalidOperationException($"{type.Name} has no primary key.");
                }

                return table.Rows.FirstOrDefault(row => KeyEquals(table.Model.Key.GetValue(row), key));
            }
        }

        public void Add(RealmObject obj, bool update)
        {
            EnsureInWrite();
            lock (_sync)
            {
                var table = GetTable(obj.GetType());
                if (table.Rows.Any(row => ReferenceEquals(row, obj)))
                {
                    return;
                }

                var key = table.Model.Key;
                var stored = key == null ? null : table.Rows.FirstOrDefault(row => KeyEquals(key.GetValue(row), key.GetValue(obj)));
                if (stored == null)
                {
                    table.Rows.Add(obj);
                    return;
                }

                if (!update)
                {
                    // Realm throws RealmDuplicatePrimaryKeyValueException for a duplicate key;
                    // this stub throws InvalidOperationException, so code catching the Realm type
                    // would not catch it.
                    throw new InvalidOperationException($"A {table.Model.Type.Name} with primary key '{key.GetValue(obj)}' is already stored.");
                }

                foreach (var property in table.Model.Properties)
                {
                    property.SetValue(stored, property.GetValue(obj));
                }
            }
        }

        public void Remove(RealmObject obj)
        {
            EnsureInWrite();
            lock (_sync)
            {
                var table = GetTable(obj.GetType());
                var index = table.Rows.FindIndex(row => ReferenceEquals(row, obj));
                var key = table.Model.Key;
                if (index < 0 && key != null)
                {
                    index = table.Rows.FindIndex(row => KeyEquals(key.GetValue(row), key.GetValue(obj)));
                }

                if (index >= 0)
                {
                    table.Rows.RemoveAt(index);
                }
            }
        }

        public void RemoveAll(Type type)
        {
            EnsureInWrite();
            lock (_sync)
            {
                GetTable(type).Rows.Clear();
            }
        }

        public Transaction BeginWrite()
        {
            if (_writerThreadId == Environment.CurrentManagedThreadId)
            {
                // Realm throws RealmInvalidTransactionException for a second write on the same
                // thread; this stub throws InvalidOperationException.
                throw new InvalidOperationException("The Realm is already in a write transaction.");
            }

            Monitor.Enter(_writeLock);
            _writerThreadId = Environment.CurrentManagedThreadId;
            lock (_sync)
            {
                _rollback = new Dictionary<Table, RowState[]>();
                foreach (var table in _tables.Values)
                {
                    _rollback.Add(table, table.Capture());
                }
            }

            return new Transaction(this);
        }

        public void Commit()
        {
            try
            {
                Save();
            }
            finally
            {
                EndWrite();
            }
        }

        public void Rollback()
        {
            lock (_sync)
            {
                foreach (var entry in _rollback)
                {
                    entry.Key.Restore(entry.Value);
                }
            }

            EndWrite();
        }

        private void EndWrite()
        {
            _rollback = null;
            _writerThreadId = 0;
            Monitor.Exit(_writeLock);
        }

        private void EnsureInWrite()
        {
            if (_writerThreadId != Environment.CurrentManagedThreadId)
            {
                // Realm throws RealmInvalidTransactionException for a change outside a write; this
                // stub throws InvalidOperationException.
                throw new InvalidOperationException("Cannot modify managed objects outside of a write transaction.");
            }
        }

        /// <summary>
        /// Must be called under _sync. A table first used inside a write is captured for the rollback too.
        /// </summary>
        private Table GetTable(Type type)
        {
            if (_tables.TryGetValue(type.FullName, out var table))
            {
                return table;
            }

            table = new Table(GetModel(type));
            if (_unreadTables.TryGetValue(type.FullName, out var rows))
            {
                foreach (JObject row in rows)
                {
                    table.Rows.Add(table.Model.Read(row));
                }

                _unreadTables.Remove(type.FullName);
            }

            _tables.Add(type.FullName, table);
            if (_rollback != null)
            {
                _rollback.Add(table, table.Capture());
            }

            return table;
        }

        private void Load(bool deleteIfMigrationNeeded)
        {
            if (!File.Exists(_path))
            {
                return;
            }

            JObject root;
            using (var reader = new JsonTextReader(File.OpenText(_path)) { DateParseHandling = DateParseHandling.None })
            {
                root = JObject.Load(reader);
            }

            var fileVersion = root.Value<ulong?>("SchemaVersion") ?? 0;
            if (fileVersion != _schemaVersion)
            {
                if (deleteIfMigrationNeeded)
                {
                    // On a schema mismatch with ShouldDeleteIfMigrationNeeded, Realm deletes the
                    // file. This stub keeps the file but reads none of its tables, so the next
                    // commit overwrites it.
                    return;
                }

                if (fileVersion > _schemaVersion)
                {
                    throw new InvalidOperationException($"{_path} has schema version {fileVersion}, newer than {_schemaVersion}.");
                }
            }

            if (root["Tables"] is JObject tables)
            {
                foreach (var table in tables.Properties())
                {
                    _unreadTables[table.Name] = (JArray)table.Value;
                }
            }
        }

        private void Save()
        {
            var tables = new JObject();
            lock (_sync)
            {
                foreach (var table in _unreadTables)
                {
                    tables[table.Key] = table.Value;
                }

                foreach (var table in _tables.Values)
                {
                    tables[table.Model.Type.FullName] = new JArray(table.Rows.Select(row => table.Model.Write(row)));
                }
            }

            var root = new JObject
            {
                ["SchemaVersion"] = _schemaVersion,
                ["Tables"] = tables
            };

            var folder = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            var temporaryPath = _path + ".tmp";
            // Realm keeps its own binary file format and writes only changes; this stub rewrites
            // the whole store as indented JSON on every commit.
            File.WriteAllText(temporaryPath, root.ToString(Formatting.Indented));
            File.Move(temporaryPath, _path, true);
        }

        private static ModelInfo GetModel(Type type)
        {
            lock (Models)
            {
                if (!Models.TryGetValue(type, out var model))
                {
                    model = new ModelInfo(type);
                    Models.Add(type, model);
                }

                return model;
            }
        }

        private static bool KeyEquals(object stored, object wanted)
        {
            if (stored == null || wanted == null)
            {
                return stored == null && wanted == null;
            }

            if (IsInteger(stored) && IsInteger(wanted))
            {
                return Convert.ToInt64(stored) == Convert.ToInt64(wanted);
            }

            return Equals(stored, wanted);
        }

        private static bool IsInteger(object value)
        {
            return value is int || value is long || value is short || value is byte || value is char;
        }

        /// <summary>
        /// The stored properties of a model type (public, readable and writable, not [Ignored]) and its key.
        /// </summary>
        private class ModelInfo
        {
            public ModelInfo(Type type)
            {
                Type = type;
                Properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                    .Where(p => !p.IsDefined(typeof(IgnoredAttribute), true))
                    .ToArray();
                Key = Properties.FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute), true));
            }

            public Type Type { get; }

            public PropertyInfo[] Properties { get; }

            public PropertyInfo Key { get; }

            public JObject Write(RealmObject row)
            {
                var result = new JObject();
                foreach (var property in Properties)
                {
                    var value = property.GetValue(row);
                    result[property.Name] = value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer);
                }

                return result;
            }

            public RealmObject Read(JObject json)
            {
                var row = (RealmObject)Activator.CreateInstance(Type, true);
                foreach (var property in Properties)
                {
                    if (json.TryGetValue(property.Name, out var value))
                    {
                        property.SetValue(row, value.ToObject(property.PropertyType, Serializer));
                    }
                }

                return row;
            }
        }

        private struct RowState
        {
            public RealmObject Row;
            public object[] Values;
        }

        private class Table
        {
            public Table(ModelInfo model)
            {
                Model = model;
            }

            public ModelInfo Model { get; }

            public List<RealmObject> Rows { get; } = new List<RealmObject>();

            public RowState[] Capture()
            {
                return Rows.Select(row => new RowState
                {
                    Row = row,
                    Values = Model.Properties.Select(p => p.GetValue(row)).ToArray()
                }).ToArray();
            }

            public void Restore(RowState[] states)
            {
                Rows.Clear();
                foreach (var state in states)
                {
                    for (var i = 0; i < Model.Properties.Length; i++)
                    {
                        Model.Properties[i].SetValue(state.Row, state.Values[i]);
                    }

                    Rows.Add(state.Row);
                }
            }
        }
    }
}
