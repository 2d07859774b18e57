// Stand-in for UnityEngine (Unity 4.x): WWW, an HTTP request (HttpClient) that runs in the background from the
// constructor on. As time is simulated, the network is too: asking isDone waits for the answer (the client's
// timeout bounds it), so a request is answered by the first frame that looks, and runs repeat. `yield return www`
// in a coroutine waits until isDone (UnityPlayer's coroutine runner checks isDone). error is set when nothing answers or the server answers with an error status. Only this machine is reached (127.0.0.1 / localhost): another host reports
// an error without any connection being made.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW
	{
		static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

		byte[] m_bytes;
		string m_error;
		volatile bool m_isDone;
		Task m_task;
		Texture2D m_texture;

		public WWW(string url)
		{
			Begin(url, null, null);
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Begin(url, postData, headers);
		}

		public WWW(string url, WWWForm form)
		{
			Begin(url, form.data, form.headers);
		}

		public bool isDone
		{
			get
			{
				if (m_task != null)
					m_task.Wait();
				return m_isDone;
			}
		}

		// null while running and on success
		public string error { get { return m_isDone ? m_error : null; } }

		public string text
		{
			get
			{
				if (!m_isDone || m_bytes == null)
					return "";
				return Encoding.UTF8.GetString(m_bytes);
			}
		}

		// the downloaded image as a texture of its size (nothing is decoded beyond the size)
		public Texture2D textureNonReadable
		{
			get
			{
				if (!m_isDone)
					return null;
				if (m_texture == null)
				{
					int width, height;
					if (!ImageSize(m_bytes, out width, out height))
					{
						// Unity shows a small "?" image for data that is not an image
						width = 8;
						height = 8;
					}
					m_texture = new Texture2D(width, height, TextureFormat.RGB24, false);
				}
				return m_texture;
			}
		}

		public static string UnEscapeURL(string s)
		{
			if (s == null)
				return null;
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		//----------------------------------------------------------------------------------------------
		void Begin(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
			{
				Finish(null, "malformed URL: " + url);
				return;
			}
			if (!uri.IsLoopback)
			{
				Finish(null, "Couldn't resolve host '" + uri.Host + "'");
				return;
			}

			HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
			if (postData != null)
				request.Content = new ByteArrayContent(postData);
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> header in headers)
				{
					if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
					{
						if (request.Content != null)
							request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
					else if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
					{
						request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
			}
			m_task = Task.Run(() => Send(request));
		}

		async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await s_client.SendAsync(request).ConfigureAwait(false))
				{
					byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (response.IsSuccessStatusCode)
						Finish(body, null);
					else
						Finish(body, (int)response.StatusCode + " " + response.ReasonPhrase);
				}
			}
			catch (TaskCanceledException)
			{
				Finish(null, "Request timeout");
			}
			catch (HttpRequestException e)
			{
				Finish(null, "Failed to connect to " + request.RequestUri.Authority + ": " + e.Message);
			}
			catch (Exception e)
			{
				Finish(null, e.Message);
			}
		}

		void Finish(byte[] bytes, string error)
		{
			m_bytes = bytes;
			m_error = error;
			m_isDone = true;
		}

		// width and height from a PNG or JPEG header
		static bool ImageSize(byte[] data, out int width, out int height)
		{
			width = height = 0;
			if (data == null)
				return false;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				return width > 0 && height > 0;
			}
			if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < data.Length)
				{
					if (data[i] != 0xFF) { i++; continue; }
					byte marker = data[i + 1];
					int length = (data[i + 2] << 8) | data[i + 3];
					bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
					if (sof)
					{
						height = (data[i + 5] << 8) | data[i + 6];
						width = (data[i + 7] << 8) | data[i + 8];
						return width > 0 && height > 0;
					}
					i += 2 + length;
				}
			}
			return false;
		}
	}
}
