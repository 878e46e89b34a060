// The host's part, as Unity would play it: builds the scene and runs its frames at 60 a second, printing the log.
// Argument: the remote source, WebService (the default) or Fixture.
using System;
using System.Threading;
using DALTETEC.Photobomb.Controller;
using DALTETEC.Photobomb.Data;
using UnityEngine;

public static class Program
{
    /// The scene: a camera with the RenderCamera, a UI root, and the AppController, set up before it wakes.
    public static AppController BuildScene(Remote.Source remoteSource, Action<AppController> configure = null)
    {
        Host.Reset();

        var camera = new GameObject("Camera");
        camera.AddComponent<Camera>();
        var renderCamera = camera.AddComponent<RenderCamera>();
        renderCamera.RenderLayerMaterial = new Material();
        renderCamera.WatermarkTexture = new Texture2D(64, 32);

        var controller = new GameObject("AppController");
        controller.SetActive(false);
        var appController = controller.AddComponent<AppController>();
        appController.UIRoot = new GameObject("UIRoot");
        appController.RemoteSource = remoteSource;
        configure?.Invoke(appController);
        controller.SetActive(true);
        return appController;
    }

    public static void Main(string[] args)
    {
        BuildScene(args.Length > 0 ? Enum.Parse<Remote.Source>(args[0]) : Remote.Source.WebService);
        while (true)
        {
            Host.Frame();
            Thread.Sleep(1000 / 60);
        }
    }
}
