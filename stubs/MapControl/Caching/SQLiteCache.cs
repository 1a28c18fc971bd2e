// Stand-in for MapControl.Caching.SQLiteCache: a tile cache in one SQLite file (TileCache.sqlite)
// in the given folder, one row per entry with its expiry time. Clean deletes the expired rows.
using System;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Distributed;

namespace MapControl.Caching
{
    public class SQLiteCache : IDistributedCache
    {
        private readonly string connectionString;

        public SQLiteCache(string folder)
        {
            connectionString = new SQLiteConnectionStringBuilder { DataSource = Path.Combine(folder, "TileCache.sqlite") }.ToString();
            Execute("CREATE TABLE IF NOT EXISTS items (key TEXT PRIMARY KEY, expiration INTEGER NOT NULL, buffer BLOB NOT NULL)", null);
        }

        private object Execute(string sql, Action<SQLiteParameterCollection> parameters, bool scalar = false)
        {
            using (var connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                {
                    parameters?.Invoke(command.Parameters);
                    return scalar ? command.ExecuteScalar() : command.ExecuteNonQuery();
                }
            }
        }

        public byte[] Get(string key)
        {
            return Execute("SELECT buffer FROM items WHERE key = @key AND expiration > @now", p =>
            {
                p.AddWithValue("@key", key);
                p.AddWithValue("@now", DateTimeOffset.UtcNow.UtcTicks);
            }, scalar: true) as byte[];
        }

        public Task<byte[]> GetAsync(string key, CancellationToken token = default) => Task.Run(() => Get(key), token);

        public void Set(string key, byte[] value, DistributedCacheEntryOptions options)
        {
            Execute("INSERT OR REPLACE INTO items (key, expiration, buffer) VALUES (@key, @expiration, @buffer)", p =>
            {
                p.AddWithValue("@key", key);
                p.AddWithValue("@expiration", CacheExpiration.Of(options).UtcTicks);
                p.AddWithValue("@buffer", value);
            });
        }

        public Task SetAsync(string key, byte[] value, DistributedCacheEntryOptions options, CancellationToken token = default) =>
            Task.Run(() => Set(key, value, options), token);

        public void Refresh(string key) { }

        public Task RefreshAsync(string key, CancellationToken token = default) => Task.CompletedTask;

        public void Remove(string key) => Execute("DELETE FROM items WHERE key = @key", p => p.AddWithValue("@key", key));

        public Task RemoveAsync(string key, CancellationToken token = default) => Task.Run(() => Remove(key), token);

        /// <summary>Deletes the expired entries.</summary>
        public void Clean() => Execute("DELETE FROM items WHERE expiration <= @now", p => p.AddWithValue("@now", DateTimeOffset.UtcNow.UtcTicks));
    }
}
