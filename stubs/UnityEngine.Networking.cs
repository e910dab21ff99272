// Stand-in for Unity's UnityEngine.Networking (Unity is the host, not rebuilt here):
// real HTTP requests through HttpClient, with only the members that PatchScript calls.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public byte[] data { get; internal set; } = new byte[0];

		public string text => Encoding.UTF8.GetString(data);
	}

	// What a coroutine yields on: the player loop resumes it once the request is done.
	public class UnityWebRequestAsyncOperation
	{
		readonly UnityWebRequest request;

		internal UnityWebRequestAsyncOperation(UnityWebRequest request) { this.request = request; }

		public bool isDone => request.isDone;
	}

	public class UnityWebRequest
	{
		static readonly HttpClient client = new HttpClient();
		readonly HttpRequestMessage message;
		volatile bool done;

		UnityWebRequest(string uri) { message = new HttpRequestMessage(HttpMethod.Get, uri); }

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

		public bool isDone => done;

		// Set on a network failure or an HTTP status of 400 or more.
		public string error { get; private set; }

		public float downloadProgress { get; private set; }

		public DownloadHandler downloadHandler { get; } = new DownloadHandler();

		public void SetRequestHeader(string name, string value) => message.Headers.TryAddWithoutValidation(name, value);

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			Task.Run(Send);
			return new UnityWebRequestAsyncOperation(this);
		}

		async Task Send()
		{
			try
			{
				using HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead);
				long? length = response.Content.Headers.ContentLength;
				using Stream body = await response.Content.ReadAsStreamAsync();
				MemoryStream received = new MemoryStream();
				byte[] buffer = new byte[16384];
				int count;
				while ((count = await body.ReadAsync(buffer, 0, buffer.Length)) > 0)
				{
					received.Write(buffer, 0, count);
					if (length > 0) downloadProgress = (float)received.Length / length.Value;
				}
				downloadHandler.data = received.ToArray();
				if ((int)response.StatusCode >= 400) error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			downloadProgress = 1f;
			done = true;
		}
	}
}
