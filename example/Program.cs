// The host's part: builds the scenes (there are no scene files), runs the player loop and feeds it
// the user's actions, one a line on standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Drives the app as text: Start builds a scene from Scenes, Do turns one action line into calls on
/// live components through reflection and then advances the engine, Screen prints what each drawn
/// canvas shows, and Main connects standard input and output to these.
/// </summary>
public static class Host
{
    // Each scene's root objects and components, in the same line form as the views in src/Resources.
    public static readonly Dictionary<string, string> Scenes = new Dictionary<string, string>
    {
        ["login"] = @"
AppLocalData : AppLocalData
ResourcesHelper : ResourcesHelper
LoginCanvas : Canvas, LoginController(sceneToLoad=main, MainLoginPanel=LoginCanvas/MainLoginPanel, RegisterPanel=LoginCanvas/RegisterPanel, RegisterPanelStep2=LoginCanvas/RegisterPanelStep2, errorPanel=LoginCanvas/ErrorPanel, errorText=LoginCanvas/ErrorPanel/Text, loginPhoneField=LoginCanvas/MainLoginPanel/Phone, loginPasswdField=LoginCanvas/MainLoginPanel/Password, registerPhoneField=LoginCanvas/RegisterPanel/Phone, registerCodeField=LoginCanvas/RegisterPanel/Code, sendCodeBttn=LoginCanvas/RegisterPanel/SendCode, sendCodeWaitingText=LoginCanvas/RegisterPanel/Waiting, toggleGroup=LoginCanvas/RegisterPanel/Roles, toggleDealer=LoginCanvas/RegisterPanel/Roles/Dealer, toggleDesigner=LoginCanvas/RegisterPanel/Roles/Designer, toggleBrandSide=LoginCanvas/RegisterPanel/Roles/BrandSide, toggleMerchants=LoginCanvas/RegisterPanel/Roles/Merchants, newPasswordField=LoginCanvas/RegisterPanelStep2/Password, newPasswordReField=LoginCanvas/RegisterPanelStep2/PasswordAgain, waitingCanvas=WaitingCanvas)
LoginCanvas/MainLoginPanel/Title : Text(text=登录)
LoginCanvas/MainLoginPanel/Phone : InputField
LoginCanvas/MainLoginPanel/Password : InputField
LoginCanvas/MainLoginPanel/Login : Button
LoginCanvas/MainLoginPanel/Login/Text : Text(text=登录)
LoginCanvas/MainLoginPanel/Register/Text : Text(text=注册)
LoginCanvas/MainLoginPanel/Forget/Text : Text(text=忘记密码)
LoginCanvas/RegisterPanel/Phone : InputField
LoginCanvas/RegisterPanel/Code : InputField
LoginCanvas/RegisterPanel/SendCode/Text : Text(text=获取验证码)
LoginCanvas/RegisterPanel/Waiting : Text
LoginCanvas/RegisterPanel/Next/Text : Text(text=下一步)
LoginCanvas/RegisterPanel/Roles : ToggleGroup
LoginCanvas/RegisterPanel/Roles/Dealer : Toggle(isOn=true)
LoginCanvas/RegisterPanel/Roles/Dealer/Text : Text(text=面料商)
LoginCanvas/RegisterPanel/Roles/Designer : Toggle
LoginCanvas/RegisterPanel/Roles/Designer/Text : Text(text=设计师)
LoginCanvas/RegisterPanel/Roles/BrandSide : Toggle
LoginCanvas/RegisterPanel/Roles/BrandSide/Text : Text(text=辅料商)
LoginCanvas/RegisterPanel/Roles/Merchants : Toggle
LoginCanvas/RegisterPanel/Roles/Merchants/Text : Text(text=品牌方)
LoginCanvas/RegisterPanelStep2/Password : InputField
LoginCanvas/RegisterPanelStep2/PasswordAgain : InputField
LoginCanvas/RegisterPanelStep2/Done/Text : Text(text=完成)
-LoginCanvas/ErrorPanel : Image
LoginCanvas/ErrorPanel/Text : Text
-WaitingCanvas : Canvas
",
        ["main"] = @"
AppLocalData : AppLocalData
ResourcesHelper : ResourcesHelper
UserLoginController : UserLoginController(loginScene=login)
Main Camera #MainCamera : Camera
ScreenShotCamera : Camera
Directional Light : Light
SceneController : SceneController(mainViewCanvas=MainViewCanvas, magazineViewCanvas=MagazineViewCanvas, clothRawImage=MainViewCanvas/ClothImage, restoreButton=MainViewCanvas/RestoreButton, screenShotCamera=ScreenShotCamera, magazineScreenShotCamera=ScreenShotCamera, mainLight=Directional Light)
ModelsManager : ModelsManager(modelPosition=ModelPosition, models=prefab=@Models/Dress;defaultTexture=textures/dress|prefab=@Models/Underwear;defaultTexture=textures/underwear)
ModelPosition : RotateOnTouch
Unimgpicker #Unimgpicker : Kakera.Unimgpicker
-MainViewCanvas : Canvas
-MainViewCanvas/ClothImage : RawImage, FingerCtrl
MainViewCanvas/RestoreButton : Button
MainViewCanvas/RestoreButton/Text : Text(text=恢复)
-MagazineViewCanvas : Canvas, MagazineViewController(newMagazineCanvas=MagazineViewCanvas/NewMagazine)
-MagazineViewCanvas/NewMagazine : MGScreenShotCtrl(magazineText=MagazineViewCanvas/NewMagazine/Title)
MagazineViewCanvas/NewMagazine/Title : Text
",
    };

