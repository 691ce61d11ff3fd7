// Stand-in for Unity's WWW and WWWForm: a real HTTP POST of the form fields.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
	}

	public sealed class WWW : IDisposable
	{
		static readonly HttpClient _http = new HttpClient();
		readonly CancellationTokenSource _cancel = new CancellationTokenSource();
		volatile bool _done;

		public WWW(string url, WWWForm form)
		{
			_ = Post(url, form);
		}

		async Task Post(string url, WWWForm form)
		{
			try
			{
				var response = await _http.PostAsync(url, new FormUrlEncodedContent(form.fields), _cancel.Token);
				text = await response.Content.ReadAsStringAsync();
				if ((int)response.StatusCode >= 400) error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			_done = true;
		}

		public bool isDone => _done;
		/// <summary>Null on success; a message on a transport failure or an HTTP status of 400 and up.</summary>
		public string error { get; private set; }
		public string text { get; private set; } = string.Empty;

		/// <summary>Cancels a request that is still running.</summary>
		public void Dispose() => _cancel.Cancel();
	}
}
