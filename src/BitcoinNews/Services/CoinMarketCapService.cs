/*
 * Fetches the latest cryptocurrency listings from the CoinMarketCap API, priced in USD, and maps
 * each entry to a TrendingCoinViewModel. The API key and base URL are read once in the constructor
 * and reused for every request. An error code in the response status, a missing data array, or any
 * exception while sending, parsing or converting all produce an empty list plus a console message
 * rather than an exception.
 */
using BitcoinNews.Model.ViewModel;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;

namespace BitcoinNews.Services;

public class CoinMarketCapService : ICoinMarketCapService
{
    private readonly HttpClient _httpClient;
    private readonly string _apiKey;
    private readonly string _baseUrl;

    public CoinMarketCapService(HttpClient httpClient, IConfiguration config)
    {
        _httpClient = httpClient;
        _apiKey = config["CoinMarketCap:ApiKey"];
        _baseUrl = config["CoinMarketCap:BaseUrl"];
    }

    public async Task<List<TrendingCoinViewModel>> GetTrendingCoinsAsync(int limit = 10)
    {
        try
        {
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri($"{_baseUrl}cryptocurrency/listings/latest?limit={limit}&convert=USD")
            };
            request.Headers.Add("X-CMC_PRO_API_KEY", _apiKey);
            request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            HttpResponseMessage response = await _httpClient.SendAsync(request);
            var json = await response.Content.ReadAsStringAsync();

            Console.WriteLine("📥 CoinMarketCap JSON Yanıtı:");
            Console.WriteLine(json);

            var parsed = JObject.Parse(json);
            var status = parsed["status"];
            // A missing status or error_code compares as null != 0, so it is handled the same as a
            // nonzero error code.
            if (status?["error_code"]?.Value<int>() != 0)
            {
                Console.WriteLine("❌ API HATASI: " + status?["error_message"]);
                return new List<TrendingCoinViewModel>();
            }

            var data = parsed["data"];
            if (data == null)
            {
                Console.WriteLine("⚠️ 'data' alanı null geldi.");
                return new List<TrendingCoinViewModel>();
            }

            // Take(limit) caps the result even if more entries arrive. The explicit casts throw on
            // missing or non-numeric fields, and the outer catch then discards the whole batch.
            // The image URL is built from each coin's numeric id.
            return data.Take(limit).Select(c => new TrendingCoinViewModel
            {
                Name = (string)c["name"],
                Symbol = (string)c["symbol"],
                Price = (decimal)c["quote"]["USD"]["price"],
                PercentChange24h = (decimal)c["quote"]["USD"]["percent_change_24h"],
                ImageUrl = $"https://s2.coinmarketcap.com/static/img/coins/64x64/{(int)c["id"]}.png"
            }).ToList();
        }
        catch (Exception ex)
        {
            Console.WriteLine("⚠️ CoinMarketCapService Exception: " + ex.Message);
            return new List<TrendingCoinViewModel>();
        }

    }
}
