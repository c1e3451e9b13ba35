using System;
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
					string query = @params == null ? "" : string.Join("&", @params.Where(p => p.Value != null)
						.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
					if (query != "" && !post) url += (url.Contains("?") ? "&" : "?") + query;
					var response = post ? await _client.PostAsync(url, new StringContent(query, null, "application/x-www-form-urlencoded")) : await _client.GetAsync(url);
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
