// Stand-in for UnityEngine.WWW (Unity engine): a download. 'file://' URLs read the file; http(s) URLs make a real
// request in the background (10 s timeout), which the player loop waits for at the start of the next frame; any
// failure sets error to its text, as offline. No asset bundles exist here: assetBundle is always null.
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

		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool finished;
		string failure;
		byte[] data = new byte[0];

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
				Finish(File.Exists(path) ? File.ReadAllBytes(path) : null, File.Exists(path) ? null : "Couldn't open file " + path);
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
				using (HttpResponseMessage response = await Http.SendAsync(request, cancel.Token).ConfigureAwait(false))
				{
					byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					Finish(body, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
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

		void Finish(byte[] body, string error)
		{
			data = body ?? new byte[0];
			failure = error;
			finished = true;
		}

		public bool isDone { get { return finished; } }

		public float progress { get { return finished ? 1f : 0f; } }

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
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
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

		internal static void ForgetPending()
		{
			lock (pending)
			{
				pending.Clear();
			}
		}
	}
}
