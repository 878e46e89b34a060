// Replaces the ValroRa toolkit's data part: a SQLite database over Microsoft.Data.Sqlite, and localized strings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using UnityEngine;
using ValroRa.Toolkit;

namespace ValroRa.Data
{
    public class SQLiteDatabase : IDisposable
    {
        private readonly string _connectionString;
        private readonly bool _verbose;

        /// The file is persistentDataPath + path, copied from the template resource when missing.
        public SQLiteDatabase(string path, string templatePath, bool verbose)
        {
            var file = Application.persistentDataPath + path;
            _verbose = verbose;
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, ((TextAsset)Resources.Load(templatePath)).bytes);
            }
            _connectionString = new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString();
        }

        /// Runs the query on a later frame and hands on its rows, each column set on the field of that name.
        public void ExecuteDBQuery<T>(string query, Action<List<T>> onSuccess, Action onFailure) where T : new()
        {
            CoroutineWorker.Run(Query(query, onSuccess, onFailure));
        }

        private IEnumerator Query<T>(string query, Action<List<T>> onSuccess, Action onFailure) where T : new()
        {
            yield return null;
            var rows = new List<T>();
            try
            {
                Execute(query, command =>
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new T();
                            for (var i = 0; i < reader.FieldCount; i++)
                            {
                                var field = typeof(T).GetField(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                                if (field != null && !reader.IsDBNull(i)) field.SetValue(row, Convert.ChangeType(reader.GetValue(i), field.FieldType));
                            }
                            rows.Add(row);
                        }
                    }
                    return null;
                });
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                onFailure?.Invoke();
                yield break;
            }
            onSuccess?.Invoke(rows);
        }

        public int ExecuteDBScalar(string query) => Convert.ToInt32(Execute(query, command => command.ExecuteScalar()));

        public int ExecuteDBCommand(string command) => (int)Execute(command, c => c.ExecuteNonQuery());

        private object Execute(string sql, Func<SqliteCommand, object> run)
        {
            if (_verbose) Debug.Log(sql);
            using (var connection = new SqliteConnection(_connectionString))
            using (var command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                return run(command);
            }
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
        }
    }

    public static class Localization
    {
        private static Dictionary<string, string> _strings = new Dictionary<string, string>();

        /// Reads the resource, a JSON object of key and text.
        public static void Initialize(string resource)
        {
            _strings = JsonConvert.DeserializeObject<Dictionary<string, string>>(((TextAsset)Resources.Load(resource)).text);
        }

        public static string LocalizedString(string key) => _strings.TryGetValue(key, out var text) ? text : key;
    }
}
