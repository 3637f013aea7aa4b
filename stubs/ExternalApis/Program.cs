/*
 * Stand-in for the outside services that BrasaLia posts to, served on this machine: 4Sales (login
 * and Base64 upload), GoFind (invoices and stock reposition) and the control service (execution
 * reports). Each checks what the real service checks (credentials, bearer token, API key, body
 * shape) and stores every accepted body as a file under StorageFolder/<host>/, where a test or a
 * person reads what arrived. Settings are in appsettings.json.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;

const string FourSalesHomolog = "integracao.homolog.api.4sales.example";
const string FourSalesProducao = "integracao.api.4sales.example";
const string GoFindHost = "app.gofind.online";
const string ControlHost = "control-api.example";

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
var certificado = X509Certificate2.CreateFromPemFile(config["Certificate:Pem"]!, config["Certificate:Key"]!);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.ListenAnyIP(80);
    kestrel.ListenAnyIP(443, listen => listen.UseHttps(certificado));
});

var app = builder.Build();
var pasta = config["StorageFolder"]!;
var usuarios = config.GetSection("FourSales:Users").GetChildren().ToDictionary(u => u.Key, u => u.Value);
var tokens = new ConcurrentDictionary<string, string>();

async Task<string> Guardar(HttpRequest request, string nome, string conteudo)
{
    var destino = Path.Combine(pasta, request.Host.Host);
    Directory.CreateDirectory(destino);
    var arquivo = Path.Combine(destino, nome);
    await File.WriteAllTextAsync(arquivo, conteudo);
    return arquivo;
}

string Carimbo(string prefixo) => $"{prefixo}-{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.json";

async Task<JsonNode?> LerJson(HttpRequest request)
{
    try { return JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()); }
    catch (JsonException) { return null; }
}

// 4Sales: login with the configured user and password, answered with a random bearer token.
app.MapPost("/v1/login", async (HttpRequest request) =>
{
    var corpo = await LerJson(request);
    var usuario = (string?)corpo?["emailOrUsername"];
    var senha = (string?)corpo?["password"];
    if (usuario == null || !usuarios.TryGetValue(usuario, out var esperada) || esperada != senha)
        return Results.Json(new { message = "Invalid user credentials" }, statusCode: 401);

    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens[token] = usuario;
    return Results.Json(new
    {
        token = new { type = "bearer", token },
        user = new { name = usuario, email = usuario, profile = "integration" },
        exp = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds()
    });
}).RequireHost(FourSalesHomolog, FourSalesProducao);

// 4Sales: Base64 upload, stored decoded under the file name sent.
app.MapPost("/v1/file/documents/base64", async (HttpRequest request) =>
{
    var autorizacao = request.Headers.Authorization.ToString();
    if (!autorizacao.StartsWith("Bearer ") || !tokens.ContainsKey(autorizacao["Bearer ".Length..]))
        return Results.Json(new { message = "Unauthorized" }, statusCode: 401);

    var corpo = await LerJson(request);
    var nome = Path.GetFileName((string?)corpo?["filename"] ?? string.Empty);
    byte[] bytes;
    try { bytes = Convert.FromBase64String((string?)corpo?["file"] ?? string.Empty); }
    catch (FormatException) { return Results.BadRequest(new { message = "file is not Base64" }); }
    if (nome.Length == 0)
        return Results.BadRequest(new { message = "filename is required" });

    var destino = Path.Combine(pasta, request.Host.Host);
    Directory.CreateDirectory(destino);
    await File.WriteAllBytesAsync(Path.Combine(destino, nome), bytes);
    var chave = $"documents/{(string?)corpo?["type"]}/{nome}";
    return Results.Json(new { url = $"https://{request.Host.Host}/files/{Uri.EscapeDataString(chave)}", key = chave });
}).RequireHost(FourSalesHomolog, FourSalesProducao);

bool ChaveGoFind(HttpRequest request) => request.Headers["X-Api-Key"] == config["GoFind:ApiKey"];

// GoFind: invoices, a JSON array.
app.MapPost("/api/subscribe/invoice", async (HttpRequest request) =>
{
    if (!ChaveGoFind(request))
        return Results.Json(new { message = "Invalid API key" }, statusCode: 401);
    if (await LerJson(request) is not JsonArray notas)
        return Results.BadRequest(new { message = "Body must be a JSON array of invoices" });

    await Guardar(request, Carimbo("invoice"), notas.ToJsonString());
    return Results.Json(new { received = notas.Count });
}).RequireHost(GoFindHost);

// GoFind: stock reposition, {"products":[...]} of at most 100 items.
app.MapPost("/api/subscribe/product-stock-reposition", async (HttpRequest request) =>
{
    if (!ChaveGoFind(request))
        return Results.Json(new { message = "Invalid API key" }, statusCode: 401);
    var corpo = await LerJson(request);
    if (corpo?["products"] is not JsonArray produtos)
        return Results.BadRequest(new { message = "Body must be {\"products\":[...]}" });
    if (produtos.Count > 100)
        return Results.BadRequest(new { message = "At most 100 products per request" });

    await Guardar(request, Carimbo("product-stock-reposition"), corpo.ToJsonString());
    return Results.Json(new { received = produtos.Count });
}).RequireHost(GoFindHost);

// Control service: one execution report per run.
app.MapPost("/Report/Execucao", async (HttpRequest request) =>
{
    if (request.Headers["X-API-KEY"] != config["Control:ApiKey"])
        return Results.Json(new { message = "Invalid API key" }, statusCode: 401);
    if (await LerJson(request) is not JsonObject relatorio)
        return Results.BadRequest(new { message = "Body must be a JSON object" });

    await Guardar(request, Carimbo("execucao"), relatorio.ToJsonString());
    return Results.Ok(new { ok = true });
}).RequireHost(ControlHost);

app.Run();
