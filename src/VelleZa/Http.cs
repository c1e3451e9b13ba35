using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace velleza.net
{
	public static class Http
	{
		static readonly HttpClient _client = new HttpClient();

		public static void load<T>(string url, Action<T> callback, Dynamic @params = null, bool post = false)
		{
			Task.Run(async () => {
				object result = null;
				try {
					if (url.StartsWith("//")) url = "http:" + url;
					var fields = @params == null ? new KeyValuePair<string, string>[0] : @params.Where(p => p.Value != null)
						.Select(p => new KeyValuePair<string, string>(p.Key, Convert.ToString(p.Value, CultureInfo.InvariantCulture))).ToArray();
					HttpResponseMessage response;
					if (post) {
						response = await _client.PostAsync(url, new FormUrlEncodedContent(fields));
					} else {
						if (fields.Length > 0) url += (url.Contains("?") ? "&" : "?") + string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
						response = await _client.GetAsync(url);
					}
					response.EnsureSuccessStatusCode();
					if (typeof(T) == typeof(byte[])) result = await response.Content.ReadAsByteArrayAsync();
					else result = await response.Content.ReadAsStringAsync();
				} catch (Exception) {
				}
				Velleza.Threading.RunOnGameThread(() => { if (callback != null) callback((T)result); });
			});
		}
	}
}