    /// <summary>
    /// Shared by Do and Screen; Do clears it first, so the returned text covers one action only.
    /// </summary>
    static readonly StringBuilder output = new StringBuilder();
    /// <summary>
    /// Replaced by touch and emptied by Do and Start; the array itself is never changed in place,
    /// so an old reference such as touch's "down" keeps the earlier frame.
    /// </summary>
    static Touch[] fingers = new Touch[0]; // the fingers on the screen in the last frame

    /// <summary>
    /// Can be called again for a new run, since it resets the engine and the fingers before
    /// building.
    /// </summary>
    public static void Start(string scene, string persistentDataPath)
    {
        EngineHost.Reset(persistentDataPath);
        fingers = new Touch[0];
        // Scene changes asked for by name go through the same table; "login" names main as
        // sceneToLoad and "main" names login as loginScene, and a name not in Scenes throws
        // KeyNotFoundException.
        EngineHost.SceneBuilder = name => EngineHost.BuildScene(Scenes[name]);
        EngineHost.BuildScene(Scenes[scene]);
        // Called after building, so the scene's start-up work is run before Main prints the first
        // screen.
        EngineHost.RunUntilIdle();
    }

    static bool Shown(Transform t)
    {
        // The object and every ancestor must be active themselves, because an inactive parent
        // hides its children; a null transform gives true.
        for (; t != null; t = t.parent)
            if (!t.gameObject.activeSelf) return false;
        return true;
    }

    static IEnumerable<T> Live<T>() where T : Component
    {
        // GetComponentsInChildren(true) also returns inactive components, and Shown then keeps
        // only those on visible objects, in root order and then hierarchy order.
        return EngineHost.RootObjects.SelectMany(r => r.GetComponentsInChildren<T>(true)).Where(c => Shown(c.transform));
    }

