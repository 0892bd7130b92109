using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace Welririx.CDR.CodeEnforcement.Tests
{
	/// <summary>
	/// What one in-process request answered.
	/// </summary>
	[Serializable]
	public class PageResponse
	{
		public int Status;
		public string Location;
		public string SetCookie;
		public string Body;
	}

	/// <summary>
	/// Runs in the web application's AppDomain: processes requests through HttpRuntime with a
	/// SimpleWorkerRequest that carries the method, the POST body and the session cookie.
	/// </summary>
	public class PageRunner : MarshalByRefObject
	{
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// The web application's AppDomain, for PageHost to unload.
		/// </summary>
		public AppDomain Domain
		{
			get { return AppDomain.CurrentDomain; }
		}

		public PageResponse Process(string method, string page, string query, string body, string cookie)
		{
			StringWriter output = new StringWriter();
			Request wr = new Request(page, query, output, method, body, cookie);
			HttpRuntime.ProcessRequest(wr);
			wr.Finished.WaitOne(TimeSpan.FromSeconds(60));
			PageResponse res = new PageResponse();
			res.Status = wr.Status;
			res.Location = wr.Location;
			res.SetCookie = wr.SetCookie;
			res.Body = output.ToString();
			return res;
		}

		/// <summary>
		/// The first value of a query on the application's database.
		/// </summary>
		public string Scalar(string sql)
		{
			object v = Welririx.Core.Data.DBProvider.Current.Scalar(sql);
			return v == null || v is DBNull ? null : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
		}

		private class Request : SimpleWorkerRequest
		{
			private readonly string m_Page;
			private readonly string m_Method;
			private readonly byte[] m_Body;
			private readonly string m_Cookie;
			public readonly System.Threading.ManualResetEvent Finished = new System.Threading.ManualResetEvent(false);
			public int Status = 200;
			public string Location;
			public string SetCookie;

			public Request(string page, string query, TextWriter output, string method, string body, string cookie)
				: base(page, query, output)
			{
				m_Page = page;
				m_Method = method;
				m_Body = body == null ? new byte[0] : Encoding.UTF8.GetBytes(body);
				m_Cookie = cookie;
			}

			// A page in a sub-folder is a file path, not a page with path info.
			public override string GetUriPath()
			{
				return "/" + m_Page;
			}

			public override string GetFilePath()
			{
				return "/" + m_Page;
			}

			public override string GetPathInfo()
			{
				return "";
			}

			public override string GetFilePathTranslated()
			{
				return Path.Combine(HttpRuntime.AppDomainAppPath, m_Page.Replace('/', Path.DirectorySeparatorChar));
			}

			public override string GetHttpVerbName()
			{
				return m_Method;
			}

			public override byte[] GetPreloadedEntityBody()
			{
				return m_Body;
			}

			public override bool IsEntireEntityBodyIsPreloaded()
			{
				return true;
			}

			public override int ReadEntityBody(byte[] buffer, int size)
			{
				return 0;
			}

			public override string GetKnownRequestHeader(int index)
			{
				if (index == HeaderContentType && m_Method == "POST")
				{
					return "application/x-www-form-urlencoded";
				}
				if (index == HeaderContentLength && m_Method == "POST")
				{
					return m_Body.Length.ToString();
				}
				if (index == HeaderCookie)
				{
					return m_Cookie;
				}
				return base.GetKnownRequestHeader(index);
			}

			public override void SendStatus(int statusCode, string statusDescription)
			{
				Status = statusCode;
				base.SendStatus(statusCode, statusDescription);
			}

			public override void SendKnownResponseHeader(int index, string value)
			{
				if (index == HeaderLocation)
				{
					Location = value;
				}
				if (index == HeaderSetCookie)
				{
					SetCookie = value;
				}
				base.SendKnownResponseHeader(index, value);
			}

			public override void SendUnknownResponseHeader(string name, string value)
			{
				if (string.Equals(name, "Location", StringComparison.OrdinalIgnoreCase))
				{
					Location = value;
				}
				if (string.Equals(name, "Set-Cookie", StringComparison.OrdinalIgnoreCase))
				{
					SetCookie = value;
				}
				base.SendUnknownResponseHeader(name, value);
			}

			public override void EndOfRequest()
			{
				Finished.Set();
				base.EndOfRequest();
			}
		}
	}

	/// <summary>
	/// The web application hosted in-process: a copy of src/ (pages, web.config, App_Data, bin)
	/// plus the test pages and this test assembly in a temp web root, served by
	/// ApplicationHost.CreateApplicationHost; a browser-like client with one session.
	/// </summary>
	public class PageHost : IDisposable
	{
		private readonly string m_Root;
		private readonly PageRunner m_Runner;

		public PageHost(IDictionary<string, string> extraPages)
		{
			string src = FindSrc();
			m_Root = Path.Combine(Path.GetTempPath(), "welririx-host-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			CopyTree(src, m_Root);
			string testDll = typeof(PageRunner).Assembly.Location;
			File.Copy(testDll, Path.Combine(m_Root, "bin", Path.GetFileName(testDll)), true);
			if (extraPages != null)
			{
				foreach (KeyValuePair<string, string> p in extraPages)
				{
					File.WriteAllText(Path.Combine(m_Root, p.Key), p.Value);
				}
			}
			m_Runner = (PageRunner)ApplicationHost.CreateApplicationHost(typeof(PageRunner), "/", m_Root);
		}

		public PageRunner Runner
		{
			get { return m_Runner; }
		}

		/// <summary>
		/// A new browser: its own session cookie.
		/// </summary>
		public Browser NewBrowser()
		{
			return new Browser(this);
		}

		/// <summary>
		/// A new browser that asks the start page for the job with the key(s); when page is given,
		/// the job must have opened a page whose URL starts with it.
		/// </summary>
		public Browser Open(string job, string key, string page)
		{
			Browser b = NewBrowser();
			b.Post("/Default.aspx", "job", job, "key", key);
			if (page != null)
			{
				Assert.StartsWith(page, b.CurrentUrl);
			}
			return b;
		}

		/// <summary>
		/// The first value of a query on the application's database, as text.
		/// </summary>
		public string Sql(string sql)
		{
			return m_Runner.Scalar(sql);
		}

		private static string FindSrc()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			for (int i = 0; i < 8 && dir != null; i++)
			{
				string candidate = Path.Combine(dir, "src");
				if (File.Exists(Path.Combine(candidate, "web.config")))
				{
					return candidate;
				}
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			}
			throw new DirectoryNotFoundException("src/ with web.config not found above " + AppDomain.CurrentDomain.BaseDirectory);
		}

		private static void CopyTree(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from))
			{
				string ext = Path.GetExtension(f).ToLowerInvariant();
				if (ext == ".aspx" || ext == ".ascx" || ext == ".config" || ext == ".css" || ext == ".dll" || ext == ".sql" || ext == ".txt" || ext == ".asax" || ext == ".pdb")
				{
					File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
				}
			}
			foreach (string d in Directory.GetDirectories(from))
			{
				string name = Path.GetFileName(d);
				if (name == "obj")
				{
					continue;
				}
				CopyTree(d, Path.Combine(to, name));
			}
		}

		public void Dispose()
		{
			// Unloaded here, before its files go: ASP.NET would see them deleted and unload the
			// application in the background while the next host starts, which can hang Mono.
			AppDomain.Unload(m_Runner.Domain);
			try
			{
				Directory.Delete(m_Root, true);
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
		}
	}

	/// <summary>
	/// The web application hosted once for a test class; a derived fixture adds its test pages.
	/// </summary>
	public class PageHostFixture : IDisposable
	{
		public PageHostFixture()
			: this(null)
		{
		}

		protected PageHostFixture(IDictionary<string, string> extraPages)
		{
			Host = new PageHost(extraPages);
		}

		public PageHost Host { get; private set; }

		public void Dispose()
		{
			Host.Dispose();
		}
	}

	/// <summary>
	/// Values read from a rendered page.
	/// </summary>
	public static class Markup
	{
		/// <summary>
		/// The text of the label with the id, or null.
		/// </summary>
		public static string Span(string body, string id)
		{
			Match m = Regex.Match(body, "<span class=\"label\" id=\"" + id + "\">([^<]*)</span>");
			return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
		}

		/// <summary>
		/// The value of the text box with the id, or null.
		/// </summary>
		public static string Box(string body, string id)
		{
			Match m = Regex.Match(body, "<input type=\"text\" id=\"" + id + "\" name=\"[^\"]*\" value=\"([^\"]*)\"");
			return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
		}
	}

	/// <summary>
	/// A client with one session: GET and POST, following redirects.
	/// </summary>
	public class Browser
	{
		private readonly PageHost m_Host;
		private string m_Cookie;

		public Browser(PageHost host)
		{
			m_Host = host;
		}

		/// <summary>
		/// The last page reached (after redirects).
		/// </summary>
		public PageResponse Last { get; private set; }

		/// <summary>
		/// The applet instance id in the last page's URL.
		/// </summary>
		public string AppletId { get; private set; }

		public PageResponse Get(string url)
		{
			return Send("GET", url, null);
		}

		/// <summary>
		/// Posts the form fields (name, value pairs) to the URL.
		/// </summary>
		public PageResponse Post(string url, params string[] fields)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i + 1 < fields.Length; i += 2)
			{
				if (sb.Length > 0)
				{
					sb.Append("&");
				}
				sb.Append(HttpUtility.UrlEncode(fields[i]) + "=" + HttpUtility.UrlEncode(fields[i + 1]));
			}
			return Send("POST", url, sb.ToString());
		}

		/// <summary>
		/// Posts to the last page reached.
		/// </summary>
		public PageResponse PostBack(params string[] fields)
		{
			return Post(CurrentUrl, fields);
		}

		/// <summary>
		/// The URL of the last page reached.
		/// </summary>
		public string CurrentUrl { get; private set; }

		private PageResponse Send(string method, string url, string body)
		{
			PageResponse res = null;
			for (int hop = 0; hop < 10; hop++)
			{
				string path = url.TrimStart('/');
				string query = "";
				int q = path.IndexOf('?');
				if (q >= 0)
				{
					query = path.Substring(q + 1);
					path = path.Substring(0, q);
				}
				res = m_Host.Runner.Process(method, path, query, body, m_Cookie);
				if (res.SetCookie != null)
				{
					Match m = Regex.Match(res.SetCookie, "ASP.NET_SessionId=([^;]+)");
					if (m.Success)
					{
						m_Cookie = "ASP.NET_SessionId=" + m.Groups[1].Value;
					}
				}
				CurrentUrl = url;
				if ((res.Status == 301 || res.Status == 302) && res.Location != null)
				{
					url = res.Location;
					int scheme = url.IndexOf("://");
					if (scheme >= 0)
					{
						url = url.Substring(url.IndexOf('/', scheme + 3));
					}
					method = "GET";
					body = null;
					continue;
				}
				break;
			}
			Last = res;
			Match a = Regex.Match(CurrentUrl ?? "", "applet=([^&]+)");
			AppletId = a.Success ? HttpUtility.UrlDecode(a.Groups[1].Value) : null;
			return res;
		}
	}
}
