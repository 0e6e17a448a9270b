/*
 * Sends a single user message to an OpenRouter-style chat completions endpoint and returns the
 * model's reply text. Send failures, non-success statuses and JSON parse failures come back as
 * readable strings instead of being thrown. AnalyzeNewsAsync turns a list of headline titles into
 * one prompt and hands it to AskQuestionAsync. The key, model and endpoint are read from
 * configuration on every call, not cached at construction.
 */
using BitcoinNews.Services.Interfaces;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace BitcoinNews.Services
{
    public class AIService : IAIService
    {
        private readonly IConfiguration _config;
        private readonly HttpClient _httpClient;
        public AIService(IConfiguration config, HttpClient httpClient)
        {
            _config = config;
            _httpClient = httpClient;
        }

        public async Task<string> AskQuestionAsync(string question)
        {
            var apiKey = _config["OpenRouter:ApiKey"];
            var model = _config["OpenRouter:Model"];
            var referer = "https://app-portal.example";
            // Only the endpoint has a fallback URL. The key and model are passed on as whatever
            // configuration returns, including null when absent.
            var endpoint = _config["OpenRouter:Endpoint"] ?? "https://openrouter.ai/api/v1/chat/completions";

            // Serializes to {"model":...,"messages":[{"role":"user","content":...}]}, a one-turn
            // conversation with no system message.
            var requestBody = new
            {
                model = model,
                messages = new[]
                {
            new { role = "user", content = question }
        }
            };

            var request = new HttpRequestMessage(HttpMethod.Post, endpoint)
            {
                Content = new StringContent(JsonConvert.SerializeObject(requestBody), System.Text.Encoding.UTF8, "application/json")
            };

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
            request.Headers.Add("HTTP-Referer", referer);
            request.Headers.Add("X-Title", "BitcoinNews AI");

            HttpResponseMessage response;
            try
            {
                response = await _httpClient.SendAsync(request);
            }
            catch (Exception ex)
            {
                return "❌ API bağlantı hatası: " + ex.Message;
            }

            var jsonResponse = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                // A body that begins with "<" is reported as HTML and cut to its first 300
                // characters. A 5,000-character page yields 300 characters; a 120-character one is
                // kept whole.
                if (jsonResponse.TrimStart().StartsWith("<"))
                    return "❌ API HTML döndürdü. Yanıt:\n" + jsonResponse.Substring(0, Math.Min(300, jsonResponse.Length));
                return $"❌ API Hatası: {response.StatusCode} - {jsonResponse}";
            }

            try
            {
                // Reads the reply from choices[0].message.content. Only JsonException is turned
                // into a message here.
                dynamic parsed = JsonConvert.DeserializeObject(jsonResponse);
                return parsed.choices[0].message.content.ToString();
            }
            catch (JsonException ex)
            {
                return "❌ JSON ayrıştırma hatası: " + ex.Message + "\nYanıt:\n" + jsonResponse.Substring(0, Math.Min(300, jsonResponse.Length));
            }
        }


        public async Task<string> AnalyzeNewsAsync(List<string> titles)
        {
            if (titles == null || titles.Count == 0)
                return "⚠️ Haber başlığı bulunamadı.";

            // For titles ["A","B"] the prompt is the instruction line followed by "\n- A\n- B",
            // one bullet per title.
            var prompt = "Aşağıdaki Bitcoin haber başlıklarını analiz et ve piyasa hakkında genel bir çıkarım yap:\n- " + string.Join("\n- ", titles);
            return await AskQuestionAsync(prompt);
        }
    }
}
