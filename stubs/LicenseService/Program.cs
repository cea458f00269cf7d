// Stand-in for the HTTP licence service that CryptoLicense.QueryWebService calls
// (POST form to LicenseServiceURL/<method>, XML reply). It grants nothing: every method is refused.
// Usage: mono LicenseService.exe <port>   (listens on http://127.0.0.1:<port>/)
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Web;

namespace LicenseServiceStandIn
{
	class Program
	{
		static int Main(string[] args)
		{
			int port;
			if ((args.Length != 1) || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("Usage: LicenseService.exe <port>");
				return 2;
			}
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("License service stand-in listening on http://127.0.0.1:" + port + "/");
			Console.Out.Flush();
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string path = context.Request.Url.AbsolutePath;
				string method = path.Substring(path.LastIndexOf('/') + 1);
				string body;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.ASCII))
				{
					body = reader.ReadToEnd();
				}
				Console.WriteLine(method + " " + string.Join(",", HttpUtility.ParseQueryString(body).AllKeys));
				Console.Out.Flush();
				string reply = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<string>" + SecurityElement.Escape("##exception:License service stand-in: " + method + " refused") + "</string>";
				byte[] buf = Encoding.UTF8.GetBytes(reply);
				context.Response.ContentType = "text/xml; charset=utf-8";
				context.Response.ContentLength64 = buf.Length;
				context.Response.OutputStream.Write(buf, 0, buf.Length);
				context.Response.Close();
			}
		}
	}
}
