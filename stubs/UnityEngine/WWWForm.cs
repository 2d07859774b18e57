// Stand-in for UnityEngine (Unity 4.x): WWWForm, form fields to POST with WWW: url-encoded when it holds only
// text fields, multipart/form-data once binary data is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		static int s_boundaryCount;

		List<string> m_fieldNames = new List<string>();
		List<byte[]> m_formData = new List<byte[]>();
		List<string> m_fileNames = new List<string>();
		List<string> m_types = new List<string>();
		bool m_containsFiles;
		string m_boundary;

		public WWWForm()
		{
			// Unity gives each form a random boundary, but this stub numbers them with a shared
			// counter, so the first form ends in 00000001.
			m_boundary = "DeathRunFormBoundary" + (++s_boundaryCount).ToString("D8");
		}

		public void AddField(string fieldName, string value)
		{
			m_fieldNames.Add(fieldName);
			m_fileNames.Add(null);
			m_formData.Add(Encoding.UTF8.GetBytes(value ?? ""));
			m_types.Add("text/plain; charset=\"utf-8\"");
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			m_containsFiles = true;
			m_fieldNames.Add(fieldName);
			m_fileNames.Add(fieldName + ".dat");
			m_formData.Add(contents ?? new byte[0]);
			m_types.Add("application/octet-stream");
		}

		internal Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> result = new Dictionary<string, string>();
				if (m_containsFiles)
					result["Content-Type"] = "multipart/form-data; boundary=\"" + m_boundary + "\"";
				else
					result["Content-Type"] = "application/x-www-form-urlencoded";
				return result;
			}
		}

		/// <summary>
		/// Internal here, while Unity makes data and headers public.
		/// </summary>
		internal byte[] data
		{
			get
			{
				MemoryStream stream = new MemoryStream();
				if (m_containsFiles)
				{
					for (int i = 0; i < m_formData.Count; i++)
					{
						StringBuilder part = new StringBuilder();
						part.Append("--").Append(m_boundary).Append("\r\n");
						part.Append("Content-Type: ").Append(m_types[i]).Append("\r\n");
						part.Append("Content-disposition: form-data; name=\"").Append(m_fieldNames[i]).Append('"');
						if (m_fileNames[i] != null)
							part.Append("; filename=\"").Append(m_fileNames[i]).Append('"');
						part.Append("\r\n\r\n");
						Write(stream, Encoding.UTF8.GetBytes(part.ToString()));
						Write(stream, m_formData[i]);
						Write(stream, Encoding.UTF8.GetBytes("\r\n"));
					}
					Write(stream, Encoding.UTF8.GetBytes("--" + m_boundary + "--\r\n"));
				}
				else
				{
					for (int i = 0; i < m_formData.Count; i++)
					{
						if (i > 0)
							stream.WriteByte((byte)'&');
						string pair = Uri.EscapeDataString(m_fieldNames[i]) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(m_formData[i]));
						Write(stream, Encoding.UTF8.GetBytes(pair));
					}
				}
				return stream.ToArray();
			}
		}

		static void Write(Stream stream, byte[] bytes)
		{
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
