// Stand-in for UnityHTTP (namespace HTTP): Request, Response and Headers doing real HTTP through a
// static HttpClient (default proxy, so http_proxy is honoured) that decompresses gzip responses
// (the caller always sets acceptGzip). On a failure `exception` is set and `response` stays an empty Response (status 0).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace HTTP
{
	public class Headers
	{
		readonly List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

		internal IEnumerable<KeyValuePair<string, string>> Items { get { return items; } }

		public void Add(string name, string value)
		{
			items.Add(new KeyValuePair<string, string>(name, value));
		}

		// The first value of that header as received, or "" when absent.
		public string Get(string name)
		{
			foreach (var item in items)
				if (string.Equals(item.Key, name, StringComparison.OrdinalIgnoreCase))
					return item.Value;
			return "";
		}
	}

	public class Response
	{
		public int status;
		public Headers headers = new Headers();
		public byte[] Bytes = new byte[0];

		public string Text { get { return Encoding.UTF8.GetString(Bytes); } }
	}

	public class Request
	{
		static readonly HttpClient gzipClient = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate });

		public string method;
		public string uri;
		public Headers headers = new Headers();
		public bool acceptGzip = true;
		public Response response = new Response();
		public Exception exception;
		Task task;

		public bool isDone { get { return task != null && task.IsCompleted; } }

		public Request(string method, string uri)
		{
			this.method = method;
			this.uri = uri;
		}

		public void Send()
		{
			task = Task.Run(SendAsync);
			EngineHost.TrackRequest(task);
		}

		async Task SendAsync()
		{
			try
			{
				var message = new HttpRequestMessage(new HttpMethod(method), uri);
				foreach (var header in headers.Items)
					message.Headers.TryAddWithoutValidation(header.Key, header.Value);
				using (var reply = await gzipClient.SendAsync(message))
				{
					var received = new Response { status = (int)reply.StatusCode, Bytes = await reply.Content.ReadAsByteArrayAsync() };
					foreach (var header in reply.Headers.NonValidated.Concat(reply.Content.Headers.NonValidated))
						foreach (var value in header.Value)
							received.headers.Add(header.Key, value);
					response = received;
				}
			}
			catch (Exception e)
			{
				exception = e;
			}
		}
	}
}
