// Stand-in for Unity's engine (UnityEngine): JsonUtility on Newtonsoft.Json with Unity's field rules, and PlayerPrefs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // Public fields and [SerializeField] fields only; no properties, no engine object references.
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                        && !typeof(Object).IsAssignableFrom(f.FieldType) && !typeof(IDictionary).IsAssignableFrom(f.FieldType)
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                    .Cast<MemberInfo>().ToList();
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Error = (s, e) => e.ErrorContext.Handled = true,
        };

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JToken token;
            try { token = JToken.Parse(json ?? ""); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            if (!(token is JObject)) throw new ArgumentException("JSON must represent an object type.");
            using (var reader = token.CreateReader()) JsonSerializer.Create(settings).Populate(reader, objectToOverwrite);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var s = new JsonSerializerSettings { ContractResolver = settings.ContractResolver, ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s);
        }
    }

    public static class PlayerPrefs
    {
        internal static JObject cache;
        /// <summary>
        /// Values live in a JSON file under the persistent data path, not in Unity's
        /// platform-specific store.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static JObject Prefs
        {
            get
            {
                if (cache == null)
                {
                    try { cache = System.IO.File.Exists(FilePath) ? JObject.Parse(System.IO.File.ReadAllText(FilePath)) : new JObject(); }
                    catch (Exception) { cache = new JObject(); }
                }
                return cache;
            }
        }
        static void Save() => System.IO.File.WriteAllText(FilePath, Prefs.ToString());

        public static bool HasKey(string key) => Prefs[key] != null;
        public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
        /// <summary>
        /// Every setter rewrites the whole file at once, while Unity keeps changes in memory until
        /// PlayerPrefs.Save or quit.
        /// </summary>
        public static void SetString(string key, string value) { Prefs[key] = value ?? ""; Save(); }
        public static void SetInt(string key, int value) { Prefs[key] = value; Save(); }
        public static string GetString(string key) => Prefs[key] is JValue v && v.Type == JTokenType.String ? (string)v : "";
        public static int GetInt(string key) => Prefs[key] is JValue v && v.Type == JTokenType.Integer ? (int)v : 0;
    }
}
