// Stand-in for the Unity engine's PlayerPrefs (in memory, with the file the host names), JsonUtility
// (Unity's field rules) and WWW (real HTTP; the environment variable UNITY_WWW_HOST, e.g.
// http://127.0.0.1:8080, replaces the scheme and host of every request).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>
        /// Unity keeps a type with each key, so GetInt on a key written by SetString gives the
        /// default there. This store keeps only text, so "5" saved with SetString reads back as 5
        /// from GetInt, and GetString of an int key gives its digits.
        /// </summary>
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private static string file;

        /// <summary>Reads the file's key=value lines, if it exists.</summary>
        internal static void Load(string path)
        {
            file = path;
            values.Clear();
            if (path != null && File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path).Where(l => l.Contains("=")))
                {
                    values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                }
            }
        }

        /// <summary>
        /// Unity also writes the preferences when the application quits; here only a call to Save
        /// writes the file.
        /// </summary>
        public static void Save()
        {
            if (file != null)
            {
                File.WriteAllLines(file, values.Select(v => v.Key + "=" + v.Value));
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int value;
            return values.ContainsKey(key) && int.TryParse(values[key], out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return values.ContainsKey(key) ? values[key] : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            values.Remove(key);
        }
    }

    /// <summary>
    /// Public and [SerializeField] fields of [Serializable] classes, arrays included; properties and
    /// types that Unity does not serialize, such as DateTime, are left out.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null)
            {
                return "";
            }
            StringBuilder json = new StringBuilder();
            Write(json, obj, obj.GetType(), prettyPrint ? "\n" : null);
            return json.ToString();
        }

        /// <summary>Null or empty text gives null; fields absent from the text keep their defaults; text
        /// that is not JSON throws ArgumentException, as Unity's does.</summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return (T)Read(document.RootElement, typeof(T));
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
        }

        private static bool IsSerialized(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerialized(type.GetElementType());
            }
            // Unity's JsonUtility also serializes List<T> fields and Unity's own structs such as
            // Vector3 and Color. This check leaves out both: List<T> comes from the runtime
            // library, and the stub structs carry no [Serializable].
            return type.IsPrimitive || type.IsEnum || type == typeof(string)
                || ((type.Attributes & TypeAttributes.Serializable) != 0 && type.Assembly != typeof(object).Assembly);
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            IEnumerable<FieldInfo> inherited = type.BaseType == null ? Enumerable.Empty<FieldInfo>() : Fields(type.BaseType);
            return inherited.Concat(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly && IsSerialized(f.FieldType)));
        }

        private static object Create(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
        }

        private static void Write(StringBuilder json, object value, Type type, string newLine)
        {
            if (type == typeof(string))
            {
                json.Append(JsonSerializer.Serialize((string)value ?? ""));
            }
            else if (type == typeof(bool))
            {
                json.Append((bool)value ? "true" : "false");
            }
            else if (type.IsEnum)
            {
                json.Append(Convert.ToInt64(value));
            }
            else if (type.IsPrimitive)
            {
                json.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (type.IsArray)
            {
                Array array = (Array)value ?? Array.CreateInstance(type.GetElementType(), 0);
                string inner = newLine == null ? null : newLine + "    ";
                json.Append("[");
                for (int i = 0; i < array.Length; i++)
                {
                    json.Append(i > 0 ? "," : "").Append(inner);
                    Write(json, array.GetValue(i), type.GetElementType(), inner);
                }
                json.Append(array.Length > 0 ? newLine : "").Append("]");
            }
            else
            {
                value = value ?? Create(type);
                string inner = newLine == null ? null : newLine + "    ";
                bool first = true;
                json.Append("{");
                foreach (FieldInfo field in Fields(type))
                {
                    json.Append(first ? "" : ",").Append(inner).Append(JsonSerializer.Serialize(field.Name)).Append(newLine == null ? ":" : ": ");
                    Write(json, field.GetValue(value), field.FieldType, inner);
                    first = false;
                }
                json.Append(first ? "" : newLine).Append("}");
            }
        }

        private static object Read(JsonElement element, Type type)
        {
            if (element.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(string))
            {
                return element.GetString();
            }
            if (type == typeof(bool))
            {
                return element.GetBoolean();
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, element.GetInt64());
            }
            if (type == typeof(float) || type == typeof(double))
            {
                return Convert.ChangeType(element.GetDouble(), type);
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(element.GetInt64(), type);
            }
            if (type.IsArray)
            {
                JsonElement[] items = element.EnumerateArray().ToArray();
                Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    array.SetValue(Read(items[i], type.GetElementType()), i);
                }
                return array;
            }
            object obj = Create(type);
            foreach (FieldInfo field in Fields(type))
            {
                JsonElement value;
                if (element.TryGetProperty(field.Name, out value))
                {
                    field.SetValue(obj, Read(value, field.FieldType));
                }
            }
            return obj;
        }
    }

    /// <summary>Real HTTP, done before the constructor returns; a body makes it a POST.</summary>
    public class WWW : IDisposable
    {
        /// <summary>
        /// A request that runs past ten seconds ends with the exception's message as error and
        /// empty text; Unity's WWW sets no such limit.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        public string url { get; private set; }
        public string text { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            string host = Environment.GetEnvironmentVariable("UNITY_WWW_HOST");
            Uri uri = new Uri(url);
            HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post,
                string.IsNullOrEmpty(host) ? uri : new Uri(host.TrimEnd('/') + uri.PathAndQuery));
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
            }
            foreach (KeyValuePair<string, string> header in headers)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                {
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            try
            {
                using (HttpResponseMessage response = client.Send(request))
                {
                    text = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
                    error = response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                text = "";
                error = e.Message;
            }
            isDone = true;
        }

        public static string EscapeURL(string s)
        {
            return System.Net.WebUtility.UrlEncode(s);
        }

        /// <summary>
        /// Unity's Dispose stops a request still under way and frees it. Here the request has
        /// always finished by then, so nothing is done.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
