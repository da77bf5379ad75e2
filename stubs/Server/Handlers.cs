// Stand-in for the app's backend server (not the real server): state and the handlers of each path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BackendStandIn;

namespace BackendStandIn
{
    public class User
    {
        public int id, howManyTimes;
        public string phone, password, nickname = "", identity = "", headPhoto = "", expirationTime = "0", downloadTheChannels = "", userFrom = "";
    }

    public class FabricMenu { public int id, isDef, newId, status = 1, userId; public string typeName; }

    public class MyFabric
    {
        public int id, userId, flowerTyoe, sizeWidth, sizeHeight, myStatus, status = 1;
        public string preview, createTime;
    }

    public class Template
    {
        public int id, genre2, userType = 1, width = 200, height = 300;
        public double price;
        public string templateName, shape = "shirt";
        [JsonIgnore] public int bgFile, clotheFile, thumbFile;
    }

    public class MemberPrice { public int id, month; public string title; public double price; }

    public class Order
    {
        public int id, userId, modeOfPayment, whetherPayment;
        public List<int> templateIds = new List<int>();
        public double price;
        public string createTime, paymentTime = "", orderReference;
    }

    public class Purchase
    {
        public int id, userId, month, whetherPayment;
        public double price;
        public string orderReference;
    }

    public class StoredFile { public byte[] Data; public string Ext; }

    public class ServerData
    {
        public List<JObject> categories = new List<JObject>();
        public List<Template> templates = new List<Template>();
        public List<MemberPrice> memberPrices = new List<MemberPrice>();
    }
}

