// Stand-in for the game's server: an in-memory HttpListener on 127.0.0.1 answering the routes the scripts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public class Account
	{
		public string Firstname, Middlename, Lastname, Gender, Email, Mobile, Birthday, Address, Region;
		public string Kmid, PendingMobile, SessionKey;
		public bool Active;
		public int Level = 1, Coupons, Entries, Lives = 7;
		public int[] WatchedVideos = new int[5];
		public Dictionary<string, int> Powerups = new Dictionary<string, int> { { "PU01", 0 }, { "PU02", 0 }, { "PU03", 0 } };
		public List<string> Avatars = new List<string>();
	}

	// A power-up or an avatar as the store lists it; Value is its price in coupons.
	public class Item
	{
		public string Code, Name;
		public int Value;
		public Item(string code, string name, int value) { Code = code; Name = name; Value = value; }
	}

	// A KM code: percent off and the last day it can be used ("yyyy-MM-dd").
	public class KmCode
	{
		public int Discount;
		public string ValidOn;
		public KmCode(int discount, string validOn) { Discount = discount; ValidOn = validOn; }
	}

	public class Server : IDisposable
	{
		// ButtonOnClick's literals; every script encrypts its entries with these.
		public const string ENCRYPTION_KEY = "YOUR_32_CHARACTER_ENCRYPTION_KEY";
		public const string INITIALIZATION_VECTOR = "YOUR_32_CHARACTER_INIT_VECTOR_IV";
		public const string VersionPath = "TVC/version.json";
		public const string PackPath = "TVC/TVC.zip";
		// A friend's picture (GET <id>/picture): missing art is a blank 1x1 PNG.
		static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

		// Seedable state; all of it may be changed by the host before or between requests.
		public Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, string> Configs = new Dictionary<string, string> { { "android_latest_version", "1" } };
		public List<Dictionary<string, object>> Notifications;
		public List<Dictionary<string, object>> Sponsors = new List<Dictionary<string, object>>();
		public List<Dictionary<string, object>> Objectives = new List<Dictionary<string, object>>();
		public List<Item> Powerups = new List<Item> { new Item("PU01", "Multiplier", 100), new Item("PU02", "Flying", 150), new Item("PU03", "Revive", 200) };
		public List<Item> Avatars = new List<Item> { new Item("AV01", "Tobz", 0), new Item("AV02", "Super Tobz", 150) };
		public Dictionary<string, KmCode> KmCodes = new Dictionary<string, KmCode>();
		public int VideoPackVersion = 1;
		public List<string> VideoTitles = new List<string> { "del.mp4", "zonrox.mp4", "aji.mp4", "sting.mp4" };

		readonly HttpListener listener = new HttpListener();
		readonly HashSet<string> tokens = new HashSet<string>();
		readonly Random random = new Random();
		public string BaseUrl { get; private set; }

		public Server()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			BaseUrl = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(BaseUrl);

			string[] names = { "del", "zonrox", "aji", "sting" };
			for (int i = 0; i < names.Length; i++)
				Sponsors.Add(new Dictionary<string, object> { { "code", 701 + i }, { "name", names[i] } });
			Notifications = new List<Dictionary<string, object>> {
				Notification("Call to Action 3:", "It's the last week of the promo! Submit your entries now.", DateTime.Now.AddDays(30)),
				Notification("End of Promo:", "The promo has ended. Thank you for playing!", DateTime.Now.AddDays(37)),
				Notification("Announcement of Winners (8:00 PM)", "You can now view this week's list of winners!", DateTime.Now.AddDays(7))
			};
		}

		public static Dictionary<string, object> Notification(string name, string content, DateTime publishOn)
		{
			return new Dictionary<string, object> {
				{ "name", name }, { "content", content },
				{ "publish_on", publishOn.ToString("yyyy-MM-dd HH:mm:ss") },
				{ "modified_on", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
			};
		}

		public void Start()
		{
			listener.Start();
			Thread loop = new Thread(() => {
				while (listener.IsListening) {
					HttpListenerContext context;
					try { context = listener.GetContext(); } catch { return; }
					ThreadPool.QueueUserWorkItem(_ => Handle(context));
				}
			});
			loop.IsBackground = true;
			loop.Start();
		}

		public void Dispose()
		{
			listener.Close();
		}

		// The KM ID texted to the account registered with this email, or null.
		public string KmidFor(string email)
		{
			lock (this) {
				Account account;
				return Accounts.TryGetValue(email, out account) ? account.Kmid : null;
			}
		}

		class Fail : Exception
		{
			public int Status;
			public string Error;
			public Fail(int status, string error, string description) : base(description) { Status = status; Error = error; }
		}

		void Handle(HttpListenerContext context)
		{
			int status = 200;
			byte[] body;
			string type = "application/json";
			try {
				Dictionary<string, string> form = ReadForm(context.Request);
				object answer;
				lock (this) answer = Answer(context.Request.Url.AbsolutePath.TrimStart('/'), form, context.Request.Headers["Authorization"]);
				body = answer as byte[];
				if (body != null) type = body == BlankPng ? "image/png" : "application/zip";
				else body = Encoding.UTF8.GetBytes((string)answer);
			} catch (Fail fail) {
				status = fail.Status;
				body = Encoding.UTF8.GetBytes(Json(new Dictionary<string, object> { { "error", fail.Error }, { "error_description", fail.Message } }));
			} catch (Exception e) {
				status = 500;
				body = Encoding.UTF8.GetBytes(Json(new Dictionary<string, object> { { "error", "server_error" }, { "error_description", e.Message } }));
			}
			try {
				context.Response.StatusCode = status;
				context.Response.ContentType = type;
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			} catch (Exception) { }
		}

		static Dictionary<string, string> ReadForm(HttpListenerRequest request)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			if (!request.HasEntityBody) return form;
			string text;
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8)) text = reader.ReadToEnd();
			foreach (string pair in text.Split('&')) {
				if (pair.Length == 0) continue;
				int eq = pair.IndexOf('=');
				string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
				form[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return form;
		}

		object Answer(string path, Dictionary<string, string> form, string authorization)
		{
			if (path == VersionPath) return Json(new Dictionary<string, object> { { "version", VideoPackVersion } });
			if (path == PackPath) return VideoPack();
			if (path.EndsWith("/picture")) return BlankPng;
			if (path == "v2/oauth/token/request") return TokenRequest(form, authorization);
			if (!path.StartsWith("api/v1/")) throw new Fail(404, "not_found", "No route for /" + path + ".");
			if (!tokens.Contains(Field(form, "token"))) throw new Fail(401, "token_invalid", "The access token is invalid.");
			switch (path.Substring("api/v1/".Length)) {
			case "account/register": return Register(form);
			case "account/activate": return Activate(form);
			case "account/login": return Login(form);
			case "account/get": return AccountJson(BySession(form));
			case "account/update": return Update(form);
			case "account/kmid/resend": return Resend(form);
			case "account/mobile/confirm": return ConfirmMobile(form);
			case "sponsors/list": return Json(Sponsors);
			case "notifications/list": return Json(Notifications);
			case "objectives/list": return Json(Objectives);
			case "configs/get": return Json(Configs);
			case "entries/submit": return Submit(form);
			case "powerups/list": return Json(Powerups.Select(ItemJson).ToList());
			case "powerups/buy": return BuyPowerup(form);
			case "avatars/list": return Json(Avatars.Select(ItemJson).ToList());
			case "avatars/buy": return BuyAvatar(form);
			case "kmcodes/claim": return ClaimKmCode(form);
			}
			throw new Fail(404, "not_found", "No route for /" + path + ".");
		}

		string TokenRequest(Dictionary<string, string> form, string authorization)
		{
			if (Field(form, "grant_type") != "client_credentials" || authorization == null || !authorization.StartsWith("Basic "))
				throw new Fail(401, "invalid_client", "Client authentication failed.");
			string token = NewKey();
			tokens.Add(token);
			return Json(new Dictionary<string, object> { { "token", token }, { "token_type", "Bearer" }, { "expires_in", 3600 }, { "endpoint", BaseUrl } });
		}

		string Register(Dictionary<string, string> form)
		{
			foreach (string name in new[] { "firstname", "lastname", "gender", "email", "mobile", "birthday", "address", "region" })
				if (Field(form, name).Trim().Length == 0) throw new Fail(400, "validation_error", "The " + name + " field is required.");
			string email = Field(form, "email"), mobile = Field(form, "mobile");
			DateTime birthday;
			if (!email.Contains("@")) throw new Fail(400, "validation_error", "The email must be a valid email address.");
			if (!mobile.All(char.IsDigit)) throw new Fail(400, "validation_error", "The mobile must be a valid mobile number.");
			if (!DateTime.TryParse(Field(form, "birthday"), CultureInfo.InvariantCulture, DateTimeStyles.None, out birthday))
				throw new Fail(400, "validation_error", "The birthday must be a valid date.");
			if (Accounts.ContainsKey(email)) throw new Fail(409, "account_exists", "The email address is already registered.");
			if (Accounts.Values.Any(a => a.Mobile == mobile)) throw new Fail(409, "account_exists", "The mobile number is already registered.");
			Account account = new Account {
				Firstname = Field(form, "firstname"), Middlename = Field(form, "middlename"), Lastname = Field(form, "lastname"),
				Gender = Field(form, "gender"), Email = email, Mobile = mobile, Birthday = birthday.ToString("yyyy-MM-dd"),
				Address = Field(form, "address"), Region = Field(form, "region")
			};
			do account.Kmid = random.Next(100000, 1000000).ToString(); while (Accounts.Values.Any(a => a.Kmid == account.Kmid));
			Accounts[email] = account;
			Text(account, mobile);
			return Success();
		}

		string Activate(Dictionary<string, string> form)
		{
			Account account = ByEmail(form);
			if (account == null || account.Mobile != Field(form, "mobile") || account.Kmid != Field(form, "kmid"))
				throw new Fail(400, "kmid_invalid", "The KM ID you entered is invalid.");
			account.Active = true;
			return Success();
		}

		string Login(Dictionary<string, string> form)
		{
			Account account = ByEmail(form);
			if (account == null || account.Mobile != Field(form, "mobile"))
				throw new Fail(401, "login_failed", "Invalid email address or mobile number.");
			if (!account.Active) throw new Fail(403, "account_pending", "Your account is not yet verified.");
			account.SessionKey = NewKey();
			return Json(new Dictionary<string, object> { { "success", true }, { "session_key", account.SessionKey } });
		}

		string Update(Dictionary<string, string> form)
		{
			Account account = BySession(form);
			string mobile = Field(form, "mobile");
			if (mobile.Length == 0 || !mobile.All(char.IsDigit)) throw new Fail(400, "validation_error", "The mobile must be a valid mobile number.");
			if (mobile != account.Mobile) {
				if (Accounts.Values.Any(a => a != account && (a.Mobile == mobile || a.PendingMobile == mobile)))
					throw new Fail(409, "account_exists", "The mobile number is already registered.");
				// A new mobile takes effect once confirmed with the KM ID texted to it.
				account.PendingMobile = mobile;
				Text(account, mobile);
			}
			if (Field(form, "gender").Length > 0) account.Gender = Field(form, "gender");
			if (Field(form, "birthday").Length > 0) account.Birthday = Field(form, "birthday");
			if (Field(form, "address").Length > 0) account.Address = Field(form, "address");
			if (Field(form, "region").Length > 0) account.Region = Field(form, "region");
			return Success();
		}

		string Resend(Dictionary<string, string> form)
		{
			Account account = ByEmail(form);
			if (account == null || account.Mobile != Field(form, "mobile"))
				throw new Fail(404, "account_invalid", "No account has this email address and mobile number.");
			Text(account, account.PendingMobile ?? account.Mobile);
			return Success();
		}

		string ConfirmMobile(Dictionary<string, string> form)
		{
			Account account = ByEmail(form);
			if (account == null || account.PendingMobile == null || account.PendingMobile != Field(form, "new_mobile") || account.Kmid != Field(form, "kmid"))
				throw new Fail(400, "pincode_invalid", "The code you entered is invalid.");
			account.Mobile = account.PendingMobile;
			account.PendingMobile = null;
			return Success();
		}

		// Adds what the player earned and answers the encrypted totals as a JSON string.
		string Submit(Dictionary<string, string> form)
		{
			Account account = BySession(form);
			string data;
			try { data = Decrypt(Field(form, "data")); JObject.Parse(data); }
			catch (Exception) { throw new Fail(400, "validation_error", "The data could not be read."); }
			account.Coupons += Number(data, "total_coupons", 0);
			account.Entries += Number(data, "total_entries", 0);
			account.Level = Math.Max(account.Level, Number(data, "highest_level", 0));
			account.Lives = Number(data, "current_lives", account.Lives);
			foreach (string code in account.Powerups.Keys.ToList())
				account.Powerups[code] = Number(data, code, account.Powerups[code]);
			Match watched = Regex.Match(data, "\"watched_videos\":\"?\\[([0-9, ]*)\\]");
			if (watched.Success)
				account.WatchedVideos = watched.Groups[1].Value.Split(',').Select(s => s.Trim() == "1" ? 1 : 0).ToArray();
			string totals = Json(new Dictionary<string, object> {
				{ "level", account.Level }, { "coupons", account.Coupons }, { "total_entries", account.Entries }, { "lives", account.Lives } });
			return Json(Encrypt(totals));
		}

		string BuyPowerup(Dictionary<string, string> form)
		{
			Account account = BySession(form);
			Item item = Powerups.FirstOrDefault(p => p.Code == Field(form, "powerup"));
			if (item == null) throw new Fail(400, "validation_error", "The powerup is invalid.");
			Pay(account, item.Value, Field(form, "kmcode"));
			account.Powerups[item.Code] = (account.Powerups.ContainsKey(item.Code) ? account.Powerups[item.Code] : 0) + 1;
			return Json(new Dictionary<string, object> { { "success", true }, { "coupons", account.Coupons }, { "powerups", account.Powerups } });
		}

		string BuyAvatar(Dictionary<string, string> form)
		{
			Account account = BySession(form);
			Item item = Avatars.FirstOrDefault(a => a.Code == Field(form, "avatar"));
			if (item == null) throw new Fail(400, "validation_error", "The avatar is invalid.");
			if (!account.Avatars.Contains(item.Code)) {
				Pay(account, item.Value, Field(form, "kmcode"));
				account.Avatars.Add(item.Code);
			}
			return Json(new Dictionary<string, object> { { "success", true }, { "coupons", account.Coupons }, { "avatars", account.Avatars } });
		}

		string ClaimKmCode(Dictionary<string, string> form)
		{
			BySession(form);
			string code = Field(form, "kmcode").Trim();
			if (!KmCodes.ContainsKey(code)) throw new Fail(400, "validation_error", "The selected kmcode is invalid.");
			KmCode kmCode = ValidKmCode(code);
			if (kmCode == null) throw new Fail(400, "kmcode_invalid", "The KM Code is invalid or expired.");
			return Json(new Dictionary<string, object> { { "code", code }, { "discount", kmCode.Discount }, { "valid_on", kmCode.ValidOn } });
		}

		KmCode ValidKmCode(string code)
		{
			KmCode kmCode;
			if (!KmCodes.TryGetValue(code, out kmCode)) return null;
			DateTime validOn;
			if (!DateTime.TryParseExact(kmCode.ValidOn, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out validOn) || validOn < DateTime.Today)
				return null;
			return kmCode;
		}

		// Takes the price, less a valid KM code's discount, from the account's coupons.
		void Pay(Account account, int price, string code)
		{
			KmCode kmCode = code.Length > 0 ? ValidKmCode(code) : null;
			if (code.Length > 0 && kmCode == null) throw new Fail(400, "kmcode_invalid", "The KM Code is invalid or expired.");
			if (kmCode != null) price -= price * kmCode.Discount / 100;
			if (account.Coupons < price) throw new Fail(400, "coupons_insufficient", "You do not have enough coupons.");
			account.Coupons -= price;
		}

		byte[] VideoPack()
		{
			MemoryStream stream = new MemoryStream();
			using (ZipOutputStream zip = new ZipOutputStream(stream)) {
				foreach (string title in VideoTitles) {
					zip.PutNextEntry(new ZipEntry("TVC/" + title));
					zip.CloseEntry();
				}
			}
			return stream.ToArray();
		}

		string AccountJson(Account a)
		{
			return Json(new Dictionary<string, object> {
				{ "email", a.Email }, { "mobile", a.Mobile }, { "firstname", a.Firstname }, { "middlename", a.Middlename },
				{ "lastname", a.Lastname }, { "fullname", a.Firstname + " " + a.Lastname }, { "gender", a.Gender },
				{ "birthday", a.Birthday }, { "address", a.Address }, { "region", a.Region }, { "kmid", a.Kmid },
				{ "level", a.Level }, { "coupons", a.Coupons }, { "total_entries", a.Entries }, { "lives", a.Lives },
				{ "watched_videos", a.WatchedVideos }, { "powerups", a.Powerups }, { "avatars", a.Avatars }
			});
		}

		static Dictionary<string, object> ItemJson(Item item)
		{
			return new Dictionary<string, object> { { "code", item.Code }, { "name", item.Name }, { "value", item.Value } };
		}

		Account ByEmail(Dictionary<string, string> form)
		{
			Account account;
			return Accounts.TryGetValue(Field(form, "email"), out account) ? account : null;
		}

		Account BySession(Dictionary<string, string> form)
		{
			string key = Field(form, "session_key");
			Account account = key.Length == 0 ? null : Accounts.Values.FirstOrDefault(a => a.SessionKey == key);
			if (account == null) throw new Fail(401, "session_invalid", "Your session has expired or is invalid.");
			return account;
		}

		void Text(Account account, string mobile)
		{
			Console.WriteLine("[GameServer] text to " + mobile + ": Your KM ID is " + account.Kmid);
		}

		string NewKey()
		{
			byte[] bytes = new byte[16];
			random.NextBytes(bytes);
			return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
		}

		static string Success()
		{
			return Json(new Dictionary<string, object> { { "success", true } });
		}

		static string Field(Dictionary<string, string> form, string name)
		{
			string value;
			return form.TryGetValue(name, out value) ? value : string.Empty;
		}

		// A number the scripts wrote as "key":"12" or "key":12; the fallback when absent or empty.
		static int Number(string data, string key, int fallback)
		{
			Match m = Regex.Match(data, "\"" + key + "\":\"?(-?[0-9]+)");
			return m.Success ? int.Parse(m.Groups[1].Value) : fallback;
		}

		static string Encrypt(string text)
		{
			UTF8Encoding encoding = new UTF8Encoding();
			return Convert.ToBase64String(new RijndaelCrypt().EncryptStringToBytes(text, encoding.GetBytes(ENCRYPTION_KEY), encoding.GetBytes(INITIALIZATION_VECTOR)));
		}

		static string Decrypt(string base64)
		{
			UTF8Encoding encoding = new UTF8Encoding();
			return new RijndaelCrypt().DecryptStringFromBytes(Convert.FromBase64String(base64), encoding.GetBytes(ENCRYPTION_KEY), encoding.GetBytes(INITIALIZATION_VECTOR));
		}

		static string Json(object value)
		{
			return JsonConvert.SerializeObject(value);
		}
	}
}
