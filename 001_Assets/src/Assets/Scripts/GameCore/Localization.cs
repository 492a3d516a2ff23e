/*
 * Loads each language's localized strings from bundled JSON resources, from files cached in
 * persistent storage, or over HTTP, and serves them through static lookups for plain,
 * weighted-random, formatted, count-based and countdown text. A language's table is built by
 * merging three files, named by the language plus the base, world and server suffixes, through
 * Append. LoadStringTables must fill stringTables before any static lookup runs, because every
 * accessor reads Instance.stringTables. LoadFromHttp later swaps in a downloaded table, but only
 * after all three files parse and their newest last-modified time is later than
 * LocalStringTableTimestamp. A separate helper rewrites a backslash-digit markup into rich-text
 * color tags and display symbols.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// Singleton that holds the selected language and one merged StringTable per loaded language;
    /// the static members below all reach state through Instance, so they need the singleton to
    /// exist and its tables to be loaded.
    /// </summary>
    public class Localization : MTSingleton<Localization>, ISingleton
    {
        /// <summary>
        /// One language's strings as read from JSON. Plain items and weighted variants share one
        /// key space, and lookups check items first, so a plain entry hides a weighted entry with
        /// the same key.
        /// </summary>
        [Serializable]
        private class StringTable : IJsonSerializeReceiver
        {
            /// <summary>
            /// Append refuses to merge two tables unless this value is equal on both, so every file
            /// merged into a table must carry the same language.
            /// </summary>
            public string                                       language;
            public Dictionary<string, string>                   items         = new Dictionary<string, string>();
            public Dictionary<string, WeightedString> weightedItems = new Dictionary<string, WeightedString>();

            /// <summary>
            /// Not serialized, so it is never read from or written to JSON. It is seeded from the
            /// clock, so weighted picks vary between runs, and each table draws from its own
            /// generator.
            /// </summary>
            [NonSerialized] private MTRng rng = new MTRng(Rng.GetClockSeed());
            
            /// <summary>
            /// A set of alternative strings for one key. The random draw handed to Pick comes from
            /// rng.GenerateInt(TotalWeight), so a TotalWeight of zero or less disables random
            /// selection in the methods below.
            /// </summary>
            public class WeightedString
            {
                public int                 TotalWeight;
                public List<Entry> Entries = new List<Entry>();

                public struct Entry
                {
                    public int    Weight;
                    public string String;
                }
            }

            /// <summary>
            /// The parameterless constructor leaves language null; the public one sets it for
            /// tables built in code, as LoadFromHttp does.
            /// </summary>
            private StringTable()
            {
            }

            public StringTable(string lang)
            {
                language = lang;
            }

            /// <summary>
            /// Returns the plain string if present; otherwise picks one weighted entry at random.
            /// It returns null when the key is absent, when the weighted set is empty or has
            /// TotalWeight of zero or less, or when the picked index fails the range check.
            /// </summary>
            public string TryGetValue(string key)
            {
                string result = null;
                if (items.TryGetValue(key, out result))
                    return result;

                WeightedString weightedString;
                if (weightedItems.TryGetValue(key, out weightedString))
                {
                    if (weightedString.Entries != null && weightedString.Entries.Count > 0 && weightedString.TotalWeight > 0)
                    {
                        // Pick walks the entries with an accumulator that starts at the random
                        // draw and subtracts each entry's Weight in turn. The index it returns is
                        // range-checked before use.
                        int index = weightedString.Entries.Pick(rng.GenerateInt(weightedString.TotalWeight), (accu, item) => accu - item.Weight);

                        if (XDebug.Verify(index >= 0 && index < weightedString.Entries.Count))
                        {
                            result = weightedString.Entries[index].String;
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Returns a random entry index for a weighted key, or 0 when the key is missing or its
            /// set is unusable. Because 0 is also a valid index, callers cannot tell a real pick
            /// from the fallback.
            /// </summary>
            public int GetWeightedIndex(string key)
            {
                WeightedString weightedString;
                if (!weightedItems.TryGetValue(key, out weightedString))
                {
                    return 0;
                }

                if (weightedString.Entries == null || weightedString.Entries.Count < 0 || weightedString.TotalWeight <= 0)
                {
                    return 0;
                }

                int index = weightedString.Entries.Pick(rng.GenerateInt(weightedString.TotalWeight), (accu, item) => accu - item.Weight);

                if (XDebug.Verify(index >= 0 && index < weightedString.Entries.Count))
                {
                    return index;
                }

                return 0;
            }

            /// <summary>
            /// An in-range index returns that exact entry, so an index taken from GetWeightedIndex
            /// yields the same variant again. An out-of-range index makes it pick at random. A key
            /// with no weighted set, or an empty one, falls back to the plain items.
            /// </summary>
            public string GetWeighted(string key, int index)
            {
                string result = null;

                WeightedString weightedString;
                if (!weightedItems.TryGetValue(key, out weightedString))
                {
                    items.TryGetValue(key, out result);
                    return result;
                }

                if (weightedString.Entries == null || weightedString.Entries.Count <= 0)
                {
                    items.TryGetValue(key, out result);
                    return result;
                }

                // For example, with three entries an index of -1 or 3 triggers a fresh weighted
                // pick instead of an exception.
                if (index < 0 || index >= weightedString.Entries.Count)
                {
                    index = weightedString.Entries.Pick(rng.GenerateInt(weightedString.TotalWeight), (accu, item) => accu - item.Weight);
                }

                if (XDebug.Verify(index >= 0 && index < weightedString.Entries.Count))
                {
                    result = weightedString.Entries[index].String;
                }

                return result;
            }

            /// <summary>
            /// True when the key exists in either dictionary, whether or not a weighted set has
            /// usable entries.
            /// </summary>
            public bool ContainsKey(string key)
            {
                if (items.ContainsKey(key))
                    return true;

                return weightedItems.ContainsKey(key);
            }

            public void OnBeforeJsonSerialize(Json.OptionFlags flags)
            {
            }

            /// <summary>
            /// Replaces null dictionaries after deserialization, such as when the JSON omits them
            /// or sets them to null, so that TryGetValue, ContainsKey and Append can use them
            /// without null checks.
            /// </summary>
            public void OnAfterJsonDeserialize(Json.OptionFlags flags)
            {
                if (items == null)
                    items = new Dictionary<string, string>();
                if (weightedItems == null)
                    weightedItems = new Dictionary<string, WeightedString>();
            }
        }

        /// <summary>
        /// The selected language. When it is null, LoadStringTables loads every entry of languages,
        /// and TryGet(key) and Get(key) fall back to English for lookups.
        /// </summary>
        public  string language;
        /// <summary>
        /// Appended to a language name to form both the bundled resource name and the cache file
        /// name, for example English_US_StringTable; the .json and .meta extensions are added later
        /// for cached files.
        /// </summary>
        public const string BaseStringsSuffix = "_StringTable";
        public const string WorldStringsSuffix = "_WorldStrings";
        public const string ServerStringsSuffix = "_ServerStrings";
        public const string English = "English_US";

        /// <summary>
        /// Supported languages. loadLanguage and HasLocale check against this list, and Init loads
        /// its first entry.
        /// </summary>
        public static string[] languages = new []
        {
            English
        };

        /// <summary>
        /// Language name to merged table. It is rebuilt from scratch by LoadStringTables, and a
        /// single entry is replaced by LoadFromHttp once a download completes.
        /// </summary>
        private Dictionary<string, StringTable> stringTables;

        public Localization()
        {
        }

        /// <summary>
        /// Builds and returns a new instance loaded for the first supported language, with remote
        /// data disabled.
        /// </summary>
        public ISingleton Init()
        {
            return loadLanguage(languages[0]);
        }


         
        public static System.Globalization.CultureInfo CultureInfo => CultureInfo.CurrentCulture;

        /// <summary>
        /// Merges src into dest. Plain keys already in dest are kept and the src value is dropped
        /// with a warning. Weighted entries from src are added after dest's entries, with dest's
        /// running TotalWeight added to each entry's Weight.
        /// </summary>
        private static void Append(StringTable dest, StringTable src)
        {
            if (!XDebug.Verify(dest != null && src != null && src.language == dest.language))
                return;

            // Specific strings like order and battle strings:
            foreach (var kvp in src.items)
            {
                if (dest.items.ContainsKey(kvp.Key))
                {
                    XDebug.LogWarning("Key [{0}] already exists in the string table.", kvp.Key);
                    continue;
                }

                dest.items.Add(kvp.Key, kvp.Value);
            }

            // Weighted string tables:
            foreach (var kvp in src.weightedItems)
            {
                if (!dest.weightedItems.ContainsKey(kvp.Key))
                {
                    dest.weightedItems.Add(kvp.Key, new StringTable.WeightedString());
                }

                var destWeightedString = dest.weightedItems[kvp.Key];

                foreach (var srcWeight in kvp.Value.Entries)
                {
                    var dstEntry = new StringTable.WeightedString.Entry();
                    // Worked numbers: if dest's set has TotalWeight 10 and a src entry has Weight
                    // 3, the stored entry gets Weight 13. TotalWeight then grows by src's
                    // TotalWeight at the end of this key's loop.
                    dstEntry.Weight = srcWeight.Weight + destWeightedString.TotalWeight;

                    dstEntry.String = srcWeight.String;

                    destWeightedString.Entries.Add(dstEntry);
                }

                destWeightedString.TotalWeight += kvp.Value.TotalWeight;
            }
        }

        /// <summary>
        /// A non-null lang must be in languages, or null is returned. A null lang is passed on as
        /// the instance language, which makes LoadStringTables load every language.
        /// </summary>
        private static Localization loadLanguage(string lang = null)
        {
            if (lang!= null)
            {
                if (!XDebug.Verify(languages.Contains(lang)))
                    return null;
            }
    
            Localization instance = new Localization { language = lang };
            instance.LoadStringTables(enableRemote: false);
            return instance;
        }

        /// <summary>
        /// For each language, tries cached downloads when enableRemote is set and they are newer
        /// than the local timestamp. Otherwise, or if any cached file fails to parse, it builds the
        /// table from the three bundled resources. The table is then stored in stringTables.
        /// </summary>
        public void LoadStringTables(bool enableRemote)
        {
            // A new dictionary is created, so tables loaded earlier, including ones replaced by
            // LoadFromHttp, are discarded.
            stringTables = new Dictionary<string, StringTable>();
            foreach (var lang in (language == null ? Localization.languages : new string[] { language }))
            {
                StringTable stringTable = null;

                {
                    // On launch we assume that any new strings in the build do not exist in cached tables.
                    // So we load local tables unless remote load is enabled - which can override local strings.
                    if (PlayerPrefs.GetString("LastLaunchedVersion") != "0.15.2.17")
                    {
                        // On the first launch after the stored build marker changes, this launch's
                        // time is recorded as the local string timestamp, so cached remote tables
                        // written before this build are not considered newer.
                        PlayerPrefs.SetString("LastLaunchedVersion", "0.15.2.17");
                        PlayerPrefs.SetInt("LastVersionChangeTimestamp", (int)XTime.Seconds);
                        LocalStringTableTimestamp = DateTime.UtcNow;
                    }
                    else
                    {
                        // Otherwise the timestamp saved when the build marker last changed is
                        // reused.
                        LocalStringTableTimestamp = XTime.TimestampSecondsToDateTime(PlayerPrefs.GetInt("LastVersionChangeTimestamp"));
                    }

                    if (enableRemote)
                    {
                        // The newest LastModified among the three .meta files. Files whose meta is
                        // missing or unparseable add nothing, and if none exist the value stays at
                        // DateTime.MinValue, which never passes the check below.
                        DateTime remoteTimestamp = DateTime.MinValue;

                        var meta = tryLoadLanguageMeta(lang, BaseStringsSuffix);
                        if (meta != null)
                        {
                            remoteTimestamp = XTime.Max(remoteTimestamp, meta.LastModified);
                        }

                        meta = tryLoadLanguageMeta(lang, WorldStringsSuffix);
                        if (meta != null)
                        {
                            remoteTimestamp = XTime.Max(remoteTimestamp, meta.LastModified);
                        }

                        meta = tryLoadLanguageMeta(lang, ServerStringsSuffix);
                        if (meta != null)
                        {
                            remoteTimestamp = XTime.Max(remoteTimestamp, meta.LastModified);
                        }
                        
                        if (remoteTimestamp > LocalStringTableTimestamp)
                        {
                            StringTable loadedStringTable = null;

                            // The && chain stops at the first cached file that fails to parse. A
                            // partially merged table is then ignored, and all three tables come
                            // from the bundled resources.
                            var cachedStringTables = tryLoadCachedStringTable(lang, BaseStringsSuffix, ref loadedStringTable) &&
                                          tryLoadCachedStringTable(lang, WorldStringsSuffix, ref loadedStringTable) &&
                                          tryLoadCachedStringTable(lang, ServerStringsSuffix, ref loadedStringTable);

                            // If caching failed for one of them we reload all.
                            if (cachedStringTables)
                            {
                                stringTable = loadedStringTable;
                            }
                        }
                    }
                }

                // The bundled path loads the base table and then appends the world and server
                // tables to it, so on a duplicate plain key the base file's value wins.
                if (stringTable == null)
                {
                    // 1. Load the strings bundled with the app.
                    stringTable = Json.FromJsonResouceFile<StringTable>(lang + BaseStringsSuffix, true, Json.OptionFlags.PerformVersioning);

                    // 2. Add any world strings from the bundled file.
                    Append(stringTable, Json.FromJsonResouceFile<StringTable>(lang + WorldStringsSuffix, true, Json.OptionFlags.PerformVersioning));

                    // 3. Add any server strings from the bundled file.
                    Append(stringTable, Json.FromJsonResouceFile<StringTable>(lang + ServerStringsSuffix, true, Json.OptionFlags.PerformVersioning));
                }

                // A null table is skipped instead of stored, so lookups for that language then
                // report an uninitialized table.
                if (XDebug.Verify(stringTable != null))
                {
                    stringTables.Add(lang, stringTable);
                }
            }
        }

        /// <summary>
        /// Starts asynchronous downloads of the three string files for one already-loaded language,
        /// optionally using or refreshing the on-disk cache. The merged result replaces
        /// stringTables[language] only when the third successful parse arrives and its newest
        /// last-modified time is later than LocalStringTableTimestamp. If any guard fails, nothing
        /// is requested.
        /// </summary>
        public void LoadFromHttp(IHttpAccess httpAccess, string urlBase, string language, string baseHash, string worldHash, string serverHash, bool cache)
        {
            // An http response with a 304 code will indicate no change. 
            if (XDebug.Verify(httpAccess != null) &&
                XDebug.Verify(stringTables != null) &&
                XDebug.Verify(language != null) && XDebug.Verify(stringTables.ContainsKey(language)) &&
                urlBase != null && baseHash != null && worldHash != null && serverHash != null)
            {
                // Create a new string table, which will feed into the existing string table.
                StringTable stringTable = new StringTable(language);

                // Some responses will be from cache. Since cache is started for each table, it could return before another table
                // has started caching. Keep track of the number of responses separately.
                var responseCount = 0;
                // The newest last-modified time seen across the three files. It is written both by
                // cache hits in request and by the response handler.
                var lastModifiedLast = DateTime.MinValue;

                // Declared before onResponse so the response handler can call it again, without
                // the cache, when a cached file fails to parse.
                Action<string, string, bool> request = null;
                // Handles one file's result, whether it came from the network or was built from
                // the cache. It decodes the body, or reloads the cached file on a 304, parses and
                // appends it to the shared table, updates the timestamp, optionally writes the
                // cache, and counts the success.
                Action<string, string, bool, string, XResult<IHttpResponse>> onResponse = (filename, hash, resultFromCache, cachedETag, xresult) =>
                {
                    var url = HttpUtil.JoinPath(urlBase, filename + '.' + hash + ".json");
                    if (xresult.Success)
                    {
                        string content = null;
                        try
                        {
                            // A decode failure leaves content null, so this file is only logged
                            // and never counted toward the three successes.
                            content = Encoding.UTF8.GetString(xresult.Result.Content);
                        }
                        catch (ArgumentException e)
                        {
                            XDebug.LogWarning($"Failed to parse response from {url} as utf8: {e}");
                        }

                        StringBuilder headersString = null;
                        if (xresult.Result.Headers != null)
                        {
                            headersString = new StringBuilder();
                            foreach (var header in xresult.Result.Headers)
                            {
                                headersString.Append(header.Key + ": " + string.Join(";", header.Value) + '\n');
                            }
                        }

                        // The logged body is the decoded text when decoding worked, and base64 of
                        // the raw bytes only when it did not.
                        string responseAsBase64 = null;
                        if (xresult.Result.Content != null)
                        {
                            responseAsBase64 = Convert.ToBase64String(xresult.Result.Content);

                            if (content != null)
                                responseAsBase64 = content;
                        }

                        XDebug.Log($"Received response from {url} cached: {resultFromCache} code: {xresult.Result.StatusCode} cachedETag: {cachedETag} responseHeader: {headersString} body: {responseAsBase64}");

                        bool useCached = false;

                        // A 304 only counts as a reuse of cached data when this request sent an
                        // ETag. The body then comes from the cached .json file instead of the
                        // response.
                        if (cachedETag != null && xresult.Result.StatusCode == System.Net.HttpStatusCode.NotModified)
                        {
                            // Use the cached resource.
                            content = FileSystem.ReadAllText(FileSystem.PathCombine(FileSystem.PersistentDataPath, filename + ".json"));
                            useCached = true;
                        }

                        if (content != null)
                        {
                            if (Json.Parse<StringTable>(content, out var table, out var error))
                            {
                                Append(stringTable, table);

                                // a not-modified answer keeps the cached table's time unless it names one
                                DateTime lastModified = useCached ? tryLoadLanguageMeta(filename)?.LastModified ?? default(DateTime) : default(DateTime);
                                // Folds in the cached meta's time for a 304 reuse. For any other
                                // response this adds default(DateTime), which changes nothing.
                                lastModifiedLast = XTime.Max(lastModifiedLast, lastModified);
                                // The first last-modified value that parses is taken and the loop
                                // stops. A value that does not parse leaves the earlier maximum in
                                // place.
                                if (xresult.Result.Headers.TryGetValue("last-modified", out var lastModifiedHeaderValues))
                                {
                                    foreach (var lastModifiedHeaderValue in lastModifiedHeaderValues)
                                    {
                                        if (HttpUtil.TryParseLastModified(lastModifiedHeaderValue, out lastModified))
                                        {
                                            lastModifiedLast = XTime.Max(lastModifiedLast, lastModified);
                                            break;
                                        }
                                    }
                                }

                                // Only cache if it was not loaded from the cache.
                                if (!resultFromCache && cache)
                                {
                                    // Caching happens only for responses that did not come from
                                    // the local cache, and only when the caller asked for caching.
                                    // A 304 reuse counts as a network response here, so its cache
                                    // files are rewritten.
                                    FileSystem.VerifyDirectoryExists(FileSystem.PersistentDataPath);

                                    using (var file = new System.IO.FileStream(FileSystem.PathCombine(FileSystem.PersistentDataPath, filename + ".json"), System.IO.FileMode.Create, System.IO.FileAccess.Write))
                                    {
                                        // On a 304 the response carries no usable body, so the
                                        // cached text that was read back is written again.
                                        // Otherwise the raw response bytes are stored unchanged.
                                        var bytes = useCached ? Encoding.UTF8.GetBytes(content) : xresult.Result.Content;
                                        file.Write(bytes, 0, bytes.Length);
                                    }

                                    using (var file = new System.IO.FileStream(FileSystem.PathCombine(FileSystem.PersistentDataPath, filename + ".meta"), System.IO.FileMode.Create, System.IO.FileAccess.Write))
                                    using (var writer = new System.IO.StreamWriter(file))
                                    {
                                        // JSON deserialization was successful. Cache the data to the file system.

                                        int cacheControlMaxAge = 0; // No caching.
                                        // The max-age stays 0 when the header is missing or
                                        // unparseable. A 0 makes request skip the direct cache hit
                                        // next time and fall back to an ETag revalidation.
                                        if (xresult.Result.Headers.TryGetValue("cache-control", out var cacheControlHeaderValues))
                                        {
                                            foreach (var cacheControlHeaderValue in cacheControlHeaderValues)
                                            {
                                                const string maxAgeToken = "max-age=";
                                                string trimmedCacheControlHeaderValue = cacheControlHeaderValue.Trim().ToLower();
                                                if (trimmedCacheControlHeaderValue.StartsWith(maxAgeToken))
                                                {
                                                    // For example, a value of " Max-Age=300 " is trimmed
                                                    // and lowercased to "max-age=300" and yields 300.
                                                    // When several values match, the last one wins.
                                                    int.TryParse(trimmedCacheControlHeaderValue.Substring(maxAgeToken.Length).Trim(), out cacheControlMaxAge);
                                                }
                                            }
                                        }

                                        string etag = null;
                                        // A 304 keeps the ETag that was sent. A fresh response
                                        // stores its first etag header value, or null if there is
                                        // none.
                                        if (useCached)
                                        {
                                            etag = cachedETag;
                                        }
                                        else if (xresult.Result.Headers.TryGetValue("etag", out var etagHeaderValues))
                                        {
                                            etag = etagHeaderValues.FirstOrDefault();
                                        }

                                        // The meta records the content hash, ETag, max-age,
                                        // last-modified time and the time of writing. request
                                        // later compares Hash against the requested hash and uses
                                        // CachedAt with the max-age to judge freshness.
                                        var meta = Json.Write(new CachedLanguageMeta(hash, etag, cacheControlMaxAge, lastModified, DateTime.UtcNow), Json.OptionFlags.WriteEnumsAsStrings | Json.OptionFlags.DoNotMask | Json.OptionFlags.WriteVersion | Json.OptionFlags.Persistence);
                                        writer.Write(meta);
                                    }
                                }

                                // Interlocked keeps the count correct when responses arrive on
                                // different threads. Only successful parses increment it, so if
                                // any of the three files fails, the downloaded table is never
                                // installed.
                                if (Interlocked.Increment(ref responseCount) == 3)
                                {
                                    // A download is installed only if it is strictly newer than
                                    // the local timestamp, so data no newer than the bundled
                                    // strings for this build is ignored.
                                    if (lastModifiedLast > LocalStringTableTimestamp)
                                    {
                                        stringTables[language] = stringTable;
                                        XDebug.Log("Loaded " + language + " from " + urlBase + " BaseHash: " + baseHash + " WorldHash: " + worldHash + " ServerHash: " + serverHash);
                                    }
                                    else
                                    {
                                        XDebug.Log($"Skipped loading {language} from {urlBase} BaseHash: {baseHash} WorldHash: {worldHash} ServerHash: {serverHash} because remote last modified {lastModifiedLast} is older than local {LocalStringTableTimestamp}");
                                    }

                                }
                            }
                            else
                            {
                                // A corrupt cached file triggers one network request for the same
                                // file with the cache disabled. A corrupt network response is only
                                // logged.
                                if (resultFromCache)
                                {
                                    // Try remote request if cache failed.
                                    request(filename, hash, false);
                                }
                                else
                                {
                                    // Which means remote data returns corrupted.
                                    XDebug.Log("Requesting " + url + " error: " + error + ". response:\n" + content);
                                }
                            }
                        }
                    }
                    else
                    {
                        XDebug.Log($"Requesting {url} error: {xresult.Error}");
                    }
                };
                // Requests one file. With caching on and a meta whose hash matches, a still-fresh
                // cache is served directly through onResponse. A stale cache with an ETag instead
                // sends a conditional request. In every other case a plain GET is sent.
                request = (filename, hash, requestCache) =>
                {
                    Dictionary<string, IEnumerable<string>> requestHeaders = null;
                    bool resultFromCache = false;

                    string etag = null;
                    if (requestCache)
                    {
                        var meta = tryLoadLanguageMeta(filename);
                        if (meta != null && meta.Hash == hash)
                        {
                            DateTime now = DateTime.UtcNow;
                            // Worked numbers: with CachedAt 10:00:00 UTC and a max-age of 300, the
                            // cached file is used until 10:05:00. After that it needs revalidation
                            // or a new download.
                            if (meta.CacheControlMaxAge > 0 && now < meta.CachedAt + TimeSpan.FromSeconds(meta.CacheControlMaxAge))
                            {
                                // Cache should still be valid!
                                var data = FileSystem.ReadAllBytes(FileSystem.PathCombine(FileSystem.PersistentDataPath, filename + ".json"));
                                // An empty or unreadable cache file does not count as a hit, so
                                // resultFromCache stays false and the network request below is
                                // made.
                                if (data != null && data.Length > 0)
                                {
                                    resultFromCache = true;
                                    lastModifiedLast = XTime.Max(lastModifiedLast, meta.LastModified);
                                    // The cache hit is wrapped as a 200 response with empty
                                    // headers, so onResponse treats it like a network result. It
                                    // neither re-caches it nor finds a last-modified header,
                                    // because the meta's time was already folded in above.
                                    var response = new HttpResponseMessageBasic(System.Net.HttpStatusCode.OK, new Dictionary<string, IEnumerable<string>>(), data);
                                    onResponse(filename, hash, resultFromCache, meta.ETag, XResult.FromResult<IHttpResponse>(response));
                                }
                            }
                            else if (!string.IsNullOrEmpty(meta.ETag))
                            {
                                // Sends If-None-Match so the server can answer 304. The same ETag
                                // is passed to onResponse so a 304 is recognized as a cache reuse.
                                var headers = DictionaryExtensions.GetOrCreate(ref requestHeaders);
                                headers.Add("If-None-Match", new[] { meta.ETag });

                                etag = meta.ETag;
                            }
                        }
                    }

                    if (!resultFromCache)
                    {
                        string method = "GET";
                        string url = HttpUtil.JoinPath(urlBase, filename + '.' + hash + ".json");

                        XDebug.Log("Requesting " + method + " " + url);
                        // The URL includes the content hash, for example
                        // base/English_US_StringTable.<hash>.json, while the cache file name does
                        // not. A hash change is detected through the Hash stored in the meta.
                        httpAccess.Request(method, url, requestHeaders, null, xresult =>
                        {
                            onResponse(filename, hash, resultFromCache, etag, xresult);
                        });
                    }
                };

                // All three files are requested independently, and their responses can arrive in
                // any order. Append is order-dependent for duplicate plain keys and for weighted
                // offsets, so the merged result depends on arrival order.
                request(language + BaseStringsSuffix, baseHash, cache);
                request(language + WorldStringsSuffix, worldHash, cache);
                request(language + ServerStringsSuffix, serverHash, cache);
            }
        }

        /// <summary>
        /// The contents of a .meta file stored next to each cached .json file. It is written after
        /// a successful download and read to decide between a direct cache hit, a conditional
        /// request, or a fresh download.
        /// </summary>
        public class CachedLanguageMeta
        {
            public string Hash;
            public string ETag;
            public int CacheControlMaxAge;
            public DateTime LastModified;
            public DateTime CachedAt;
            
            /// <summary>
            /// Private parameterless constructor; instances in code are made with the full
            /// constructor below.
            /// </summary>
            CachedLanguageMeta()
            {}
            
            public CachedLanguageMeta(string hash, string etag, int cacheControlMaxAge, DateTime lastModified, DateTime cachedAt)
            {
                Hash = hash;
                ETag = etag;
                CacheControlMaxAge = cacheControlMaxAge;
                LastModified = lastModified;
                CachedAt = cachedAt;
            }
        }
        
        private CachedLanguageMeta tryLoadLanguageMeta(string language, string suffix)
        {
            return tryLoadLanguageMeta(language + suffix);
        }

        /// <summary>
        /// Returns null when the .meta file is missing. It also returns null, with a warning, when
        /// the file cannot be parsed, so callers treat a corrupt meta the same as no cache.
        /// </summary>
        private CachedLanguageMeta tryLoadLanguageMeta(string filename)
        {
            string path = FileSystem.PathCombine(FileSystem.PersistentDataPath, filename + ".meta");
            string meta = FileSystem.ReadAllText(path);
            if (meta != null)
            {
                if (Json.Parse<CachedLanguageMeta>(meta, out var cachedMeta, out string error))
                {
                    return cachedMeta;
                }
                
                XDebug.LogWarning("Failed to parse " + path + ": " + error);
            }

            return null;
        }

        /// <summary>
        /// Parses one cached .json file. The first success becomes the table and later ones are
        /// appended to it. It returns false, with a warning, when the file is missing or
        /// unparseable, and leaves stringTable unchanged in that case.
        /// </summary>
        private bool tryLoadCachedStringTable(string lang, string suffix, ref StringTable stringTable)
        {
            string path = FileSystem.PathCombine(FileSystem.PersistentDataPath, lang + suffix + ".json");
            
            string data = FileSystem.ReadAllText(path);
            if (Json.Parse<StringTable>(data, out var newStringTable, out string error))
            {
                if (stringTable == null)
                {
                    stringTable = newStringTable;
                }
                else
                {
                    Append(stringTable, newStringTable);
                }

                return true;
            }

            XDebug.LogWarning("Failed to parse cached table: " + path + " error: " + error);

            return false;
        }

        public static bool TryGet(string key, out string text)
        {
            // Looks up in the selected language. The placeholder text and return value match the
            // language-taking overload below.
            return TryGet(Instance.language, key, out text);
        }

        public static bool HasKey(string key)
        {
            return HasKey(Instance.language, key);
        }

        /// <summary>
        /// Returns null on a null key, a missing table or a missing string, unlike Get, which
        /// returns placeholder text. A null selected language is treated as English.
        /// </summary>
        public static string TryGet(string key)
        {
            if (!XDebug.Verify(key != null))
                return null;

            var language = Instance.language;
            if (language == null)
                language = English;

            if (!XDebug.Verify(Instance.stringTables.TryGetValue(language, out StringTable table)))
                return null;

            return table.TryGetValue(key);
        }

        /// <summary>
        /// Never returns null. Failures come back as readable placeholders such as "missing
        /// string[Title]", so a caller can show the result without checking it.
        /// </summary>
        public static string Get(string key)
        {
            string result = null;

            if (!XDebug.Verify(key != null))
                return "null key";

            var language = Instance.language;
            if (language == null)
                language = English;

            if (!XDebug.Verify(Instance.stringTables.TryGetValue(language, out StringTable table)))
                return "uninitialized string table";

            result = table.TryGetValue(key);
            if (result == null)
                return string.Format("missing string[{0}]", key);

            return result;
        }

        /// <summary>
        /// On a miss this returns the key itself, so an unknown key is displayed as its own text.
        /// </summary>
        public static string TryLocalize(string key)
        {
            return TryLocalize(Instance.language, key);
        }

        /// <summary>
        /// Checks the tables actually loaded, not the languages list, so a supported language that
        /// failed to load counts as invalid here.
        /// </summary>
        public static bool IsValidLocale(string locale)
        {
            if (string.IsNullOrEmpty(locale)) return false;
            return Instance.stringTables.ContainsKey(locale);
        }

        public static bool HasKey(string language, string key)
        {
            if (!XDebug.Verify(key != null))
                return false;

            if (!XDebug.Verify(Instance.stringTables.TryGetValue(language, out StringTable table)))
                return false;

            return table.ContainsKey(key);
        }

        /// <summary>
        /// Because TryGet fills result with a placeholder on failure, this returns "missing
        /// string[...]" and similar text instead of null.
        /// </summary>
        public static string Get(string language, string key)
        {
            string result = null;

            TryGet(language, key, out result);

            return result;
        }

        /// <summary>
        /// On failure this returns false but still sets result to a placeholder string, so callers
        /// that ignore the return value still get text to show.
        /// </summary>
        public static bool TryGet(string language, string key, out string result)
        {
            result = null;

            if (!XDebug.Verify(key != null))
            {
                result = "null key";
                return false;
            }

            if (!XDebug.Verify(Instance.stringTables.TryGetValue(language, out StringTable table)))
            {
                result = "uninitialized string table";
                return false;
            }

            result = table.TryGetValue(key);
            if (result == null)
            {
                result = string.Format("missing string[{0}]", key);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A missing table or a missing key yields the key unchanged; only a null key yields a
        /// placeholder.
        /// </summary>
        public static string TryLocalize(string language, string key)
        {
            if (!XDebug.Verify(key != null))
                return "null key";

            if (!XDebug.Verify(Instance.stringTables.TryGetValue(language, out StringTable table)))
                return key;

            string value = table.TryGetValue(key);
            if (value == null)
                return key;

            return value;
        }

        /// <summary>
        /// Any failure, including a null key or a missing table, yields 0, which is also a valid
        /// entry index.
        /// </summary>
        public static int GetWeightedIndex(string key)
        {
            int index = 0;
            if (XDebug.Verify(key != null))
            {
                if (XDebug.Verify(Instance.stringTables.TryGetValue(Instance.language, out StringTable table)))
                {
                    index = table.GetWeightedIndex(key);
                }
            }

            return index;
        }

        /// <summary>
        /// Pass an index obtained from GetWeightedIndex to repeat that choice, or an out-of-range
        /// index for a fresh random pick. The result is null when the key or the table is missing.
        /// </summary>
        public static string GetWeighted(string key, int index)
        {
            string result = null;

            if (XDebug.Verify(key != null))
            {
                if (XDebug.Verify(Instance.stringTables.TryGetValue(Instance.language, out StringTable table)))
                {
                    result = table.GetWeighted(key, index);
                }
            }
            return result;
        }

        /// <summary>
        /// Any exception from string.Format is caught and turned into a placeholder. For example,
        /// "{1}" with only one argument throws and returns "format error".
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            string result = null;

            if (!XDebug.Verify(format != null))
                result = "missing string";
            else
            {
                try
                {
                    result = string.Format(format, args);
                }
                catch
                {
                    result = "format error";
                }
            }

            return result;
        }

        /// <summary>
        /// Looks the format up through Get, so a missing key makes the placeholder text itself the
        /// format, which formats to that same text. A format whose placeholders exceed args returns
        /// a per-key "format error" text.
        /// </summary>
        public static string GetFormattedLocale(string language, string key, params object[] args)
        {
            string result = null;

            var format = Get(language, key);
            if (!XDebug.Verify(format != null))
                result = string.Format("missing string[{0}]", key);
            else
            {
                try
                {
                    result = string.Format(format, args);
                }
                catch
                {
                    result = string.Format("format error for string[{0}]", key);
                }
            }

            return result;
        }

        public static string GetFormatted(string key, params object[] args)
        {
            return GetFormattedLocale(Instance.language, key, args);
        }

        /// <summary>
        /// Only English is handled: a count of exactly 1 selects keyBase + "Single", and any other
        /// count, including 0 and negatives, selects keyBase + "Many". Other languages get keyBase
        /// unchanged, with a warning.
        /// </summary>
        public static string GetCountKey(string keyBase, int count)
        {
            string lang = Instance.language;

            if (lang == English)
            {
                if (count == 1)
                {
                    return keyBase + "Single";
                }
                else
                {
                    return keyBase + "Many";
                }
            }

            XDebug.LogWarning("Unhandled language: {0}", Instance.language);
            return keyBase;
        }

        public static string GetFormattedCount(string keyBase, int count)
        {
            // For example, a keyBase of "Cards" with a count of 3 formats the "CardsMany" string
            // with 3 as its {0} argument.
            return Localization.GetFormatted(Localization.GetCountKey(keyBase, count), count);
        }

        /// <summary>
        /// Every language currently gets the same formatting; non-English languages also log a
        /// warning.
        /// </summary>
        public static string GetFormattedNumber(long number)
        {
            string lang = Instance.language;

            if (lang == English)
            {
                return GetFormatNumberImperial(number);
            }

            XDebug.LogWarning("Unhandled number formatter for language: {0}", Instance.language);
            return GetFormatNumberImperial(number);
        }

        private static string GetFormatNumberImperial(long number)
        {
            // "N0" uses the current culture's group separator and no decimals. For example,
            // 1234567 becomes 1,234,567 under an English culture.
            return number.ToString("N0");
        }

        public static string GetCountdownTimer(string keyBase, TimeSpan timeRemaining)
        {
            return GetCountdownTimer(Instance.language, keyBase, timeRemaining);
        }

        /// <summary>
        /// Picks the smallest unit key (Seconds, Minutes, Hours, then Days) that exists for the
        /// locale and still fits after rounding up. It then switches to a shorter rounded variant
        /// when the dropped parts are zero, and formats with days, hours, minutes, seconds and
        /// milliseconds as {0} to {4}.
        /// </summary>
        public static string GetCountdownTimer(string locale, string keyBase, TimeSpan timeRemaining)
        {
            string key = null;
            string temp;

            if (timeRemaining < TimeSpan.FromMinutes(1))
            {
                string keySeconds = keyBase + "Seconds";
                if (Localization.TryGet(locale, keySeconds, out temp))
                {
                    // Rounding can push the value past the unit limit. For example, 59.5 seconds
                    // with a format that lacks {4} rounds up to 60 seconds, fails the
                    // under-one-minute test, and falls through to the minutes key.
                    timeRemaining = RoundUpTimeRemaining(keySeconds, timeRemaining);
                    if (timeRemaining < TimeSpan.FromMinutes(1))
                    {
                        key = keySeconds;
                    }
                }
            }

            if (key == null && timeRemaining < TimeSpan.FromHours(1))
            {
                string keyMinutes = keyBase + "Minutes";
                if (Localization.TryGet(locale, keyMinutes, out temp))
                {
                    // For example, 4 minutes 30.5 seconds with a format that uses {2} but not {3}
                    // rounds up to 5 minutes 0 seconds. Seconds are then zero, so a
                    // MinutesRoundSeconds key is used if the locale has one.
                    timeRemaining = RoundUpTimeRemaining(keyMinutes, timeRemaining);
                    if (timeRemaining < TimeSpan.FromHours(1))
                    {
                        key = keyMinutes;

                        // if {1}m{2}s can be substituted with {1}m, do that.
                        key = KeyOrRounded(locale, key, keyBase + "MinutesRoundSeconds", timeRemaining.Seconds == 0);
                    }
                }
            }

            if (key == null && timeRemaining < TimeSpan.FromDays(1))
            {
                string keyHours = keyBase + "Hours";
                if (Localization.TryGet(locale, keyHours, out temp))
                {
                    timeRemaining = RoundUpTimeRemaining(keyHours, timeRemaining);
                    if (timeRemaining < TimeSpan.FromDays(1))
                    {
                        key = keyHours;

                        // if {1}h{2}m{3}s can be substituted with {1}h{2}m do that.
                        key = KeyOrRounded(locale, key, keyBase + "HoursRoundMinutes", timeRemaining.Minutes == 0 && timeRemaining.Seconds == 0);

                        // if {1}h{2}m or {1}h{2}m{3}s can be substituted with {1}h do that.
                        key = KeyOrRounded(locale, key, keyBase + "HoursRoundSeconds", timeRemaining.Seconds == 0);
                    }
                }
            }

            // The days key is the last resort. It is used without checking that it exists, so if
            // it is missing the result is the "missing string[...]" placeholder.
            if (key == null)
            {
                string keyDays = keyBase + "Days";
                timeRemaining = RoundUpTimeRemaining(keyDays, timeRemaining);

                key = keyDays;

                // The overrides run from coarsest to finest, and each can replace the one before.
                // When all lower parts are zero, the last existing key among the three wins, so
                // DaysRoundSeconds takes priority over DaysRoundHours.
                key = KeyOrRounded(locale, key, keyBase + "DaysRoundHours", timeRemaining.Hours == 0 && timeRemaining.Minutes == 0 && timeRemaining.Seconds == 0);
                key = KeyOrRounded(locale, key, keyBase + "DaysRoundMinutes", timeRemaining.Minutes == 0 && timeRemaining.Seconds == 0);
                key = KeyOrRounded(locale, key, keyBase + "DaysRoundSeconds", timeRemaining.Seconds == 0);
            }

            // These argument positions define the placeholders: {0} days, {1} hours, {2} minutes,
            // {3} seconds and {4} milliseconds. RoundUpTimeRemaining tests a format for exactly
            // these indices.
            return Localization.GetFormattedLocale(locale, key, timeRemaining.Days, timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds, timeRemaining.Milliseconds);
        }

        /// <summary>
        /// Returns roundedKey only when isRound holds and that key exists in the locale; otherwise
        /// returns key unchanged.
        /// </summary>
        private static string KeyOrRounded(string locale, string key, string roundedKey, bool isRound)
        {
            // Override with the rounded key if isRound is true.
            if (isRound && Localization.TryGet(locale, roundedKey, out var temp))
            {
                return roundedKey;
            }
            return key;
        }

        /// <summary>
        /// Rounds the time up to the smallest unit the key's format shows. It tests "{4" down to
        /// "{1" in turn, and each missing placeholder carries the leftover part into the next
        /// larger unit. The format is read through Get in the selected language, not the locale
        /// passed to GetCountdownTimer.
        /// </summary>
        private static TimeSpan RoundUpTimeRemaining(string key, TimeSpan timeRemaining)
        {
            var format = Get(key);
            if (format.Contains("{4"))
            {
                return timeRemaining;
            }

            if (timeRemaining.Milliseconds > 0)
            {
                // Worked numbers: 2 minutes 10.250 seconds has 250 ms, so 750 ms is added, giving
                // 2 minutes 11 seconds.
                timeRemaining += TimeSpan.FromSeconds(1) - TimeSpan.FromMilliseconds(timeRemaining.Milliseconds);
            }

            if (format.Contains("{3"))
            {
                return timeRemaining;
            }

            if (timeRemaining.Seconds > 0)
            {
                // Continuing the example with a minutes-only format: 11 seconds has 49 seconds
                // added, giving 3 minutes 0 seconds.
                timeRemaining += TimeSpan.FromMinutes(1) - TimeSpan.FromSeconds(timeRemaining.Seconds);
            }
            if (format.Contains("{2"))
            {
                return timeRemaining;
            }

            if (timeRemaining.Minutes > 0)
            {
                timeRemaining += TimeSpan.FromHours(1) - TimeSpan.FromMinutes(timeRemaining.Minutes);
            }
            if (format.Contains("{1"))
            {
                return timeRemaining;
            }

            if (timeRemaining.Hours > 0)
            {
                // With no placeholder from {1} to {4}, any leftover hours round up to a whole day.
                timeRemaining += TimeSpan.FromDays(1) - TimeSpan.FromHours(timeRemaining.Hours);
            }

            return timeRemaining;
        }

        public static bool ContainsKey(string key)
        {
            // Uses the selected language directly, with no English fallback, so a null language
            // fails the Verify and returns false.
            if (!XDebug.Verify(Instance.stringTables.TryGetValue(Instance.language, out StringTable table)))
                return false;

            return table.ContainsKey(key);
        }

        public static bool ContainsKey(string language, string key)
        {
            if (!XDebug.Verify(Instance.stringTables.TryGetValue(language, out StringTable table)))
                return false;

            return table.ContainsKey(key);
        }

        public static bool HasLocale(string locale)
        {
            // Checks the supported-language list, not the loaded tables, unlike IsValidLocale.
            return locale != null && Localization.languages.Contains(locale);
        }

        /// <summary>
        /// The time the strings bundled with this build count as current. It is set in
        /// LoadStringTables and compared against remote last-modified times, in LoadStringTables
        /// for cached downloads and in LoadFromHttp for new ones.
        /// </summary>
        private DateTime LocalStringTableTimestamp;

        /// <summary>
        /// Provides a way to get the currently selected locale from languages list, defined above, without an instance of this class.
        /// Can be use from anywhere, even custom property drawers, expecting Localization to be preset in memory.
        /// Falls back to English_US, if Localization isn't part of memory yet.
        /// </summary>
        /// <returns>Returns current locale string IF Localization the Singleton is a part of memory.
        /// If not a part of memory, falls back to return static English_US string.</returns>
        public static string CurrentLocale
        {
            get
            {
                if (!IsInstantiated)
                    return English;
                return Instance.language;
            }
        }

        /// <summary>
        /// Rewrites inline markup: text between "\1" and "\0" is wrapped in a rich-text color tag
        /// made from colors[1]; fixed "\2"-wrapped sequences and some control characters become
        /// single display characters; leftover "\0", "\2", "\3", "\4" and "\5" codes are then
        /// deleted. Null or empty input is returned as is.
        /// </summary>
        public static string ConvertTypogenicMarkupToTextMeshProMarkup(string value, Color[] colors)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            if (!string.IsNullOrEmpty(value))
            {
                value = value.Replace("\xA0", "\xA0");

                int i = 0;

                i = XString.FindSubstringI(value, "\\1", i);
                // Each pass removes one "\1" marker and its terminator. Searching again from the
                // same index finds the next marker, because the inserted tag holds no "\1"
                // sequence.
                while (i >= 0)
                {
                    int j = XString.FindSubstringI(value, "\\0", i);
                    if (j < 0)
                    {
                        // Sometimes it is missing at the end.
                        j = value.Length;
                    }

                    // Without at least two colors the loop stops. The remaining "\1" markers stay
                    // in the text, and the cleanup below does not remove "\1".
                    if (XDebug.Verify(colors != null && colors.Length >= 2))
                    {
                        // Worked example: "a\1bc\0d" becomes "a<#RRGGBBAA>bc</color>d", where
                        // RRGGBBAA is colors[1] in hex. With no "\0", j is the string length and
                        // the color runs to the end.
                        value = value.Substring(0, i) + string.Format("<#{0}>", ColorUtility.ToHtmlStringRGBA(colors[1])) + value.Substring(i + 2, j - i - 2) + "</color>" + (j + 2 <= value.Length ? value.Substring(j + 2) : string.Empty);
                    }
                    else
                    {
                        break;
                    }

                    i = XString.FindSubstringI(value, "\\1", i);
                }

                // Glyphs wrapped in \2 ... \0 are mapped to their display symbols.
                const string unfortunateSymbol1 = "\\2\x1A\\0";
                const string unfortunateStringReplacement1 = @"☊";
                // These whole-sequence replacements must run before the generic cleanup at the
                // end. That cleanup strips "\2" and "\0" and would otherwise leave only the bare
                // inner character.
                value = value.Replace(unfortunateSymbol1, unfortunateStringReplacement1);

                const string unfortunateSymbol2 = "\\2\x01\\0";
                const string unfortunateStringReplacement2 = @"☋";
                value = value.Replace(unfortunateSymbol2, unfortunateStringReplacement2);

                const string unfortunateSymbol3 = "\\2\x0F\\0";
                const string unfortunateStringReplacement3 = @"☇";
                value = value.Replace(unfortunateSymbol3, unfortunateStringReplacement3);

                const string unfortunateSymbol4 = "\\2★\\0";
                const string unfortunateStringReplacement4 = @"☆";
                value = value.Replace(unfortunateSymbol4, unfortunateStringReplacement4);

                const string unfortunateSymbol5 = "\\2\x10\\0";
                const string unfortunateStringReplacement5 = @"⓪";
                value = value.Replace(unfortunateSymbol5, unfortunateStringReplacement5);

                const string unfortunateSymbol6 = "\\2\x11\\0";
                const string unfortunateStringReplacement6 = @"①";
                value = value.Replace(unfortunateSymbol6, unfortunateStringReplacement6);

                const string unfortunateSymbol7 = "\\2\x12\\0";
                const string unfortunateStringReplacement7 = @"②";
                value = value.Replace(unfortunateSymbol7, unfortunateStringReplacement7);

                const string unfortunateSymbol8 = "\\2\x13\\0";
                const string unfortunateStringReplacement8 = @"③";
                value = value.Replace(unfortunateSymbol8, unfortunateStringReplacement8);

                const string unfortunateSymbol9 = "\\2\x14\\0";
                const string unfortunateStringReplacement9 = @"④";
                value = value.Replace(unfortunateSymbol9, unfortunateStringReplacement9);

                const string unfortunateSymbol10 = "\\2\x15\\0";
                const string unfortunateStringReplacement10 = @"⑤";
                value = value.Replace(unfortunateSymbol10, unfortunateStringReplacement10);

                const string unfortunateSymbol11 = "\\2\x16\\0";
                const string unfortunateStringReplacement11 = @"⑥";
                value = value.Replace(unfortunateSymbol11, unfortunateStringReplacement11);

                const string unfortunateSymbol12 = "\\2\x17\\0";
                const string unfortunateStringReplacement12 = @"⑦";
                value = value.Replace(unfortunateSymbol12, unfortunateStringReplacement12);

                const string unfortunateSymbol13 = "\\2\x18\\0";
                const string unfortunateStringReplacement13 = @"⑧";
                value = value.Replace(unfortunateSymbol13, unfortunateStringReplacement13);

                const string unfortunateSymbol14 = "\\2\x19\\0";
                const string unfortunateStringReplacement14 = @"⑨";
                value = value.Replace(unfortunateSymbol14, unfortunateStringReplacement14);

                const string unfortunateSymbol15 = "\\2\uE000\\0";
                const string unfortunateStringReplacement15 = @"⚪";
                value = value.Replace(unfortunateSymbol15, unfortunateStringReplacement15);

                const string unfortunateSymbol16 = "\\2\uE001\\0";
                const string unfortunateStringReplacement16 = @"⚜";
                value = value.Replace(unfortunateSymbol16, unfortunateStringReplacement16);

                const string unfortunateSymbol17 = "\\2\uE002\\0";
                const string unfortunateStringReplacement17 = @"⚛";
                value = value.Replace(unfortunateSymbol17, unfortunateStringReplacement17);

                // A literal token replaced by a single character, anywhere in the text.
                value = value.Replace("%Sap", "♥");

                // These single control characters are replaced directly, with no "\2" wrapper,
                // character by character across the whole string.
                value = value.Replace('\x02', '♲');
                value = value.Replace('\x03', '☉');
                value = value.Replace('\x04', '☮');
                value = value.Replace('\x05', '☸');
                value = value.Replace('\x06', '☪');
                value = value.Replace('\x07', '☯');

                // Remove any remaining markup codes.
                value = value.Replace("\\0", "");
                // Runs last, so only markers not consumed by the color and symbol steps above are
                // removed.
                value = value.Replace("\\2", "");
                value = value.Replace("\\3", "");
                value = value.Replace("\\4", "");
                value = value.Replace("\\5", "");
            }

            return value;
        }
    }
}
