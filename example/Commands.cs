using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Typed events, one a line, as the engine's UI and physics would deliver them:
/// "Object.Method [args]" calls that method on that object's component, then one frame runs;
/// "wait N" runs N seconds of game time; "screen" prints what the screen shows.
/// Arguments are numbers, true/false, text ("quoted" where it has spaces), or another object's name
/// where a GameObject or component is wanted. A method's result, if any, is printed; so is the value
/// of "Object.field".
/// </summary>
public static class Commands
{
    public static void Run(string line)
    {
        string[] words = Regex.Matches(line, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToArray();
        if (words.Length == 0)
        {
            return;
        }
        if (words[0] == "wait")
        {
            Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
            return;
        }
        if (words[0] == "screen")
        {
            foreach (GameObject root in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null))
            {
                Print(root, 0);
            }
            return;
        }
        string[] target = words[0].Split('.');
        GameObject go = GameObject.Find(target[0]);
        string[] args = words.Skip(1).ToArray();
        foreach (MonoBehaviour component in go == null ? new MonoBehaviour[0] : go.GetComponents<MonoBehaviour>())
        {
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == target.Last() && args.Length <= m.GetParameters().Length && args.Length >= m.GetParameters().Count(p => !p.IsOptional));
                FieldInfo field = type.GetField(target.Last(), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (method != null)
                {
                    Call(component, method, args);
                    Engine.Frame();
                    return;
                }
                if (field != null)
                {
                    Console.WriteLine(field.GetValue(component));
                    return;
                }
            }
        }
        Console.WriteLine("Nothing answers {0}", words[0]);
    }

    private static void Call(MonoBehaviour component, MethodInfo method, string[] args)
    {
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = parameters.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        try
        {
            object result = method.Invoke(component, values);
            if (method.ReturnType != typeof(void))
            {
                Console.WriteLine(result);
            }
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException);
        }
    }

    private static object Convert(string arg, Type type)
    {
        if (type == typeof(GameObject))
        {
            return GameObject.Find(arg);
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            return GameObject.Find(arg).GetComponent(type);
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, arg);
        }
        if (type == typeof(object[]))
        {
            // A Photon callback's code and message: "code message", the code a short as Photon sends it.
            string[] codeAndMsg = arg.Split(new[] { ' ' }, 2);
            return new object[] { short.Parse(codeAndMsg[0]), codeAndMsg.Length > 1 ? codeAndMsg[1] : "" };
        }
        return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Each active object that shows something: its texts, partial fills, animator states, buttons,
    /// colliders and what is drawn; children indented under it.
    /// </summary>
    private static void Print(GameObject go, int depth)
    {
        if (!go.activeInHierarchy)
        {
            return;
        }
        string shown = string.Join(" ", go.GetComponents<Component>().Select(Describe).Where(s => s != null));
        if (shown.Length > 0)
        {
            Console.WriteLine("{0}{1} {2}", new string(' ', depth * 2), go.name, shown.Trim());
            depth++;
        }
        for (int i = 0; i < go.transform.childCount; i++)
        {
            Print(go.transform.GetChild(i).gameObject, depth);
        }
    }

    private static string Describe(Component component)
    {
        if (component is Text)
        {
            return "\"" + ((Text)component).text.Replace("\n", " | ") + "\"";
        }
        if (component is Image)
        {
            float fill = ((Image)component).fillAmount;
            return fill < 1 ? string.Format(CultureInfo.InvariantCulture, "fill={0:0.00}", fill) : "(image)";
        }
        if (component is Animator || component is Animation)
        {
            return "[" + component + "]";
        }
        if (component is Collider)
        {
            return ((Collider)component).enabled ? "(collider)" : "(collider off)";
        }
        if (component is LineRenderer)
        {
            LineRenderer line = (LineRenderer)component;
            return string.Format(CultureInfo.InvariantCulture, "(drawn: scale {0}, width {1}, tiling {2})",
                line.transform.lossyScale.x, line.startWidth, line.sharedMaterial.GetTextureScale("_MainTex").x);
        }
        if (component is Renderer)
        {
            return "(drawn: render queues " + string.Join(", ", ((Renderer)component).materials.Select(m => m.renderQueue)) + ")";
        }
        return component is Button ? "(button)" : null;
    }
}
