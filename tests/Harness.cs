/*
 * Gives every test class a common base. The constructor resets static app state onto a throwaway
 * data folder, Start builds a scene, and helpers step frames until a condition holds or read back
 * cached files, stored rows and the top view. Server answers the photo web service's paths on a
 * free local port from its dictionary and records each request path, and tests edit that
 * dictionary under its lock between launches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DALTETEC.Photobomb.Controller;
using DALTETEC.Photobomb.Data;
using DALTETEC.Photobomb.Model;
using UnityEngine;
using ValroRa.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Each test starts on a fresh data folder, a desktop player with no camera, and a remote that cannot be reached.
public abstract class Harness : IDisposable
{
    protected readonly List<string> Log = new List<string>();
    protected AppController App;
    private readonly LogCallback _onLog;

    protected Harness()
    {
        // A new GUID folder per test keeps earlier tests' database, cached assets and prefs out of
        // view.
        Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "photobomb-tests", Guid.NewGuid().ToString("N"))).FullName;
        Application.isEditor = false;
        Application.platform = RuntimePlatform.LinuxPlayer;
        WebCamTexture.devices = new WebCamDevice[0];
        WebCamTexture.frame = null;
        Environment.SetEnvironmentVariable("PHOTOBOMB_ORIGIN", "http://127.0.0.1:9");
        // Reflection sets the three static Session properties back to null so photos and textures
        // do not carry over between tests; GetProperty with a name finds only public properties.
        foreach (var property in new[] { "Photos", "ActivePhoto", "LocalPhotoAssetCache" }) typeof(Session).GetProperty(property).SetValue(null, null);
        Session.Delegate = null;
        // The delegate is kept in a field so Dispose can unsubscribe the same instance.
        _onLog = (message, stackTrace, type) => Log.Add(message);
        Application.logMessageReceived += _onLog;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= _onLog;
        Host.Reset();
        Directory.Delete(Application.persistentDataPath, true);
    }

    /// <summary>
    /// Each call builds a new scene and replaces App; calling it twice in one test acts as a
    /// relaunch over the same data folder.
    /// </summary>
    protected AppController Start(Remote.Source source = Remote.Source.Fixture, Action<AppController> configure = null) =>
        App = Program.BuildScene(source, configure);

    /// Runs frames until the condition holds, for at most ten seconds.
    protected static void RunUntil(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        // The condition is checked before each frame, so one that already holds runs no frame at
        // all.
        while (!condition())
        {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "Timed out.");
            Host.Frame();
            // The short sleep lets background work, such as the Server task, progress between
            // frames.
            Thread.Sleep(1);
        }
    }

    protected static void Run(int frames)
    {
        for (var i = 0; i < frames; i++) Host.Frame();
    }

    /// The view presented on top of the UI root.
    protected UIView Top
    {
        get
        {
            var root = App.UIRoot.transform;
            // The last child carrying a UIView is the one added most recently; null comes back
            // when no child has one.
            return Enumerable.Range(0, root.childCount).Select(i => root.GetChild(i).GetComponent<UIView>()).LastOrDefault(v => v != null);
        }
    }

    protected T RunUntilPresented<T>() where T : UIView
    {
        RunUntil(() => Top is T);
        return (T)Top;
    }

    protected static string[] CachedAssets() => Directory.GetFiles(Local.CachedAssetsPath).Select(Path.GetFileName).OrderBy(f => f).ToArray();

    protected static List<Photo> LocalPhotos()
    {
        List<Photo> photos = null;
        // The failure callback throws so a failed query raises an exception.
        Local.FetchLocalPhotos(p => photos = p, () => throw new Exception("Query failed."));
        RunUntil(() => photos != null);
        return photos;
    }

    protected static void SkipTutorial()
    {
        Local.Flags.UserCompletedTutorial = true;
    }
}

/// A web service on 127.0.0.1: serves the files set in it and counts the requests.
public sealed class Server : IDisposable
{
    public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
    public readonly List<string> Requests = new List<string>();
    private readonly HttpListener _listener = new HttpListener();

    /// Serves the fixture photos as the web service's images.json and images/, and points the app at it.
    public Server()
    {
        // Binding port 0 lets the OS choose a free port; the probe is stopped so the listener can
        // take that number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var origin = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add(origin + "/");
        _listener.Start();
        Environment.SetEnvironmentVariable("PHOTOBOMB_ORIGIN", origin);

        var fixtures = Path.Combine(AppContext.BaseDirectory, "Resources", "fixtures");
        Files["/photobomb/images.json"] = File.ReadAllBytes(Path.Combine(fixtures, "photos.json"));
        foreach (var file in Directory.GetFiles(Path.Combine(fixtures, "assets")))
        {
            Files["/photobomb/images/" + Path.GetFileNameWithoutExtension(file)] = File.ReadAllBytes(file);
        }
        Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                // Closing the listener in Dispose makes GetContextAsync throw, which ends the
                // loop.
                context = await _listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            byte[] body;
            // Files and Requests share the Files lock because tests replace entries and count
            // requests from their own thread.
            lock (Files)
            {
                Requests.Add(context.Request.Url.AbsolutePath);
                Files.TryGetValue(context.Request.Url.AbsolutePath, out body);
            }
            // Unknown paths answer 404 with an empty body but are still recorded in Requests.
            context.Response.StatusCode = body == null ? 404 : 200;
            if (body != null) await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        }
    }

    public int RequestsFor(string path)
    {
        lock (Files) return Requests.Count(r => r == path);
    }

    public void Dispose() => _listener.Close();
}