    // "Type.member" (or "Type#n.member", the n-th on screen): a live component of that type and
    // one of its fields or methods.
    static object Member(string target, out MemberInfo member)
    {
        // The last dot splits type from member, so a full name works: "Kakera.Unimgpicker.Show"
        // gives type "Kakera.Unimgpicker" and member "Show"; a target with no dot makes dot -1,
        // Substring throws, and Do prints the error.
        int dot = target.LastIndexOf('.');
        string type = target.Substring(0, dot), name = target.Substring(dot + 1);
        int hash = type.IndexOf('#');
        // -1 means no "#n" was given; "LoginController#1" gives 1, the second match counted from
        // 0.
        int index = hash < 0 ? -1 : int.Parse(type.Substring(hash + 1));
        if (hash >= 0) type = type.Substring(0, hash);
        // Compares the runtime type's own names, so a base class name does not match a derived
        // component.
        var owners = Live<MonoBehaviour>().Where(c => c.GetType().Name == type || c.GetType().FullName == type).ToList();
        // Without "#n" the last shown match is used; an index past the end gives null and the "no
        // ... on screen" error.
        Component owner = index < 0 ? owners.LastOrDefault() : owners.ElementAtOrDefault(index);
        if (owner == null) throw new Exception("no " + type + " on screen");
        const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        member = owner.GetType().GetMember(name, all).FirstOrDefault();
        // GetMember with NonPublic on a derived type does not return private members of its base
        // classes, so those are found only by walking BaseType here.
        for (Type t = owner.GetType().BaseType; member == null && t != null; t = t.BaseType)
            member = t.GetMember(name, all).FirstOrDefault();
        if (member == null) throw new Exception(type + " has no " + name);
        return owner;
    }

    static object Convert(string value, Type type)
    {
        // Only "true", "on" and "1" give true, case-sensitive; any other text is false, never an
        // error.
        if (type == typeof(bool)) return value == "true" || value == "on" || value == "1";
        if (type.IsEnum) return Enum.Parse(type, value);
        // The invariant culture makes "1.5" read with a dot whatever the machine's culture.
        return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    // "x,y": a point on the screen, in pixels.
    static Vector2 Point(string xy)
    {
        // Needs exactly "x,y": "120,40" gives (120, 40), and a word without a comma throws at
        // p[1].
        string[] p = xy.Split(',');
        return new Vector2((float)Convert(p[0], typeof(float)), (float)Convert(p[1], typeof(float)));
    }

