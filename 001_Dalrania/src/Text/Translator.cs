/*
 * Translates text between languages through a web service and keeps each result in memory and in
 * one cache file per language pair. Translate finds or loads the pair's dictionary and answers
 * from it when it can. Otherwise it calls the service and marks the pair dirty. A timer started by
 * the static constructor, or a call to CommitCache, then writes every dirty pair to disk, with
 * each shared dictionary guarded by its own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;
using System.Web;
using System.Globalization;
using System.Threading;
using Dalrania.Collections;
namespace Dalrania.Text
{
    public static class Translator
    {

        /// <summary>
        /// Maps source language, then target language, then original text to translated text. Inner
        /// dictionaries are created or loaded on the first use of a pair and are never removed.
        /// </summary>
        private static Dictionary<TranslatableLanguage, Dictionary<TranslatableLanguage, Dictionary<String, String>>> _cache = new Dictionary<TranslatableLanguage, Dictionary<TranslatableLanguage, Dictionary<string, string>>>();
        public static readonly ITranslator PassThrough = new PassThroughTranslator();
        private static readonly Regex FormatDecoder = new Regex(@"x(\d*?)x", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Turns a placeholder such as {0} into x0x in the text sent, and FormatDecoder turns it
        /// back in the reply.
        /// </summary>
        private static readonly Regex FormatEncoder = new Regex(@"\{(\d*?)\}", RegexOptions.Compiled);
        /// <summary>
        /// The captured translatedText is the translation. A response that does not match holds
        /// no translation.
        /// </summary>
        private static readonly Regex TranslationExtractor = new Regex(@"^.*""responseData""\s*:\s*{\s*""translatedText""\s*:\s*""(.*?)"".*$", RegexOptions.Compiled);
        private static readonly Regex UnicodeDecoder = new Regex(@"\\u([0-9A-Fa-f]{4})", RegexOptions.Compiled);
        private static readonly Dictionary<TranslatableLanguage, CultureInfo> _translatableCultures;
        static Translator()
        {
            // The cast needs the enum's underlying type to be Int32. Each value is used as an LCID
            // for new CultureInfo, which throws for an LCID that is not a known culture.
            var langs = (int[])Enum.GetValues(typeof(TranslatableLanguage));
            _translatableCultures = new Dictionary<TranslatableLanguage, CultureInfo>();
            for (int i = 0; i < langs.Length; i++)
            {
                _translatableCultures[(TranslatableLanguage)langs[i]] = new CultureInfo(langs[i]);
            }
            _translatableCultureList = new List<CultureInfo>(_translatableCultures.Values).AsReadOnly();
            // The timer fires every 15 seconds on a thread-pool thread, first after 15 seconds.
            // The static field keeps the timer reachable so it is not collected.
            _cacheWriter = new Timer(CommitDirtyCaches, null, 15000, 15000);
        }
        private static readonly ICollection<CultureInfo> _translatableCultureList;
        public static ICollection<CultureInfo> TranslatableCultures { get { return _translatableCultureList; } }
        public static void CommitCache()
        { CommitDirtyCaches(null); }
        private static readonly Dictionary<TranslatableLanguage, Dictionary<TranslatableLanguage, bool>> _dirtyCaches = new Dictionary<TranslatableLanguage, Dictionary<TranslatableLanguage, bool>>();
        private static Timer _cacheWriter;
        /// <summary>
        /// Locks are taken in the order _dirtyCaches, then _cache, then the pair's own dictionary
        /// inside SaveCache. Translate never takes _dirtyCaches while it holds _cache, so the timer
        /// thread and callers do not wait on each other.
        /// </summary>
        private static void CommitDirtyCaches(object args)
        {
            lock (_dirtyCaches)
            {
                if (_dirtyCaches.Count == 0) return;
                foreach (var source in _dirtyCaches)
                {
                    foreach (var target in source.Value)
                    {
                        Log.Emit("-- COMMIT CACHE: {0}, {1} --", source.Key, target.Key);
                        Dictionary<string, string> cache;
                        lock (_cache)
                        {
                            cache = _cache[source.Key][target.Key];
                        }
                        SaveCache(source.Key, target.Key, cache);
                    }
                }
                // The set is cleared even when a save failed, because SaveCache only logs its
                // errors. That pair is written again only after a later translation marks it
                // dirty.
                _dirtyCaches.Clear();
            }
        }
        public static CultureInfo GetCulture(TranslatableLanguage language)
        { return _translatableCultures[language]; }
        public static TranslatableLanguage GetTranslatableLanguage(CultureInfo culture)
        {
            // Matching is by exact LCID, so any culture whose LCID is not an enum value throws
            // NotSupportedException.
            if (_translatableCultures.ContainsKey((TranslatableLanguage)culture.LCID))
                return (TranslatableLanguage)culture.LCID;
            throw new NotSupportedException(String.Format("{0} does not support translation.", culture.DisplayName));
        }
        private static Dictionary<String, String> LoadCache(TranslatableLanguage source, TranslatableLanguage target)
        {
            var result = new Dictionary<string, string>();
            // The file sits under the common application data folder and is named by the
            // two-letter codes, so cultures with codes en and de give en2de.cache.
            var filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), String.Format(@"Dalrania\Cache\Translation\{0}2{1}.cache", GetCulture(source).TwoLetterISOLanguageName, GetCulture(target).TwoLetterISOLanguageName));
            try
            {
                if (File.Exists(filename))
                {
                    using (var root = XNode.Load(filename))
                    {
                        foreach (var child in root)
                        {
                            // Each child's Text and Translated attributes become one entry; a
                            // repeated Text keeps the last Translated.
                            result[(String)child.Attributes["Text"]] = (String)child.Attributes["Translated"];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Emit("Error loading cache", ex);
            }
            return result;
        }
        private static void MarkCacheDirty(TranslatableLanguage source, TranslatableLanguage target)
        {
            lock (_dirtyCaches)
            {
                Dictionary<TranslatableLanguage, bool> targets;
                if (!_dirtyCaches.TryGetValue(source, out targets))
                {
                    targets = new Dictionary<TranslatableLanguage, bool>();
                    _dirtyCaches[source] = targets;
                }
                // A pair already marked stays marked. The bool is never read; only the presence of
                // the key matters.
                if (!targets.ContainsKey(target))
                {
                    targets[target] = true;
                }
            }
        }
        private static void SaveCache(TranslatableLanguage source, TranslatableLanguage target, Dictionary<string, string> cache)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), String.Format(@"Dalrania\Cache\Translation\{0}2{1}.cache", GetCulture(source).TwoLetterISOLanguageName, GetCulture(target).TwoLetterISOLanguageName));
            // The file is rebuilt from the whole dictionary, which is copied under its lock so
            // Translate cannot add entries during the copy, and is then saved to the pair's path.
            using (var root = XNode.Create("Translations"))
            {
                lock (cache)
                {
                    foreach (var pair in cache)
                    {
                        var node = root.AddChild("Translation");
                        node.Attributes["Text"] = pair.Key;
                        node.Attributes["Translated"] = pair.Value;
                    }
                }
                try
                {
                    if (!Directory.Exists(Path.GetDirectoryName(path)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                    }
                    root.Save(path);
                }
                catch (Exception ex)
                {
                    Log.Emit("Error saving cache", ex);
                }
            }
        }
        public static String Translate(TranslatableLanguage source, TranslatableLanguage target, String text)
        {
            Dictionary<TranslatableLanguage, Dictionary<String, String>> targetCaches;
            Dictionary<String, String> translations;

            String result = text;
            String data = null;
            bool cached;
            // The commit timer reads these dictionaries too, under the same locks.
            lock (_cache)
            {
                if (!_cache.TryGetValue(source, out targetCaches))
                {
                    targetCaches = new Dictionary<TranslatableLanguage, Dictionary<string, string>>();
                    _cache[source] = targetCaches;
                }
                if (!targetCaches.TryGetValue(target, out translations))
                {
                    // Loading inside the _cache lock makes every caller wait, but it loads each
                    // pair only once and keeps a single dictionary for it.
                    translations = LoadCache(source, target);
                    targetCaches[target] = translations;
                }
            }
            lock (translations)
            {
                // On a miss, TryGetValue sets result to null, and the try or catch below assigns
                // it again. A null text throws ArgumentNullException here, outside the catch.
                cached = translations.TryGetValue(text, out result);
            }
            // On a miss, this makes a blocking web request. When it fails, or the reply holds no
            // translation, the original text is returned and nothing is cached, so the next call
            // tries again.
            if (!cached)
            {
                try
                {
                    Log.Emit("-- TRANSLATING: {0}", text);
                    // The text goes out with its placeholders encoded and URL-escaped, and the
                    // pair is named by two-letter codes. No lock is held here, so two threads that
                    // miss on the same text both send a request and the later write wins.
                    data = new WebClient() { Headers = { { "Referer", "http://services.dalrania.example" } }, Encoding = Encoding.UTF8 }.DownloadString(String.Format("http://ajax.googleapis.com/ajax/services/language/translate?v=1.0&langpair={0}|{1}&q={2}", GetCulture(source).TwoLetterISOLanguageName, GetCulture(target).TwoLetterISOLanguageName, Uri.EscapeDataString(FormatEncoder.Replace(text, "x$1x"))));
                    Match translation = TranslationExtractor.Match(data);
                    if (!translation.Success)
                        throw new Exception("No translation in the reply: " + data);
                    result = FormatDecoder.Replace(HttpUtility.HtmlDecode(UnicodeDecode(translation.Groups[1].Value)), "{$1}");
                    lock (translations)
                    {
                        translations[text] = result;
                    }
                    MarkCacheDirty(source, target);
                }
                catch (Exception ex)
                {
                    result = text;
                    Log.Emit(String.Format("Translation failed: ({0}->{1}) {2}", source, target, text), ex);
                }
            }
            return result;
        }
        private static string UnicodeDecode(String encoded)
        {
            var result = encoded;
            var matches = UnicodeDecoder.Matches(encoded);
            for (int i = 0; i < matches.Count; i++)
            {
                result = result.Replace(matches[i].Groups[0].Value, ((char)int.Parse(matches[i].Groups[1].Value, NumberStyles.HexNumber)).ToString());
            }
            return result;
        }
        /// <summary>
        /// An ITranslator that returns its input unchanged, reports English, and drops
        /// LanguageChanged handlers, so that event never fires.
        /// </summary>
        private class PassThroughTranslator : ITranslator
        {
            string ITranslator.Lookup(String lookupKey)
            {
                return lookupKey;
            }
            string ITranslator.Translate(string text)
            {
                return text;
            }
            string ITranslator.LookupOrTranslate(string text)
            {
                return text;
            }
            event EventHandler ITranslator.LanguageChanged
            {
                add { }
                remove { }
            }

            TranslatableLanguage ITranslator.Language
            { get { return TranslatableLanguage.English; } }
        }
    }
}
