// Stand-in, for this machine only, for the three outside web APIs that BitcoinNews calls, with only
// what its services call: CoinMarketCap's latest listings, GNews search and OpenRouter's chat
// completions. Coins and articles come from coins.json and articles.json beside this file; the chat
// answer is no language model's, only a text worked out from the request.
using System.Text.Json;
using System.Text.Json.Nodes;

var app = WebApplication.Create(args);

JsonArray Load(string file) => JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, file)),
    documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsArray();

// CoinMarketCap: GET v1/cryptocurrency/listings/latest?limit=N&convert=USD with the X-CMC_PRO_API_KEY header.
app.MapGet("/v1/cryptocurrency/listings/latest", (HttpRequest request, int limit) =>
{
    if (string.IsNullOrEmpty(request.Headers["X-CMC_PRO_API_KEY"]))
        return Results.Json(new { status = new { error_code = 1002, error_message = "API key missing." } }, statusCode: 401);
    var coins = Load("coins.json").Take(limit).Select(c => c.DeepClone()).ToArray();
    return Results.Json(new { status = new { error_code = 0, error_message = (string)null }, data = new JsonArray(coins) });
});

// GNews: GET api/v4/search?q=...&lang=en&token=...; articles whose title or description holds q.
app.MapGet("/api/v4/search", (HttpRequest request) =>
{
    if (string.IsNullOrEmpty(request.Query["token"]))
        return Results.Json(new { errors = new[] { "API key missing." } }, statusCode: 401);
    string q = request.Query["q"];
    var articles = Load("articles.json")
        .Where(a => $"{a["title"]} {a["description"]}".Contains(q ?? "", StringComparison.OrdinalIgnoreCase))
        .Select(a => a.DeepClone()).ToArray();
    return Results.Json(new { totalArticles = articles.Length, articles = new JsonArray(articles) });
});

// OpenRouter: POST api/v1/chat/completions with a bearer key; the answer names the model and the
// user message's line count and first line.
app.MapPost("/api/v1/chat/completions", async (HttpRequest request) =>
{
    var auth = request.Headers.Authorization.ToString();
    if (!auth.StartsWith("Bearer ") || auth[7..].Trim() == "")
        return Results.Json(new { error = new { code = 401, message = "No auth credentials found" } }, statusCode: 401);
    var body = await JsonNode.ParseAsync(request.Body);
    var model = (string)body["model"];
    var lines = ((string)body["messages"].AsArray().Last(m => (string)m["role"] == "user")["content"]).Split('\n');
    var answer = $"[{model} stand-in] {lines.Length} line(s) received; the first: {lines[0]}";
    return Results.Json(new { model, choices = new[] { new { index = 0, message = new { role = "assistant", content = answer } } } });
});

app.Run();
