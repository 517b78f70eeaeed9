// Stands in for the network between the device and the outside servers: an HTTP proxy on 127.0.0.1 that answers
// CONNECT itself, speaks TLS with a certificate from the local CA, and serves each host from the stand-ins here.
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TradeCensus.Servers;

/// <summary>The running Servers: CRM discovery and Web API, SharePoint, the external survey API and the sign-out pages.</summary>
public sealed class Server : IDisposable
{
	readonly TcpListener listener;
	readonly Crm crm;
	readonly SharePoint sharePoint;
	readonly SurveyApi surveyApi;
	readonly string[] surveyApiHosts;

	Server(int port, string dataDir, JsonObject seed)
	{
		this.DataDir = Path.GetFullPath(dataDir);
		Directory.CreateDirectory(this.DataDir);
		this.CaPath = Path.Combine(this.DataDir, "ca.pem");
		File.WriteAllText(this.CaPath, CertificateAuthority.Shared.Pem);
		this.crm = new Crm(seed);
		this.sharePoint = new SharePoint(seed["sharePoint"].AsObject(), Path.Combine(this.DataDir, "sharepoint"));
		this.surveyApi = new SurveyApi(seed["externalApi"].AsObject(), this.crm);
		this.surveyApiHosts = seed["externalApi"]["hosts"].AsArray().Select(h => (string)h).ToArray();
		this.listener = new TcpListener(IPAddress.Loopback, port);
		this.listener.Start();
		this.Port = ((IPEndPoint)this.listener.LocalEndpoint).Port;
		_ = this.AcceptAsync();
	}

	public int Port { get; }

	/// <summary>The CA certificate (PEM) that clients must trust (SSL_CERT_FILE).</summary>
	public string CaPath { get; }

	public string DataDir { get; }

	/// <summary>Where one line per request goes; null keeps quiet.</summary>
	public TextWriter Log { get; set; }

	/// <summary>The CRM store, for rows per page and a look at what was written.</summary>
	public Crm Crm => this.crm;

	/// <summary>Starts listening on 127.0.0.1:<paramref name="port"/> (0 = a free port) with the data of the embedded seed.json.</summary>
	public static Server Start(int port, string dataDir)
	{
		using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("seed.json");
		return new Server(port, dataDir, JsonNode.Parse(stream).AsObject());
	}

	public void Dispose() => this.listener.Stop();

	async Task AcceptAsync()
	{
		while (true)
		{
			TcpClient client;
			try
			{
				client = await this.listener.AcceptTcpClientAsync();
			}
			catch (Exception)
			{
				return;
			}

			_ = Task.Run(() => this.ServeAsync(client));
		}
	}

	async Task ServeAsync(TcpClient client)
	{
		using (client)
		{
			try
			{
				var network = client.GetStream();
				var reader = new Reader(network);
				var head = await reader.ReadHeadAsync();
				if (head == null)
				{
					return;
				}

				if (head.Method == "CONNECT")
				{
					var host = head.Target.Split(':')[0].ToLowerInvariant();
					if (this.Route(host) == null)
					{
						await Write(network, Response.Text(502, "No route to " + host));
						return;
					}

					await network.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
					using var tls = new SslStream(network);
					await tls.AuthenticateAsServerAsync(new SslServerAuthenticationOptions { ServerCertificate = CertificateAuthority.Shared.For(host) });
					await this.LoopAsync(tls, new Reader(tls), "https", host, null);
				}
				else
				{
					// A plain request, either through the proxy (absolute URL) or straight to the port.
					var uri = head.Target.StartsWith("http") ? new Uri(head.Target) : null;
					if (uri != null)
					{
						head.Target = uri.PathAndQuery;
					}

					await this.LoopAsync(network, reader, uri?.Scheme ?? "http", uri?.Host ?? head.Headers.GetValueOrDefault("Host", "").Split(':')[0], head);
				}
			}
			catch (Exception e) when (e is IOException || e is AuthenticationException || e is SocketException || e is ObjectDisposedException)
			{
			}
		}
	}

