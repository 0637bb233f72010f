/*
 * Base class for the xunit tests, run one at a time because the console and environment variables
 * it sets are shared by the whole process. The constructor resets the settings that the stubs read
 * (web host, Photon reachability, ad readiness), empties the stub server's rooms, boots the
 * engine, then captures the console before the menu is built. Tests drive the game with Run, which
 * sends each line to Commands.Run, and check it through Log, Find, TextOf and Shown. Dispose quits
 * the engine, restores the console and stops any server Serve started.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test boots the menu scene through the example's own code on a fresh device (no PlayerPrefs),
/// with the log captured and no web server unless it serves one; it quits at the end.
/// </summary>
public abstract class GameTest : IDisposable
{
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter log = new StringWriter();
    private HttpListener server;

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("UNITY_WWW_HOST", "http://127.0.0.1:9");
        Environment.SetEnvironmentVariable("PHOTON_UNREACHABLE", null);
        Environment.SetEnvironmentVariable("ADS_NOT_READY", null);
        PhotonServer.Rooms.Clear();
        Engine.Boot(null);
        // Set after Engine.Boot, so Log holds what the menu build and later commands print, not
        // the boot's output.
        Console.SetOut(log);
        Scenes.BuildMenu();
    }

    public void Dispose()
    {
        Engine.Quit();
        Console.SetOut(console);
        if (server != null)
        {
            server.Stop();
        }
    }

    /// <summary>Quits and boots again on the same device.</summary>
    protected static void Restart()
    {
        Engine.Quit();
        Scenes.BuildMenu();
    }

    protected static void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            Commands.Run(line);
        }
    }

    protected string Log
    {
        get { return log.ToString(); }
    }

    protected static T Find<T>(string name)
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    protected static string TextOf(string name)
    {
        return Find<UnityEngine.UI.Text>(name).text;
    }

    protected static bool Shown(string name)
    {
        return GameObject.Find(name) != null;
    }

    protected static int Count(string text, string part)
    {
        // Counts non-overlapping occurrences: Count("a,b,a", "a") splits into three pieces, giving
        // 2.
        return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
    }

    /// <summary>Answers settings.json and social.json on this machine (404 for null), and points WWW at it.</summary>
    protected void Serve(string settingsJson, string socialJson)
    {
        // Binding to port 0 lets the system pick a free port, which is read and released for
        // HttpListener to take.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = new HttpListener();
        server.Prefixes.Add("http://127.0.0.1:" + port + "/");
        server.Start();
        // The task loops on this local, so it keeps serving this listener even if the server field
        // changes later.
        HttpListener listening = server;
        Task.Run(() =>
        {
            while (listening.IsListening)
            {
                HttpListenerContext context = listening.GetContext();
                // Every path not ending in settings.json gets the social body.
                string body = context.Request.Url.AbsolutePath.EndsWith("settings.json") ? settingsJson : socialJson;
                context.Response.StatusCode = body == null ? 404 : 200;
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        });
        // Set last, so WWW requests made after Serve returns find the listener already started.
        Environment.SetEnvironmentVariable("UNITY_WWW_HOST", "http://127.0.0.1:" + port);
    }
}
