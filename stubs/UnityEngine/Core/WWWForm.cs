// Stand-in for UnityEngine.WWWForm (Unity engine): form fields for a POST; sent url-encoded, or as multipart
// form data once it holds binary data.
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<string[]> fileNames = new List<string[]>();
		readonly List<byte[]> files = new List<byte[]>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			fileNames.Add(new[] { fieldName, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream" });
			files.Add(contents ?? new byte[0]);
		}

		internal HttpContent ToContent()
		{
			if (files.Count == 0)
			{
				return new FormUrlEncodedContent(fields);
			}
			MultipartFormDataContent multipart = new MultipartFormDataContent();
			foreach (KeyValuePair<string, string> f in fields)
			{
				multipart.Add(new StringContent(f.Value), f.Key);
			}
			for (int i = 0; i < files.Count; i++)
			{
				ByteArrayContent file = new ByteArrayContent(files[i]);
				file.Headers.ContentType = MediaTypeHeaderValue.Parse(fileNames[i][2]);
				multipart.Add(file, fileNames[i][0], fileNames[i][1]);
			}
			return multipart;
		}
	}
}
