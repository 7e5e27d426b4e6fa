/*
 * In-memory IDataStore for Google's token responses, keyed by string and lost when the instance
 * goes away. Only Google's TokenResponse type can be stored. GetAsync and DeleteAsync call
 * AssertCorrectType, which throws NotImplementedException for any other type, and StoreAsync's
 * cast throws for one. The second constructor seeds one entry holding only a refresh token, so the
 * Google library can obtain an access token from it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;

namespace EvriLix.CloudIntegration.Integrations.GoogleDrive {
    public class MemoryDataStore : IDataStore {
        Dictionary<string, TokenResponse> _store;

        public MemoryDataStore() {
            _store = new Dictionary<string, TokenResponse>();
        }

        /// <summary>
        /// Rejects a null or empty key or refresh token before storing anything.
        /// </summary>
        public MemoryDataStore(string key, string refreshToken) {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");
            if (string.IsNullOrEmpty(refreshToken))
                throw new ArgumentNullException("refreshToken");

            _store = new Dictionary<string, TokenResponse>();
            // Blocks until the seed entry is stored, so it is present as soon as construction
            // returns.
            StoreAsync(key, new TokenResponse { RefreshToken = refreshToken, TokenType = "Bearer" }).Wait();
        }

        public async Task ClearAsync() {
            await Task.Run(() => { _store.Clear(); });
        }

        /// <summary>
        /// The type check runs inside the task, so a wrong type surfaces when the task is awaited;
        /// a missing key is ignored.
        /// </summary>
        public async Task DeleteAsync<T>(string key) {
            await Task.Run(() => {
                AssertCorrectType<T>();
                if (_store.ContainsKey(key))
                    _store.Remove(key);
            });
        }

        public async Task<T> GetAsync<T>(string key) {
            AssertCorrectType<T>();
            // A missing key returns default(T), which is null for TokenResponse.
            if (_store.ContainsKey(key))
                return await Task.Run(() => (T)(object)_store[key]);
            return default(T);
        }

        /// <summary>
        /// Adds a new key or replaces the value under an existing one, so storing twice keeps only
        /// the latest.
        /// </summary>
        public Task StoreAsync<T>(string key, T value) {
            return Task.Run(() => {
                if (_store.ContainsKey(key)) {
                    _store[key] = (TokenResponse)(object)value;
                } else {
                    _store.Add(key, (TokenResponse)(object)value);
                }
            });
        }

        void AssertCorrectType<T>() {
            var requestedType = typeof(T);
            if (requestedType != typeof(TokenResponse))
                throw new NotImplementedException(typeof(T).ToString());
        }
    }
}
