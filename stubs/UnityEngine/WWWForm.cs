// Stand-in for the Unity engine (UnityEngine.WWWForm): a real HTML form body, url-encoded, or multipart once it holds binary data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		private readonly List<(string name, byte[] value, string fileName, string mimeType)> _fields = new List<(string, byte[], string, string)>();
		private readonly string _boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N");
		private bool _multipart;

		/// <summary>
		/// In this stub a null value is sent as an empty field, whereas Unity's WWWForm passes the
		/// string straight to the encoder, which throws ArgumentNullException on null.
		/// </summary>
		public void AddField(string fieldName, string value)
		{
			_fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? string.Empty), null, null));
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			_multipart = true;
			_fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
		}

		public Dictionary<string, string> headers
		{
			get
			{
				return new Dictionary<string, string>
				{
					{ "Content-Type", _multipart ? "multipart/form-data; boundary=\"" + _boundary + "\"" : "application/x-www-form-urlencoded" }
				};
			}
		}

		public byte[] data
		{
			get
			{
				if (!_multipart)
				{
					var body = new StringBuilder();
					foreach (var entry in _fields)
					{
						if (body.Length > 0)
						{
							body.Append('&');
						}
						body.Append(WebUtility.UrlEncode(entry.name)).Append('=').Append(WebUtility.UrlEncode(Encoding.UTF8.GetString(entry.value)));
					}
					return Encoding.UTF8.GetBytes(body.ToString());
				}
				using (var stream = new MemoryStream())
				{
					foreach (var entry in _fields)
					{
						var head = new StringBuilder();
						head.Append("--").Append(_boundary).Append("\r\n");
						head.Append("Content-Disposition: form-data; name=\"").Append(entry.name).Append('"');
						if (entry.fileName != null)
						{
							head.Append("; filename=\"").Append(entry.fileName).Append('"');
						}
						head.Append("\r\nContent-Type: ").Append(entry.mimeType ?? "text/plain; charset=\"utf-8\"").Append("\r\n\r\n");
						write(stream, head.ToString());
						stream.Write(entry.value, 0, entry.value.Length);
						write(stream, "\r\n");
					}
					write(stream, "--" + _boundary + "--\r\n");
					return stream.ToArray();
				}
			}
		}

		private static void write(Stream stream, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