public partial class BackendServer
{
    ServerData data;
    readonly Dictionary<string, Func<Request, object>> routes = new Dictionary<string, Func<Request, object>>(StringComparer.OrdinalIgnoreCase);
    readonly HashSet<string> accountPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "/appuser/login", "/appuser/register", "/appuser/resetPassByCode", "/userverify/send", "/userverify/check" };
    readonly Dictionary<string, string> codes = new Dictionary<string, string>();
    readonly Dictionary<string, User> tokens = new Dictionary<string, User>();
    readonly List<User> users = new List<User>();
    readonly List<FabricMenu> menus = new List<FabricMenu>();
    readonly List<MyFabric> fabrics = new List<MyFabric>();
    readonly List<Order> orders = new List<Order>();
    readonly List<Purchase> purchases = new List<Purchase>();
    readonly Dictionary<int, StoredFile> files = new Dictionary<int, StoredFile>();
    readonly Random random = new Random();
    int nextId = 1000;

    public List<Dictionary<string, string>> Feedbacks { get; } = new List<Dictionary<string, string>>();

    public string LastCode(string phone) { lock (gate) return codes.TryGetValue(phone, out var c) ? c : null; }
    public int LastOrderId { get { lock (gate) return orders.Last().id; } }
    public int LastPurchaseId { get { lock (gate) return purchases.Last().id; } }

    public void MarkOrderPaid(int orderId)
    {
        lock (gate)
        {
            var o = orders.First(x => x.id == orderId);
            o.whetherPayment = 1;
            o.paymentTime = Now();
        }
    }

    public void MarkMembershipPaid(int purchaseId)
    {
        lock (gate)
        {
            var p = purchases.First(x => x.id == purchaseId);
            if (p.whetherPayment == 1) return;
            p.whetherPayment = 1;
            var u = users.First(x => x.id == p.userId);
            var start = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(u.expirationTime));
            if (start < DateTimeOffset.UtcNow) start = DateTimeOffset.UtcNow;
            u.expirationTime = start.AddMonths(p.month).ToUnixTimeMilliseconds().ToString();
            u.howManyTimes++;
        }
    }

    public byte[] GetFile(string url)
    {
        lock (gate) return files.TryGetValue(FileId(url), out var f) ? f.Data : null;
    }

    void LoadData(string path)
    {
        data = JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(path));
        foreach (var t in data.templates) MakeTemplateImages(t);

        routes["/userverify/send"] = SendCode;
        routes["/userverify/check"] = r => CodeOk(r) ? Ok(null) : Fail("验证码错误");
        routes["/appuser/register"] = Register;
        routes["/appuser/resetPassByCode"] = ResetPassword;
        routes["/appuser/login"] = Login;
        routes["/appuser/appUpdate"] = r => Need(r) ?? UpdateUser(r);
        routes["/file/upload"] = Upload;
        routes["/feedBack/save"] = SaveFeedback;
        routes["/config/info"] = r => r["id"] == "14"
            ? Ok(new { json1 = new JObject { ["category"] = new JArray(data.categories) }.ToString(Formatting.None), json2 = "", var1 = "", var2 = "" })
            : Fail("配置不存在");
        routes["/app3dFlowerMyUploadType/list"] = r => Need(r) ?? Ok(UserMenus(r.User));
        routes["/app3dFlowerMyUploadType/save"] = r => Need(r) ?? SaveMenu(r);
        routes["/app3dFlowerMyUploadType/update"] = r => Need(r) ?? UpdateMenu(r);
        routes["/app3dFlowerMyUploadType/delete"] = r => Need(r) ?? DeleteMenu(r);
        routes["/app3dFlowerMyUpload/list"] = r => Need(r) ?? ListFabrics(r);
        routes["/app3dFlowerMyUpload/save"] = r => Need(r) ?? SaveFabric(r);
        routes["/app3dFlowerMyUpload/update"] = r => Need(r) ?? UpdateFabric(r);
        routes["/template2d/list"] = r => Ok(Paged(r, data.templates.Where(t => string.IsNullOrEmpty(r["genre2"]) || t.genre2 == Int(r["genre2"])).Select(t => TemplateJson(r, t)).ToList()));
        routes["/template2d/compose"] = Compose;
        routes["/app3dTheMemberPriceSyrevik/list"] = r => Ok(data.memberPrices);
        routes["/appPurchaseTimeSyrevik/save"] = r => Need(r) ?? BuyMembership(r);
        routes["/appPurchaseTimeSyrevik/info"] = r => Need(r) ?? MembershipInfo(r);
        routes["/template2dIndentMain/create"] = r => Need(r) ?? CreateOrder(r);
        routes["/template2dIndentMain/payment"] = r => Need(r) ?? PayOrder(r);
        routes["/template2dIndentMain/info"] = r => Need(r) ?? OrderInfo(r);
    }

    static object Reply(int status, string msg, object result) =>
        new { status, msg, e_msg = "", action = "", result };
    static object Ok(object result) => Reply(0, "", result);
    static object Fail(string msg) => Reply(1, msg, null);
    static int Int(string s) => int.TryParse(s, out var v) ? v : 0;
    static float Float(string s) => float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0f;
    static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    int NewId() => ++nextId;

    // A non-empty unknown token is refused everywhere but on the login screen's calls.
    object Authorize(Request r)
    {
        if (accountPaths.Contains(r.Path)) return null;
        var token = r["token"];
        if (string.IsNullOrEmpty(token)) return null;
        if (!tokens.TryGetValue(token, out r.User)) return Reply(-95, "登录已失效，请重新登录", null);
        return null;
    }

    static object Need(Request r) => r.User == null ? Reply(-95, "请先登录", null) : null;

    object SendCode(Request r)
    {
        var phone = r["phone"];
        if (string.IsNullOrEmpty(phone)) return Fail("手机号不能为空");
        var code = random.Next(0, 1000000).ToString("D6");
        codes[phone] = code;
        Console.WriteLine("code for " + phone + ": " + code);
        return Ok(null);
    }

    bool CodeOk(Request r) => !string.IsNullOrEmpty(r["phone"]) && codes.TryGetValue(r["phone"], out var c) && c == r["code"];

    object Register(Request r)
    {
        if (string.IsNullOrEmpty(r["phone"]) || string.IsNullOrEmpty(r["password"])) return Fail("手机号和密码不能为空");
        if (users.Any(u => u.phone == r["phone"])) return Fail("手机号已注册");
        if (!CodeOk(r)) return Fail("验证码错误");
        var user = new User
        {
            id = NewId(), phone = r["phone"], password = r["password"], identity = r["identity"] ?? "",
            downloadTheChannels = r["downloadTheChannels"] ?? "", userFrom = r["userFrom"] ?? ""
        };
        users.Add(user);
        // Each user's default fabric category has id 0: fabrics saved without one go there, and the app keeps it undeletable.
        menus.Add(new FabricMenu { id = 0, isDef = 1, userId = user.id, typeName = "默认" });
        return Ok(null);
    }

    object ResetPassword(Request r)
    {
        var user = users.FirstOrDefault(u => u.phone == r["phone"]);
        if (user == null) return Fail("手机号未注册");
        if (!CodeOk(r)) return Fail("验证码错误");
        if (string.IsNullOrEmpty(r["password"])) return Fail("密码不能为空");
        user.password = r["password"];
        return Ok(null);
    }

    object Login(Request r)
    {
        var user = users.FirstOrDefault(u => u.phone == r["phone"]);
        if (user == null) return Fail("手机号未注册");
        if (user.password != r["password"]) return Fail("密码错误");
        var token = Guid.NewGuid().ToString("N");
        tokens[token] = user;
        return Ok(new { token, user = UserJson(user) });
    }

    object UpdateUser(Request r)
    {
        if (!string.IsNullOrEmpty(r["nickname"])) r.User.nickname = r["nickname"];
        if (!string.IsNullOrEmpty(r["headPhoto"])) r.User.headPhoto = r["headPhoto"];
        return Ok(new { token = r["token"], user = UserJson(r.User) });
    }

    static object UserJson(User u) => new
    {
        u.id, u.phone, u.nickname, u.identity, u.headPhoto, u.howManyTimes, u.expirationTime,
        u.downloadTheChannels, loginName = u.phone, sex = "", email = "", status = 1
    };

    object SaveFeedback(Request r)
    {
        var entry = r.Form.AllKeys.Where(k => k != null).ToDictionary(k => k, k => r.Form[k]);
        if (r.User != null) entry["userId"] = r.User.id.ToString();
        Feedbacks.Add(entry);
        return Ok(null);
    }

    // Files -------------------------------------------------------------------------------------

    int StoreFile(byte[] bytes, string fileName)
    {
        string ext = bytes.Length > 3 && bytes[0] == 0x89 && bytes[1] == 'P' ? "png"
            : bytes.Length > 2 && bytes[0] == 0xFF && bytes[1] == 0xD8 ? "jpg"
            : bytes.Length > 3 && bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F' ? "gif"
            : Path.GetExtension(fileName ?? "").TrimStart('.').ToLowerInvariant();
        int id = NewId();
        files[id] = new StoredFile { Data = bytes, Ext = ext == "" ? "bin" : ext };
        return id;
    }

    string FileUrl(Request r, int id) => "http://" + r.Host + "/files/" + id + "." + files[id].Ext;

    static int FileId(string url)
    {
        var m = Regex.Match(url ?? "", @"/files/(\d+)");
        return m.Success ? int.Parse(m.Groups[1].Value) : -1;
    }

    object Upload(Request r)
    {
        if (!r.Files.TryGetValue("file", out var f) || f.Data.Length == 0) return Fail("没有上传文件");
        return Ok(FileUrl(r, StoreFile(f.Data, f.FileName)));
    }

    // GET /files/<id>.<ext>; a query such as ?x-oss-process=... is ignored. Returns false when
    // the path is not a file path.
    bool ServeFile(Request r, out byte[] bytes, out string type)
    {
        bytes = null; type = null;
        if (!r.Path.StartsWith("/files/", StringComparison.OrdinalIgnoreCase)) return false;
        if (files.TryGetValue(FileId(r.Path), out var f))
        {
            bytes = f.Data;
            type = f.Ext == "png" ? "image/png" : f.Ext == "jpg" ? "image/jpeg" : f.Ext == "gif" ? "image/gif" : "application/octet-stream";
        }
        return true;
    }

    // Fabric library ----------------------------------------------------------------------------

    List<FabricMenu> UserMenus(User u) => menus.Where(m => m.userId == u.id && m.status >= 0).ToList();

    object SaveMenu(Request r)
    {
        var name = r["typeName"];
        if (string.IsNullOrEmpty(name)) return Fail("请填写类别名");
        if (UserMenus(r.User).Any(m => m.typeName == name)) return Fail("类别已存在");
        var menu = new FabricMenu { id = NewId(), userId = r.User.id, typeName = name };
        menus.Add(menu);
        return Ok(menu);
    }

    object UpdateMenu(Request r)
    {
        var menu = UserMenus(r.User).FirstOrDefault(m => m.id == Int(r["id"]));
        if (menu == null) return Fail("类别不存在");
        if (string.IsNullOrEmpty(r["typeName"])) return Fail("请填写类别名");
        if (UserMenus(r.User).Any(m => m.typeName == r["typeName"] && m != menu)) return Fail("类别已存在");
        menu.typeName = r["typeName"];
        return Ok(menu);
    }

    object DeleteMenu(Request r)
    {
        var menu = UserMenus(r.User).FirstOrDefault(m => m.id == Int(r["id"]));
        if (menu == null) return Fail("类别不存在");
        menu.status = -1;
        return Ok(menu);
    }

    object ListFabrics(Request r)
    {
        var list = fabrics.Where(f => f.userId == r.User.id && f.status != -10
            && (string.IsNullOrEmpty(r["flowerTyoe"]) || f.flowerTyoe == Int(r["flowerTyoe"])))
            .OrderByDescending(f => f.id).ToList();
        return Ok(Paged(r, list));
    }

    object SaveFabric(Request r)
    {
        if (string.IsNullOrEmpty(r["preview"])) return Fail("请上传面料图片");
        var f = new MyFabric
        {
            id = NewId(), userId = r.User.id, flowerTyoe = Int(r["flowerTyoe"]), preview = r["preview"],
            sizeWidth = Int(r["sizeWidth"]), sizeHeight = Int(r["sizeHeight"]), myStatus = Int(r["myStatus"]), createTime = Now()
        };
        fabrics.Add(f);
        return Ok(f);
    }

    // The caller reads a string result; none is sent.
    object UpdateFabric(Request r)
    {
        var f = fabrics.FirstOrDefault(x => x.id == Int(r["id"]) && x.userId == r.User.id && x.status != -10);
        if (f == null) return Fail("面料不存在");
        if (!string.IsNullOrEmpty(r["status"])) f.status = Int(r["status"]);
        if (!string.IsNullOrEmpty(r["flowerTyoe"])) f.flowerTyoe = Int(r["flowerTyoe"]);
        return Ok(null);
    }

    // {hasPreviousPage, hasNextPage, pages, pageNum, pageSize, total, list}
    static object Paged<T>(Request r, List<T> all)
    {
        int page = Math.Max(1, Int(r["page"])), size = Int(r["pageSize"]) > 0 ? Int(r["pageSize"]) : 10;
        int pages = (all.Count + size - 1) / size;
        return new
        {
            hasPreviousPage = page > 1, hasNextPage = page < pages, pages, pageNum = page, pageSize = size,
            total = all.Count, list = all.Skip((page - 1) * size).Take(size).ToList()
        };
    }

    // Templates and orders ----------------------------------------------------------------------

    bool Owns(User u, Template t) => u != null && orders.Any(o => o.userId == u.id && o.whetherPayment == 1 && o.templateIds.Contains(t.id));

    object TemplateJson(Request r, Template t) => new
    {
        t.id, t.templateName, genrel1 = 0, genrel2 = t.genre2, status = 1, newId = 0, createTime = "",
        thumbnail = FileUrl(r, t.thumbFile), clotheImage = FileUrl(r, t.clotheFile), clotheThumbnail = FileUrl(r, t.clotheFile),
        backgroudImage = FileUrl(r, t.bgFile), t.width, t.height, t.userType, have = Owns(r.User, t), t.price
    };

    object Compose(Request r)
    {
        var t = data.templates.FirstOrDefault(x => x.id == Int(r["templateId"]));
        if (t == null) return Fail("模板不存在");
        if (!files.TryGetValue(FileId(r["imageUrl"]), out var fabric)) return Fail("面料图片不存在");
        byte[] png;
        try { png = ComposeImage(t, fabric.Data, Float(r["ratio"]), Float(r["rotateX"]), Float(r["rotateY"])); }
        catch (Exception) { return Fail("面料图片无法读取"); }
        return Ok(FileUrl(r, StoreFile(png, "compose.png")));
    }

    object CreateOrder(Request r)
    {
        var ids = Regex.Matches(r["ids"] ?? "", @"\d+").Cast<Match>().Select(m => int.Parse(m.Value)).ToList();
        var chosen = data.templates.Where(t => ids.Contains(t.id)).ToList();
        if (ids.Count == 0 || chosen.Count != ids.Distinct().Count()) return Fail("模板不存在");
        var o = new Order { id = NewId(), userId = r.User.id, templateIds = ids, price = chosen.Sum(t => t.price), createTime = Now() };
        o.orderReference = "T" + DateTime.Now.ToString("yyyyMMddHHmmss") + o.id;
        orders.Add(o);
        return Ok(OrderJson(r, o));
    }

    Order FindOrder(Request r) => orders.FirstOrDefault(o => o.id == Int(r["id"]) && o.userId == r.User.id);

    object PayOrder(Request r)
    {
        var o = FindOrder(r);
        if (o == null) return Fail("订单不存在");
        if (o.whetherPayment == 1) return Fail("订单已支付");
        o.modeOfPayment = Int(r["modeOfPayment"]);
        return Ok(PayInfo(o.id, o.orderReference, o.price));
    }

    object OrderInfo(Request r)
    {
        var o = FindOrder(r);
        return o == null ? Fail("订单不存在") : Ok(OrderJson(r, o));
    }

    object OrderJson(Request r, Order o)
    {
        var first = data.templates.FirstOrDefault(t => o.templateIds.Contains(t.id));
        return new
        {
            o.id, o.userId, o.createTime, o.modeOfPayment, newId = 0, o.orderReference, o.paymentTime,
            picture = first == null ? "" : FileUrl(r, first.thumbFile), o.price, remark = "", status = 1,
            theAmountActuallyPaid = o.whetherPayment == 1 ? o.price : 0, o.whetherPayment
        };
    }

    // The order strings a payment SDK would take; nothing is ever paid through them.
    object PayInfo(int id, string reference, double price)
    {
        var nonce = Guid.NewGuid().ToString("N");
        return new
        {
            id,
            aliPay = "app_id=stand-in&method=alipay.trade.app.pay&out_trade_no=" + reference + "&total_amount=" + price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "&sign=stand-in",
            wxPay = new
            {
                appid = "wx-stand-in", partnerid = "stand-in", prepayid = "wx" + reference, noncestr = nonce.Substring(0, 16),
                timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(), sign = nonce.ToUpperInvariant(), package = "Sign=WXPay"
            }
        };
    }

    object BuyMembership(Request r)
    {
        var price = data.memberPrices.FirstOrDefault(p => p.id == Int(r["id"]));
        if (price == null) return Fail("价格不存在");
        var p = new Purchase { id = NewId(), userId = r.User.id, month = price.month, price = price.price };
        p.orderReference = "M" + DateTime.Now.ToString("yyyyMMddHHmmss") + p.id;
        purchases.Add(p);
        return Ok(PayInfo(p.id, p.orderReference, p.price));
    }

    object MembershipInfo(Request r)
    {
        var p = purchases.FirstOrDefault(x => x.id == Int(r["id"]) && x.userId == r.User.id);
        if (p == null) return Fail("订单不存在");
        return Ok(new { p.whetherPayment, r.User.expirationTime, r.User.howManyTimes });
    }
}
