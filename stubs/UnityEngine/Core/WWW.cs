// Stand-in for UnityEngine.WWW (Unity engine): a download. 'file://' URLs read the file; http(s) URLs make a real
// request in the background (10 s timeout), whose answer the player loop waits for at the start of the next frame;
// any failure sets error to its text, as offline. The body (the file, or the answer to a request) is then read at
// the start of each frame, BytesPerSecond of simulated time at most, so progress grows as a real download's does.
// LoadFromCacheOrDownload keeps what it downloaded in the Caching folder and reads it from there after, at once.
// No asset bundles exist here: assetBundle is always null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		static readonly List<Task> pending = new List<Task>();
		static readonly List<WWW> reading = new List<WWW>();

		// A modest mobile connection: 1 MB a second.
		public const int BytesPerSecond = 1 << 20;

		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool finished;
		string failure;
		byte[] data = new byte[0];
		Stream source;
		IDisposable answer;
		long length = -1;
		string cacheAs;
		readonly MemoryStream received = new MemoryStream();

		public WWW(string url) : this(url, (HttpContent)null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form == null ? null : form.ToContent(), null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData == null ? null : new ByteArrayContent(postData), headers)
		{
		}

		WWW(string url, HttpContent post, Dictionary<string, string> headers)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				Finish(null, "Malformed URL: " + url);
			}
			else if (uri.IsFile)
			{
				string path = uri.LocalPath;
				if (File.Exists(path))
				{
					Read(File.OpenRead(path), new FileInfo(path).Length, null);
				}
				else
				{
					Finish(null, "Couldn't open file " + path);
				}
			}
			else if (uri.Scheme == "http" || uri.Scheme == "https")
			{
				Task request = Task.Run(() => Send(uri, post, headers));
				lock (pending)
				{
					pending.Add(request);
				}
			}
			else
			{
				Finish(null, "Unsupported URL: " + url);
			}
		}

		async Task Send(Uri uri, HttpContent post, Dictionary<string, string> headers)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(post == null ? HttpMethod.Get : HttpMethod.Post, uri) { Content = post };
				if (post != null && post.Headers.ContentType == null)
				{
					post.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> h in headers)
					{
						if (post != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{
							post.Headers.Remove(h.Key);
							post.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
						else
						{
							request.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					}
				}
				HttpResponseMessage response = await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token).ConfigureAwait(false);
				if (response.IsSuccessStatusCode)
				{
					Read(await response.Content.ReadAsStreamAsync().ConfigureAwait(false), response.Content.Headers.ContentLength ?? -1, response);
				}
				else
				{
					using (response)
					{
						Finish(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false), (int)response.StatusCode + " " + response.ReasonPhrase);
					}
				}
			}
			catch (OperationCanceledException)
			{
				Finish(null, cancel.IsCancellationRequested ? "Aborted" : "Request timeout");
			}
			catch (Exception e)
			{
				Finish(null, e.Message);
			}
		}

		void Read(Stream stream, long size, IDisposable owner)
		{
			source = stream;
			length = size;
			answer = owner;
			lock (reading)
			{
				reading.Add(this);
			}
		}

		// Reads up to max bytes of the body; the download is done at its end.
		void Receive(int max)
		{
			byte[] chunk = new byte[Math.Min(max, 81920)];
			int n = 1;
			try
			{
				while (max > 0 && (n = source.Read(chunk, 0, Math.Min(max, chunk.Length))) > 0)
				{
					received.Write(chunk, 0, n);
					max -= n;
				}
			}
			catch (Exception e)
			{
				Close();
				Finish(null, e.Message);
				return;
			}
			if (n == 0)
			{
				Close();
				Finish(received.ToArray(), null);
				if (cacheAs != null)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(cacheAs));
					File.WriteAllBytes(cacheAs, data);
				}
			}
		}

		void Close()
		{
			lock (reading)
			{
				reading.Remove(this);
			}
			source.Dispose();
			if (answer != null)
			{
				answer.Dispose();
			}
		}

		void Finish(byte[] body, string error)
		{
			data = body ?? new byte[0];
			failure = error;
			finished = true;
		}

		public bool isDone { get { return finished; } }

		public float progress { get { return finished ? 1f : length > 0 ? (float)received.Length / length : 0f; } }

		public string error { get { return finished ? failure : null; } }

		public byte[] bytes { get { return finished ? data : new byte[0]; } }

		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		// A new texture holding the downloaded image each time.
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				LoadImageIntoTexture(t);
				return t;
			}
		}

		public AssetBundle assetBundle { get { return null; } }

		public void LoadImageIntoTexture(Texture2D tex)
		{
			if (finished && failure == null)
			{
				tex.LoadImage(data);
			}
		}

		public void Dispose()
		{
			if (!finished)
			{
				cancel.Cancel();
				if (source != null)
				{
					Close();
				}
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			string cached = Caching.PathOf(url, version);
			if (File.Exists(cached))
			{
				WWW stored = new WWW(new Uri(cached).AbsoluteUri);
				stored.Receive(int.MaxValue);
				return stored;
			}
			WWW download = new WWW(url);
			download.cacheAs = cached;
			return download;
		}

		// The player loop waits at each frame start for the requests begun before it.
		internal static void WaitForPending()
		{
			Task[] waiting;
			lock (pending)
			{
				waiting = pending.ToArray();
				pending.Clear();
			}
			if (waiting.Length > 0)
			{
				try
				{
					Task.WaitAll(waiting, TimeSpan.FromSeconds(15));
				}
				catch (AggregateException)
				{
				}
			}
		}

		// Reads a frame's worth of each body being downloaded.
		internal static void ReceiveAll(float seconds)
		{
			WWW[] now;
			lock (reading)
			{
				now = reading.ToArray();
			}
			foreach (WWW w in now)
			{
				w.Receive(Math.Max(1, (int)(BytesPerSecond * seconds)));
			}
		}

		internal static void ForgetPending()
		{
			lock (pending)
			{
				pending.Clear();
			}
			WWW[] left;
			lock (reading)
			{
				left = reading.ToArray();
			}
			foreach (WWW w in left)
			{
				w.Close();
			}
		}
	}
}
