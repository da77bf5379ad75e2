/*
 * Drives the sign-in screens end to end: each test starts a scene through Host with DataPath,
 * feeds input as Do command strings that name LoginController fields and handlers, then checks the
 * rendered text from Screen(), the root objects in EngineHost or the values saved in PlayerPrefs.
 * Registration and password reset read the verification code back from the backend with
 * Server.LastCode, so they go through the real code check. The language is static process state,
 * so the language test ends by switching back to index 0 for the tests that run after it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SignInTests : AppTest
{
    public SignInTests(BackendFixture backend) : base(backend)
    {
    }

    [Fact]
    public void LoginSceneShowsItsMainPanelAndRefusesEmptyFields()
    {
        Host.Start("login", DataPath);
        Assert.Contains("[LoginCanvas] 登录", Screen());

        // Both fields are still empty here, so the empty-field message is expected without any
        // typing.
        Do("click LoginController.OnLogin");

        Assert.Contains("账号和密码不能是空的", Screen());
    }

    [Fact]
    public void LoginWithTheServerDownShowsTheNetworkError()
    {
        // The current value is saved so the finally block can put it back. If the variable was
        // unset, hosts is null, and setting null removes the variable again.
        string hosts = System.Environment.GetEnvironmentVariable("APP_HOSTS");
        // Both host names are mapped to a local port where the test expects the connection to
        // fail.
        System.Environment.SetEnvironmentVariable("APP_HOSTS", "www.catalogservice.example=http://127.0.0.1:9,www.server.example=http://127.0.0.1:9");
        try
        {
            Host.Start("login", DataPath);
            Do("type LoginController.loginPhoneField 13900000000");
            Do("type LoginController.loginPasswdField secret");
            Do("click LoginController.OnLogin");

            // The login screen shows the raw connection error.
            Assert.Contains("Cannot connect to destination host", Screen());

            // The request helper hands the failure to the caller's error callback.
            string failure = null;
            // Calling the helper directly with an empty form shows the error callback's msg, which
            // is a different text from the screen message. RunUntilIdle pumps the engine until the
            // request has finished and the callback has run.
            Net.Instance.Send<string>(GlobalConstant.URL.loginUrl, new WWWForm(), data => { }, data => failure = data.msg);
            EngineHost.RunUntilIdle();
            Assert.Equal("断开网络！", failure);
        }
        finally
        {
            // This runs even when an assertion fails, so later tests resolve the hosts normally
            // again.
            System.Environment.SetEnvironmentVariable("APP_HOSTS", hosts);
        }
    }

    [Fact]
    public void MainSceneWithoutSignInGoesToLogin()
    {
        Host.Start("main", DataPath);

        // When no one is signed in, the main scene gives way to the login canvas and never builds
        // SceneController.
        Assert.Contains(EngineHost.RootObjects, r => r.name == "LoginCanvas");
        Assert.DoesNotContain(EngineHost.RootObjects, r => r.name == "SceneController");
    }

    [Fact]
    public void RegisterWithTheTextedCodeSignsInAndKeepsTheToken()
    {
        string phone = NewPhone();

        Register(phone, "pass1234");

        Assert.Contains(EngineHost.RootObjects, r => r.name == "SceneController");
        // A successful registration signs the user in and saves the token, phone and role. The
        // untouched role toggles give "设计师".
        Assert.False(string.IsNullOrEmpty(PlayerPrefs.GetString("Token")));
        Assert.Equal(phone, PlayerPrefs.GetString("UserPhone"));
        Assert.Equal("设计师", PlayerPrefs.GetString("UserRole"));
    }

    [Fact]
    public void RegisterWithEveryRoleOffSignsInAsTheRoleSent()
    {
        string phone = NewPhone();
        Host.Start("login", DataPath);
        Do("click LoginController.OnRegisterNewUser");
        Do("type LoginController.registerPhoneField " + phone);
        Do("click LoginController.OnSendCodeResquest");
        // The code is read back from the backend for this phone, as if taken from the text
        // message.
        Do("type LoginController.registerCodeField " + Server.LastCode(phone));
        Do("click LoginController.OnVerifyCode");
        Do("type LoginController.newPasswordField pass");
        Do("type LoginController.newPasswordReField pass");
        // Only toggleDealer is switched off here, and the role saved is then "面料商".
        Do("click LoginController.toggleDealer off");
        Do("click LoginController.OnRegisterResetToServer");

        Assert.Contains(EngineHost.RootObjects, r => r.name == "SceneController");
        Assert.Equal("面料商", PlayerPrefs.GetString("UserRole"));
    }

    [Fact]
    public void LoginByEnterKeyOpensTheMainSceneAndAWrongPasswordShowsTheServerMessage()
    {
        string phone = NewPhone();
        Register(phone, "right");
        Host.Start("login", DataPath);
        Do("type LoginController.loginPhoneField " + phone);
        Do("type LoginController.loginPasswdField wrong");
        Do("click LoginController.OnLogin");
        Assert.Contains("密码错误", Screen());

        Do("type LoginController.loginPasswdField right");
        // The Return key sends the same login as the button, this time with the right password.
        Do("press Return");

        Assert.Contains(EngineHost.RootObjects, r => r.name == "SceneController");
        Assert.True(AppLocalData.userInfoData.LoginSuccessful);
        // The login state is kept both in memory and in PlayerPrefs as 1.
        Assert.Equal(1, PlayerPrefs.GetInt("LoginSuccessful"));
    }

    [Fact]
    public void RegisterChecksItsFieldsAndTheCode()
    {
        Host.Start("login", DataPath);
        Do("click LoginController.OnRegisterNewUser");
        Do("click LoginController.OnSendCodeResquest");
        Assert.Contains("手机号码是空的", Screen());
        Do("click LoginController.OnVerifyCode");
        Assert.Contains("手机号码或验证码是空的", Screen());

        string phone = NewPhone();
        Do("type LoginController.registerPhoneField " + phone);
        Do("click LoginController.OnSendCodeResquest");
        // Once a code is sent, the button shows a seconds countdown in the 50s instead of its
        // label. The 3000 frames that follow let it run out.
        Assert.Matches("5[0-9]秒", Screen());
        Assert.DoesNotContain("获取验证码", Screen());
        Do("frames 3000");
        Assert.Contains("获取验证码", Screen());
        // The code typed always differs from the real one. If LastCode is "000000" it types
        // "111111", and otherwise "000000".
        Do("type LoginController.registerCodeField " + (Server.LastCode(phone) == "000000" ? "111111" : "000000"));
        Do("click LoginController.OnVerifyCode");
        Assert.Contains("验证码错误", Screen());

        Do("type LoginController.registerCodeField " + Server.LastCode(phone));
        Do("click LoginController.OnVerifyCode");
        Do("type LoginController.newPasswordField a");
        Do("type LoginController.newPasswordReField b");
        Do("click LoginController.OnRegisterResetToServer");
        Assert.Contains("两次密码不一致", Screen());
        // The second field is matched to "a" first, and then both are cleared, so only the
        // empty-field check can fail.
        Do("type LoginController.newPasswordReField a");
        Do("type LoginController.newPasswordField ");
        Do("type LoginController.newPasswordReField ");
        Do("click LoginController.OnRegisterResetToServer");
        Assert.Contains("参数不能是空的", Screen());
    }

    [Fact]
    public void RoleTogglesRecolourTheirLabels()
    {
        Host.Start("login", DataPath);
        Do("click LoginController.OnRegisterNewUser");
        Do("click LoginController.toggleMerchants on");
        // Passing true recolours the labels. The chosen role's label turns white and the others do
        // not.
        Do("click LoginController.OnRoleToggleValueChange true");

        var labels = EngineHost.RootObjects.First(r => r.name == "LoginCanvas").GetComponentsInChildren<UnityEngine.UI.Text>(true);
        Assert.Equal(Color.white, labels.First(t => t.text == "品牌方").color);
        Assert.NotEqual(Color.white, labels.First(t => t.text == "设计师").color);
    }

    [Fact]
    public void ResetPasswordByCodeThenOnlyTheNewPasswordSignsIn()
    {
        string phone = NewPhone();
        Register(phone, "old");
        Host.Start("login", DataPath);
        Do("type LoginController.loginPhoneField " + phone);
        // No register phone is typed, so the code request uses the phone carried over from the
        // login field.
        Do("click LoginController.OnForgetPassword");
        Do("click LoginController.OnSendCodeResquest");
        Do("type LoginController.registerCodeField " + Server.LastCode(phone));
        Do("click LoginController.OnVerifyCode");
        Do("type LoginController.newPasswordField new");
        Do("type LoginController.newPasswordReField new");
        Do("click LoginController.OnRegisterResetToServer");
        Assert.Contains(EngineHost.RootObjects, r => r.name == "SceneController");

        // After the reset, the old password is refused with the server's wrong-password message.
        LogIn(phone, "old");
        Assert.Contains("密码错误", Screen());
    }

    [Fact]
    public void LanguageChoiceTranslatesTheScreenAndIsKept()
    {
        Host.Start("login", DataPath);

        // Index 1 selects English, which is saved as "en".
        Do("click LoginController.OnLanguageChange 1");
        Assert.Contains("[LoginCanvas] Log in", Screen());
        Do("click LoginController.OnLogin");
        Assert.Contains("Account and password cannot be empty", Screen());
        Assert.Equal("en", PlayerPrefs.GetString("currLanguage"));

        Do("click LoginController.OnLanguageChange 0");
        Assert.Contains("[LoginCanvas] 登录", Screen());

        Do("click LoginController.OnLanguageChange 2");
        // With no sign-in, the main scene falls back to login, which now shows the index-2
        // language.
        Host.Start("main", DataPath);
        Assert.Contains("Iniciar sesión", Screen());
        // The language is static, as in the app: put it back for the tests that follow.
        Do("click LoginController.OnLanguageChange 0");
    }
}
