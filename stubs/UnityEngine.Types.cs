// Stand-in for the Unity engine's value types, rendering, physics, animation, audio, UI, Debug, Random,
// Application and Network: only what the game calls, keeping what was set so the host can show it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }

        public static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static Vector3 operator /(Vector3 a, float d)
        {
            return new Vector3(a.x / d, a.y / d, a.z / d);
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity { get { return new Quaternion(); } }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red { get { return new Color(1, 0, 0); } }
        public static Color yellow { get { return new Color(1, 0.92f, 0.016f); } }
        public static Color cyan { get { return new Color(0, 1, 1); } }
        public static Color white { get { return new Color(1, 1, 1); } }

        public static Color Lerp(Color from, Color to, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }
    }

    public static class Mathf
    {
        public static float Round(float f)
        {
            return (float)Math.Round(f, MidpointRounding.ToEven);
        }

        public static float Clamp01(float value)
        {
            return Math.Max(0f, Math.Min(1f, value));
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>The top is excluded.</summary>
        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }

        /// <summary>
        /// Unity's value can also be exactly 1, its range being inclusive; NextDouble here always
        /// stays below 1.
        /// </summary>
        public static float value
        {
            get { return (float)random.NextDouble(); }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Log("Error: " + string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Log("Exception: " + exception);
        }
    }

    public enum SystemLanguage
    {
        English,
        French,
        German,
        Spanish,
        Unknown
    }

    public static class Application
    {
        /// <summary>The device's language, from the culture of the process.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                SystemLanguage language;
                // Only the four languages named here can come back, so Italian gives Unknown
                // though Unity names it. A neutral culture such as fr has the invariant culture as
                // parent and gives Unknown too, while fr-FR gives parent fr, whose English name is
                // French.
                return Enum.TryParse(CultureInfo.CurrentUICulture.Parent.EnglishName, out language) ? language : SystemLanguage.Unknown;
            }
        }

        public static void OpenURL(string url)
        {
            // Nothing is opened: Unity hands the URL to the system, while here it is only logged.
            Debug.LogFormat("Opening URL {0}", url);
        }
    }

    public struct NetworkPlayer
    {
        public string ipAddress;
        public string externalIP;
    }

    public static class Network
    {
        public static NetworkPlayer player
        {
            get
            {
                string address = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName())
                    .Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Select(a => a.ToString()).FirstOrDefault() ?? "127.0.0.1";
                return new NetworkPlayer { ipAddress = address, externalIP = address };
            }
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Unity's Find gives null for a name it does not know; this stub makes a shader for
            // any name.
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public int renderQueue;
        private readonly Dictionary<string, Vector2> textureScales = new Dictionary<string, Vector2>();

        public Material(Shader shader)
        {
            name = shader.name;
            renderQueue = 2000;
        }

        public Material(Material source)
        {
            name = source.name + " (Instance)";
            renderQueue = source.renderQueue;
            textureScales = new Dictionary<string, Vector2>(source.textureScales);
        }

        public void SetTextureScale(string propertyName, Vector2 scale)
        {
            textureScales[propertyName] = scale;
        }

        public Vector2 GetTextureScale(string propertyName)
        {
            Vector2 scale;
            return textureScales.TryGetValue(propertyName, out scale) ? scale : new Vector2(1, 1);
        }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        private Material[] instances;

        public Material sharedMaterial
        {
            get { return sharedMaterials.FirstOrDefault(); }
            set { sharedMaterials = new[] { value }; }
        }

        /// <summary>Copies of the shared materials, made on first use, for this renderer alone.</summary>
        public Material[] materials
        {
            get { return instances ?? (instances = sharedMaterials.Select(m => new Material(m)).ToArray()); }
        }
    }

    public class LineRenderer : Renderer
    {
        public float startWidth = 1;
        public float endWidth = 1;
    }

    public class Animator : Behaviour
    {
        internal readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();

        public void SetBool(string parameterName, bool value)
        {
            parameters[parameterName] = value;
        }

        /// <summary>A trigger stays set: nothing here plays the transitions that would use it.</summary>
        public void SetTrigger(string parameterName)
        {
            parameters[parameterName] = true;
        }

        public bool GetBool(string parameterName)
        {
            bool value;
            return parameters.TryGetValue(parameterName, out value) && value;
        }

        public override string ToString()
        {
            return string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
        }
    }

    public class Animation : Behaviour
    {
        private string played;

        public bool Play(string animationName)
        {
            // Unity's Play returns false when no clip has that name, and IsPlaying turns false
            // when a clip ends. Here any name is accepted and stays playing until another is
            // played.
            played = animationName;
            return true;
        }

        public bool IsPlaying(string animationName)
        {
            return played == animationName;
        }

        public override string ToString()
        {
            return played == null ? "" : "played " + played;
        }
    }

    public class AudioClip : Object
    {
        /// <summary>A blank clip: the game's sounds are not here.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name };
        }
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            // Nothing is played; the clip's name and the volume are only logged.
            Debug.LogFormat("Sound {0} at volume {1}", clip.name, volumeScale);
        }
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public static class LayerMask
    {
        public static int NameToLayer(string layerName)
        {
            // Unity's built-in layers other than Default, such as Water and UI, give -1 here; only
            // Default and Roof are known.
            return layerName == "Default" ? 0 : layerName == "Roof" ? 8 : -1;
        }
    }

    public static class Physics
    {
        /// <summary>Enabled box colliders on the mask's layers whose bounds meet the box; rotation is left out.</summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // The trigger-interaction argument is ignored, whereas Unity uses it to include or
            // leave out trigger colliders.
            return Object.FindObjectsOfType<BoxCollider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && Overlaps(c, center, halfExtents)).ToArray<Collider>();
        }

        private static bool Overlaps(BoxCollider collider, Vector3 center, Vector3 halfExtents)
        {
            Vector3 otherCenter = collider.transform.TransformPoint(collider.center);
            Vector3 otherHalf = Vector3.Scale(collider.transform.lossyScale, collider.size) / 2;
            return Math.Abs(center.x - otherCenter.x) <= halfExtents.x + Math.Abs(otherHalf.x)
                && Math.Abs(center.y - otherCenter.y) <= halfExtents.y + Math.Abs(otherHalf.y)
                && Math.Abs(center.z - otherCenter.z) <= halfExtents.z + Math.Abs(otherHalf.z);
        }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public static class Resources
    {
        /// <summary>Reads Resources/path.* beside the program; only text assets are here.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string folder = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", System.IO.Path.GetDirectoryName(path));
            string file = System.IO.Directory.Exists(folder) ? System.IO.Directory.GetFiles(folder, System.IO.Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            return file == null ? null : new TextAsset { name = path, text = System.IO.File.ReadAllText(file) } as T;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public float fillAmount = 1;
    }

    public class Button : Behaviour
    {
    }
}