    // The listeners added to an event (the stand-in keeps them in a private list).
    static int Listeners(UnityEvent e)
    {
        // Reads UnityEvent's private field "calls"; if there is none, or it is not an ICollection,
        // the count is 1, so tap treats the button as having a handler.
        return (typeof(UnityEvent).GetField("calls", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(e) as System.Collections.ICollection)?.Count ?? 1;
    }

    // One user action; returns what it printed.
    public static string Do(string line)
    {
        output.Clear();
        // At most three words: the action, the target and the rest kept whole, so "type X.field
        // hello world" gives arg "hello world".
        string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        // A blank line prints nothing and runs no frame.
        if (words.Length == 0) return "";
        string arg = words.Length > 1 ? string.Join(" ", words.Skip(2)) : "";
        // The fingers stay down from one touch to the next; any other action but screen lifts them first.
        if (fingers.Length > 0 && words[0] != "touch" && words[0] != "screen")
        {
            // The next touch then finds no earlier finger and begins anew; one frame runs before
            // the action so that frame has no fingers in Host's record.
            fingers = new Touch[0];
            EngineHost.RunFrames(1);
        }
        try
        {
            switch (words[0])
            {
                case "type":
                {
                    // The member must be a field holding a Text or an InputField; a method name or
                    // another field type throws an InvalidCastException, printed as an error line.
                    object owner = Member(words[1], out MemberInfo field);
                    object input = ((FieldInfo)field).GetValue(owner);
                    if (input is Text label) label.text = arg;
                    else ((InputField)input).text = arg;
                    break;
                }
                case "click":
                {
                    object owner = Member(words[1], out MemberInfo member);
                    // A method gets no argument if it has none, else only arg as its first: "click
                    // MemberCanvasController.OnBuy 2" calls OnBuy(2); with two or more parameters
                    // Invoke throws.
                    if (member is MethodInfo method)
                    {
                        ParameterInfo[] ps = method.GetParameters();
                        // A component argument is named by a field of the same component.
                        object value = ps.Length == 0 ? null : typeof(Component).IsAssignableFrom(ps[0].ParameterType)
                            ? owner.GetType().GetField(arg, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner)
                            : Convert(arg, ps[0].ParameterType);
                        method.Invoke(owner, ps.Length == 0 ? null : new[] { value });
                    }
                    else
                    {
                        object value = ((FieldInfo)member).GetValue(owner);
                        // An empty arg means on; no check of the control's interactable or shown
                        // state is made here, unlike tap's search.
                        if (value is Toggle toggle) toggle.isOn = Convert(arg == "" ? "on" : arg, typeof(bool)).Equals(true);
                        else if (value is Dropdown dropdown) dropdown.value = int.Parse(arg);
                        else if (value is Button button) button.onClick.Invoke();
                        else if (value is Component c) c.GetComponent<Button>().onClick.Invoke();
                        else ((GameObject)value).GetComponent<Button>().onClick.Invoke();
                    }
                    break;
                }
                case "tap":
                {
                    // The n-th button on screen whose object or label has that name; else the n-th shown
                    // object of that name with an EventTrigger (a part of the 3D model) gets the click.
                    string[] parts = line.Trim().Substring(4).Split('#');
                    string name = parts[0].Trim();
                    int index = parts.Length > 1 ? int.Parse(parts[1]) : 0;
                    // Only buttons under a root that carries a Canvas count; a label match looks
                    // at all child Texts, hidden ones included, of buttons that are themselves
                    // shown.
                    Button button = Live<Button>().Where(b => IsCanvas(Root(b.transform))).Where(b => b.name == name || b.GetComponentsInChildren<Text>(true).Any(t => t.text == name)).ElementAtOrDefault(index);
                    // Searched only when no button matched; the index then counts shown
                    // EventTriggers of that name.
                    EventTrigger part = button != null ? null : Live<EventTrigger>().Where(t => t.name == name).ElementAtOrDefault(index);
                    if (button == null && part == null) throw new Exception("no button " + name + " on screen");
                    // A button with no listeners is an error rather than a silent click.
                    if (button != null && Listeners(button.onClick) == 0) throw new Exception("button " + name + " has no handler");
                    if (button != null) button.onClick.Invoke();
                    else foreach (var entry in part.triggers.Where(e => e.eventID == EventTriggerType.PointerClick).ToList())
                        entry.callback.Invoke(new PointerEventData(EventSystem.current));
                    break;
                }
                case "touch":
                {
                    // One or two fingers for one frame, "x,y[:phase[:dx,dy]]". A finger that was down in
                    // the frame before (the last action was a touch) moves, else it begins; the delta is
                    // the move from there.
                    Touch[] down = fingers;
                    // Each word after "touch" is one finger and its place gives fingerId; after
                    // "touch 100,100", "touch 130,90" makes finger 0 Moved with delta (30,-10),
                    // and "touch 130,90:Ended" then keeps delta (0,0) while forcing the phase.
                    fingers = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select((w, i) =>
                    {
                        string[] p = w.Split(':');
                        // A finger whose last phase was Ended or Canceled counts as up, so it
                        // begins again at Began with zero delta.
                        bool was = i < down.Length && down[i].phase != TouchPhase.Ended && down[i].phase != TouchPhase.Canceled;
                        Vector2 at = Point(p[0]);
                        return new Touch
                        {
                            fingerId = i, position = at,
                            phase = p.Length > 1 ? (TouchPhase)Convert(p[1], typeof(TouchPhase)) : was ? TouchPhase.Moved : TouchPhase.Began,
                            deltaPosition = p.Length > 2 ? Point(p[2]) : was ? at - down[i].position : new Vector2(0, 0),
                        };
                    }).ToArray();
                    EngineHost.SetTouches(fingers);
                    EngineHost.RunFrames(1);
                    // A touch runs exactly one frame and prints nothing; the fingers stay set
                    // until a later non-touch, non-screen action.
                    return "";
                }
                case "drag":
                {
                    // Begin at the first point, a drag to each next one and the end at the last, as the
                    // event system sends them to the component.
                    object owner = Member(words[1] + ".OnDrag", out MemberInfo _);
                    // Each word is one point, with only position set: "drag FingerCtrl 0,0 10,0
                    // 20,0" sends begin at (0,0), drags at (10,0) and (20,0) and the end at
                    // (20,0); with no points at[0] throws.
                    var at = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => new PointerEventData(EventSystem.current) { position = Point(p) }).ToList();
                    (owner as IBeginDragHandler)?.OnBeginDrag(at[0]);
                    foreach (var e in at.Skip(1)) (owner as IDragHandler)?.OnDrag(e);
                    (owner as IEndDragHandler)?.OnEndDrag(at.Last());
                    break;
                }
                case "press":
                    // Enum.Parse is case-sensitive here, so the name must match a KeyCode member,
                    // such as "press Escape".
                    EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                    break;
                case "frames":
                    // Runs that many frames only and prints nothing; RunUntilIdle below is
                    // skipped.
                    EngineHost.RunFrames(int.Parse(words[1]));
                    return "";
                case "screen":
                    // Looking runs no frame, so "screen" changes nothing.
                    Screen();
                    return output.ToString();
                case "quit":
                    // Ends the process at once with code 0, before any frame or output.
                    Environment.Exit(0);
                    break;
                default:
                    // Prints and returns at once, with no frame run.
                    output.AppendLine("unknown action: " + words[0]);
                    return output.ToString();
            }
        }
        catch (Exception e)
        {
            // Reflection wraps an exception thrown inside an invoked method in
            // TargetInvocationException; the inner message names the script's own failure.
            output.AppendLine("error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException.Message : e.Message));
        }
        // Runs after each action that gets here, failed ones included: one frame, then
        // RunUntilIdle.
        EngineHost.RunFrames(1);
        EngineHost.RunUntilIdle();
        // Only error lines reach this text; what scripts write goes to the console, which Main
        // sends to standard error.
        return output.ToString();
    }

    static GameObject Root(Transform t)
    {
        while (t.parent != null) t = t.parent;
        // t must not be null; the result is the top object of its hierarchy.
        return t.gameObject;
    }

    // Only what sits on a canvas is drawn.
    static bool IsCanvas(GameObject root)
    {
        // True only when the root itself carries a Canvas; c.gameObject == root leaves out
        // canvases on children.
        return root.GetComponentsInChildren<Canvas>(true).Any(c => c.gameObject == root);
    }

    // What a person would read: each open canvas with the texts shown on it.
    static void Screen()
    {
        // One line a drawn root in root order; inactive roots are left out.
        foreach (GameObject root in EngineHost.RootObjects.Where(r => r.activeSelf && IsCanvas(r)))
        {
            var texts = new List<string>();
            // Inactive children are gathered and then dropped by Shown, so texts under a hidden
            // panel do not print.
            foreach (Component c in root.GetComponentsInChildren<Component>(true).Where(c => Shown(c.transform)))
            {
                if (c is Text text && !string.IsNullOrEmpty(text.text)) texts.Add(text.text);
                // Empty texts are skipped, and typed input is wrapped in <> to tell it from
                // labels: "[LoginCanvas] Login | <abc>".
                if (c is InputField input && !string.IsNullOrEmpty(input.text)) texts.Add("<" + input.text + ">");
            }
            output.AppendLine("[" + root.name + "] " + string.Join(" | ", texts));
        }
    }

    public static int Main(string[] args)
    {
        // Arguments: a scene name, "main" by default, and a data folder, a garment-app folder in
        // the temp directory by default.
        string scene = args.Length > 0 ? args[0] : "main";
        string data = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "garment-app");
        // Engine logging is quiet unless APP_LOG is set, to any value.
        EngineHost.Quiet = Environment.GetEnvironmentVariable("APP_LOG") == null;
        // What the scripts write to the console is log, not screen.
        TextWriter screen = Console.Out;
        // screen keeps the first standard output; after SetOut, console writes go to standard
        // error, so only Do's returned text reaches standard output.
        Console.SetOut(Console.Error);
        Start(scene, data);
        // The first screen is printed before any input is read.
        screen.Write(Do("screen"));
        string line;
        // Stops at end of input or when EngineHost reports a quit; the output of an action that
        // causes a quit is not written.
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string printed = Do(line);
            if (EngineHost.QuitRequested) break;
            screen.Write(printed);
        }
        return 0;
    }
}
