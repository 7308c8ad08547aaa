using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace BelveTec
{
	/// <summary>
	/// One call to the game's REST server (Parse's REST API), sent by RPConnector.SendRequest.
	/// </summary>
	public class RPRequest
	{
		public const string BaseURLSetting = "MULTISPIN_REST_BASE";
		public const string DefaultBaseURL = "http://127.0.0.1:1337/parse";

		private static string baseURL;

		/// <summary>
		/// The server's address: the setting MULTISPIN_REST_BASE, else the server on this machine.
		/// </summary>
		public static string BaseURL
		{
			get
			{
				if (baseURL == null)
				{
					string configured = Environment.GetEnvironmentVariable(BaseURLSetting);
					baseURL = string.IsNullOrEmpty(configured) ? DefaultBaseURL : configured.TrimEnd('/');
				}
				return baseURL;
			}
			set
			{
				baseURL = value == null ? null : value.TrimEnd('/');
			}
		}

		public string URL { get; private set; }
		public byte[] PostData { get; private set; }
		public Dictionary<string, string> Headers { get; private set; }

		public string Error { get; internal set; }
		public Dictionary<string, object> Result { get; private set; }

		/// <summary>
		/// A GET of path (under BaseURL) when body is null, else a POST of body as JSON; Parse reads
		/// "_method" in the body for the other verbs.
		/// </summary>
		public RPRequest(string path, Dictionary<string, object> body)
		{
			URL = BaseURL + path;
			Headers = new Dictionary<string, string>();
			if (body != null)
			{
				PostData = Encoding.UTF8.GetBytes(MiniJSON.Json.Serialize(body));
				SetHeader("Content-Type", "application/json");
			}
		}

		public void SetHeader(string name, string value)
		{
			if (value == null)
			{
				Headers.Remove(name);
				return;
			}
			Headers[name] = value;
		}

		public void SetResults(WWW www)
		{
			string text = www.text;
			Result = string.IsNullOrEmpty(text) ? null : MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
			Error = www.error;

			if (Result != null && Result.ContainsKey("error"))
			{
				string message = Convert.ToString(Result["error"]);
				if (Result.ContainsKey("code"))
				{
					message = Result["code"] + ": " + message;
				}
				Error = message;
			}
			else if (string.IsNullOrEmpty(Error) && Result == null)
			{
				Error = "No reply from " + URL;
			}
		}
	}
}
