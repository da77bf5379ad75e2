using System;
using System.IO;
using UnityEngine;
using Xunit;

// Starts the backend stand-in on a free loopback port, points the app's host names at it, and
// runs the example's scenes in a fresh data folder for each test.
public sealed class BackendFixture : IDisposable
{
    public readonly BackendServer Server = new BackendServer(0);

    public BackendFixture()
    {
        Server.Start();
        Environment.SetEnvironmentVariable("APP_HOSTS", "www.server.example=" + Server.BaseUrl + ",www.catalogservice.example=" + Server.BaseUrl);
    }

    public void Dispose()
    {
        Server.Stop();
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<BackendFixture>
{
}

[Collection("app")]
public abstract class AppTest
{
    protected readonly BackendServer Server;
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "app-tests", Guid.NewGuid().ToString("N"));
    static int phones;

    protected AppTest(BackendFixture backend)
    {
        Server = backend.Server;
        EngineHost.Quiet = true;
        Environment.SetEnvironmentVariable("PICKER_FILE", null);
    }

    protected string Do(string action)
    {
        return Host.Do(action);
    }

    protected string Screen()
    {
        return Host.Do("screen");
    }

    protected static string NewPhone()
    {
        return "139" + (DateTime.Now.Ticks / 10000 % 10000000).ToString("D7") + (phones++ % 10);
    }

    // A new user, signed in: the main scene with the template list open.
    protected string SignedIn()
    {
        string phone = NewPhone();
        Register(phone, "pass");
        return phone;
    }

    // On FabricCanvas the user adds the picture as a fabric: add view, photo picker, save.
    protected void AddFabric(string picture)
    {
        Environment.SetEnvironmentVariable("PICKER_FILE", picture);
        Do("click FabricViewController.OnAddFabricClick");
        Do("click AddFabricController.OnAddFabricBttn");
        Do("click SelcetPhotoController.OnPressShowPicker");
        Environment.SetEnvironmentVariable("PICKER_FILE", null);
        Do("click AddFabricController.OnKeepChange");
    }

    // Signs in through a new login scene with the button.
    protected void LogIn(string phone, string password)
    {
        Host.Start("login", DataPath);
        Do("type LoginController.loginPhoneField " + phone);
        Do("type LoginController.loginPasswdField " + password);
        Do("click LoginController.OnLogin");
    }

    // Registers a new phone through the login scene (started anew, or the one on screen), which
    // then signs in and opens the main scene.
    protected string Register(string phone, string password, bool start = true)
    {
        if (start) Host.Start("login", DataPath);
        Do("click LoginController.OnRegisterNewUser");
        Do("type LoginController.registerPhoneField " + phone);
        Do("click LoginController.OnSendCodeResquest");
        Do("type LoginController.registerCodeField " + Server.LastCode(phone));
        Do("click LoginController.OnVerifyCode");
        Do("type LoginController.newPasswordField " + password);
        Do("type LoginController.newPasswordReField " + password);
        Do("click LoginController.toggleDesigner on");
        return Do("click LoginController.OnRegisterResetToServer");
    }
}