	async Task LoopAsync(Stream stream, Reader reader, string scheme, string host, Request first)
	{
		var request = first;
		while (true)
		{
			request ??= await reader.ReadHeadAsync();
			if (request == null)
			{
				return;
			}

			request.Host = host.ToLowerInvariant();
			request.BaseUrl = scheme + "://" + request.Host;
			if (request.Headers.TryGetValue("Expect", out var expect) && expect.Contains("100-continue", StringComparison.OrdinalIgnoreCase))
			{
				await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
			}

			request.Body = await reader.ReadBodyAsync(request.Headers);
			var response = this.Dispatch(request);
			await Write(stream, response);
			this.Log?.WriteLine($"{request.Method} {request.BaseUrl}{(request.Target.Length > 160 ? request.Target[..160] + "..." : request.Target)} -> {response.Status}");
			// Only an explicit Connection: close ends the loop; the HTTP version is never read, so
			// an HTTP/1.0 request, which closes by default under the standard, keeps the
			// connection open here.
			if (request.Headers.GetValueOrDefault("Connection", "").Equals("close", StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			request = null;
		}
	}

	Func<Request, Response> Route(string host)
	{
		if (Regex.IsMatch(host, @"^disco\.crm[0-9]?\.dynamics\.com$"))
		{
			return this.crm.Discovery;
		}

		if (host == this.crm.ApiHost)
		{
			return this.crm.WebApi;
		}

		if (this.sharePoint.Serves(host))
		{
			return this.sharePoint.Handle;
		}

		if (this.surveyApiHosts.Contains(host))
		{
			return this.surveyApi.Handle;
		}

		if (host == "login.microsoftonline.com" || host == "login.windows.net")
		{
			// Every path and method on these sign-in hosts gets the same 200 plain-text page; no
			// sign-in or token endpoint is served.
			return r => Response.Text(200, "You have signed out.");
		}

		return null;
	}

	Response Dispatch(Request request)
	{
		var handler = this.Route(request.Host);
		if (handler == null)
		{
			return Response.Text(404, "Unknown host " + request.Host);
		}

		try
		{
			// The handlers of all hosts run one at a time under this single lock, so requests that
			// the real services would serve in parallel are serialized.
			lock (this.crm)
			{
				return handler(request);
			}
		}
		catch (HttpError e)
		{
			return e.Response;
		}
		catch (Exception e)
		{
			// An unexpected exception becomes a CRM-style 500 body for every host, even for the
			// SharePoint and survey hosts, whose handlers build their own errors in other shapes.
			return Crm.Error(500, "0x80040216", e.Message).Response;
		}
	}

	static async Task Write(Stream stream, Response response)
	{
		var head = new StringBuilder($"HTTP/1.1 {response.Status} {Reason(response.Status)}\r\n");
		foreach (var header in response.Headers)
		{
			head.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
		}

		head.Append("Content-Length: ").Append(response.Body.Length).Append("\r\n\r\n");
		await stream.WriteAsync(Encoding.ASCII.GetBytes(head.ToString()));
		await stream.WriteAsync(response.Body);
		await stream.FlushAsync();
	}

	/// <summary>
	/// Statuses that are not listed, such as 409 or 429, get the reason phrase Internal Server
	/// Error rather than their standard phrase.
	/// </summary>
	static string Reason(int status) => status switch
	{
		200 => "OK", 201 => "Created", 204 => "No Content", 400 => "Bad Request", 401 => "Unauthorized", 403 => "Forbidden",
		404 => "Not Found", 405 => "Method Not Allowed", 412 => "Precondition Failed", 502 => "Bad Gateway", _ => "Internal Server Error"
	};

	/// <summary>Reads request heads and bodies from a connection.</summary>
	sealed class Reader
	{
		readonly Stream stream;
		readonly byte[] buffer = new byte[16384];
		int position, length;

		public Reader(Stream stream) => this.stream = stream;

		async Task<int> NextAsync()
		{
			if (this.position == this.length)
			{
				this.length = await this.stream.ReadAsync(this.buffer);
				this.position = 0;
				if (this.length == 0)
				{
					return -1;
				}
			}

			return this.buffer[this.position++];
		}

		async Task<string> LineAsync()
		{
			var line = new StringBuilder();
			int b;
			while ((b = await this.NextAsync()) != '\n')
			{
				if (b < 0)
				{
					return line.Length == 0 ? null : line.ToString();
				}

				if (b != '\r')
				{
					line.Append((char)b);
				}
			}

			return line.ToString();
		}

		public async Task<Request> ReadHeadAsync()
		{
			var first = await this.LineAsync();
			if (string.IsNullOrEmpty(first))
			{
				return null;
			}

			var parts = first.Split(' ');
			var request = new Request { Method = parts[0], Target = parts[1] };
			string line;
			while (!string.IsNullOrEmpty(line = await this.LineAsync()))
			{
				var colon = line.IndexOf(':');
				request.Headers[line[..colon].Trim()] = line[(colon + 1)..].Trim();
			}

			return request;
		}

		async Task<byte[]> BytesAsync(int count)
		{
			var bytes = new byte[count];
			for (var i = 0; i < count; i++)
			{
				var b = await this.NextAsync();
				if (b < 0)
				{
					throw new IOException("Connection closed inside a body.");
				}

				bytes[i] = (byte)b;
			}

			return bytes;
		}

		public async Task<byte[]> ReadBodyAsync(Dictionary<string, string> headers)
		{
			if (headers.TryGetValue("Content-Length", out var length))
			{
				// A Content-Length is used even when Transfer-Encoding: chunked is also present,
				// whereas HTTP/1.1 gives Transfer-Encoding precedence.
				return await this.BytesAsync(int.Parse(length));
			}

			if (!headers.GetValueOrDefault("Transfer-Encoding", "").Contains("chunked", StringComparison.OrdinalIgnoreCase))
			{
				return Array.Empty<byte>();
			}

			var body = new MemoryStream();
			int size;
			while ((size = Convert.ToInt32((await this.LineAsync()).Split(';')[0], 16)) > 0)
			{
				body.Write(await this.BytesAsync(size));
				await this.LineAsync();
			}

			while (!string.IsNullOrEmpty(await this.LineAsync()))
			{
			}

			return body.ToArray();
		}
	}
}

/// <summary>One HTTP request as the stand-ins see it.</summary>
public sealed class Request
{
	public string Method { get; set; }
	public string Host { get; set; }
	public string BaseUrl { get; set; }

	/// <summary>Path and query as sent.</summary>
	public string Target { get; set; }
	public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	public byte[] Body { get; set; }

	public string Path => Uri.UnescapeDataString(this.Target.Split('?')[0]);

	/// <summary>Query options, unescaped.</summary>
	public Dictionary<string, string> Query => this.Target.Contains('?')
		? this.Target[(this.Target.IndexOf('?') + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries)
			.Select(p => p.Replace('+', ' ').Split('=', 2)).ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "")
		: new Dictionary<string, string>();

	/// <summary>The bearer token, which is the signed-in account's name; null without one.</summary>
	public string Bearer
	{
		get
		{
			var value = this.Headers.GetValueOrDefault("Authorization", "");
			return value.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && value.Length > 7 ? value[7..].Trim() : null;
		}
	}

	public JsonObject Json => JsonNode.Parse(this.Body).AsObject();
}

/// <summary>One HTTP response.</summary>
public sealed class Response
{
	public int Status { get; set; }
	public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
	public byte[] Body { get; set; } = Array.Empty<byte>();

	static readonly System.Text.Json.JsonSerializerOptions Plain = new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	public static Response Json(int status, JsonNode body, string contentType = "application/json; odata.metadata=minimal")
	{
		var response = new Response { Status = status, Body = Encoding.UTF8.GetBytes(body.ToJsonString(Plain)) };
		response.Headers["Content-Type"] = contentType;
		response.Headers["OData-Version"] = "4.0";
		return response;
	}

	public static Response Text(int status, string text)
	{
		var response = new Response { Status = status, Body = Encoding.UTF8.GetBytes(text) };
		response.Headers["Content-Type"] = "text/plain; charset=utf-8";
		return response;
	}
}

/// <summary>Ends a request with the given response.</summary>
public sealed class HttpError : Exception
{
	public HttpError(Response response) : base(System.Text.Encoding.UTF8.GetString(response.Body)) => this.Response = response;

	public Response Response { get; }
}
