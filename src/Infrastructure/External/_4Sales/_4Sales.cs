/*
 * Uploads a base64 document to an external platform in two HTTP steps. LoginGalledorAsync posts the
 * integration user and password read from IParametroRepository and extracts a bearer token, then
 * EnviarArquivoBase64GalledorAsync posts the file with that token. Both take the same integer
 * environment code, which ResolveAmbiente turns into an Ambiente value; that value selects the
 * Origin header and both URLs from Endpoints. Every outcome, success or failure, is written by
 * LogInfoAsync to a daily text file whose folder also comes from the repository. Failures are
 * never thrown to the caller: they become a false result or a failed GenericCommandResult.
 */
using BrasaLia.Domain.Interfaces.Database.Repository;
using BrasaLia.Domain.Interfaces.Infrastructure.External;
using BrasaLia.Domain.Commands;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrasaLia.Domain.ExternalResult._4Sales;
using System.Net;
using BrasaLia.Infrastructure.Helpers;
using System.Text;

namespace BrasaLia.Infrastructure.External._4Sales
{
    public class _4Sales : I4Sales
    {
        /// <summary>
        /// Queried on every login for the credentials and on every log write for the folder path.
        /// </summary>
        private IParametroRepository _parametroRepository;

        public _4Sales(IParametroRepository parametroRepository)
        {
            _parametroRepository = parametroRepository;
        }

        /// <summary>
        /// Only integer codes that are defined members of Ambiente are cast; any other code, such
        /// as one outside the enum, resolves to Homologacao, so an unknown value never selects the
        /// production endpoints.
        /// </summary>
        private static Ambiente ResolveAmbiente(int tipoDeAmbiente) =>
            Enum.IsDefined(typeof(Ambiente), tipoDeAmbiente) ? (Ambiente)tipoDeAmbiente : Ambiente.Homologacao; // default seguro

        /// <summary>
        /// Label placed in log entries and error data only; it is never part of a request.
        /// </summary>
        private static string MapAmbiente(Ambiente a) => a switch
        {
            Ambiente.Homologacao => "Homologação",
            Ambiente.Producao => "Produção",
            _ => "Desconhecido"
        };

        /// <summary>
        /// Returns the Origin header value and the login and upload URLs as one triple; the discard
        /// arm repeats the homologation set, so an undefined Ambiente still gets a complete triple.
        /// </summary>
        private static (string origin, string login, string upload) Endpoints(Ambiente a) => a switch
        {
            Ambiente.Homologacao => (
                "integracao.homolog.4sales.example",
                "https://integracao.homolog.api.4sales.example/v1/login",
                "https://integracao.homolog.api.4sales.example/v1/file/documents/base64"
            ),
            Ambiente.Producao => (
                "integracao.4sales.example",
                "https://integracao.api.4sales.example/v1/login",
                "https://integracao.api.4sales.example/v1/file/documents/base64"
            ),
            _ => (
                "integracao.homolog.4sales.example",
                "https://integracao.homolog.api.4sales.example/v1/login",
                "https://integracao.homolog.api.4sales.example/v1/file/documents/base64"
            )
        };

        /// <summary>
        /// On success, Data holds an GalledorAuthResult; on failure, it holds the same object that
        /// was logged. The codes separate three cases: a non-success status or empty body
        /// (VTN0001), a response without a token (VTN0002), and any exception, including unparsable
        /// JSON (VTN0003).
        /// </summary>
        private async Task<GenericCommandResult> LoginGalledorAsync(int tipoDeAmbiente)
        {
            var ambiente = ResolveAmbiente(tipoDeAmbiente);
            // Only the origin and login URL are needed here, so the upload URL is discarded.
            var (origin, url, _) = Endpoints(ambiente);

            try
            {
                var usuario = _parametroRepository.UsuarioIntegracao4SalesGalledor();
                var senha = _parametroRepository.SenhaIntegracao4SalesGalledor();

                using var client = new HttpClient();
                client.DefaultRequestHeaders.Add("Origin", origin);

                var payload = new { emailOrUsername = usuario, password = senha };
                var jsonPayload = JsonConvert.SerializeObject(payload);
                // Logs and error results get this copy, with the password replaced by asterisks;
                // the real password appears only in the request body.
                var payloadLog = JsonConvert.SerializeObject(new { emailOrUsername = usuario, password = "***" });
                var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

                var response = await client.PostAsync(url, content);
                string responseContent = await response.Content.ReadAsStringAsync();

                // An empty body counts as failure even with a 2xx status, because the token is
                // read from it below.
                if (string.IsNullOrWhiteSpace(responseContent) || !response.IsSuccessStatusCode)
                {
                    var logErro = new
                    {
                        payload = payloadLog,
                        statusCode = response.StatusCode,
                        body = responseContent,
                        Ambiente = MapAmbiente(ambiente)
                    };
                    await LogInfoAsync("Erro na autenticação Galledor", logErro, "Galledor");
                    return new GenericCommandResult(false, "(VTN0001) - Falha na autenticação", logErro);
                }

                var jObject = JObject.Parse(responseContent);
                // The token is expected at token.token in the response; a missing key yields null
                // through the ?. chain and is reported as VTN0002 instead of throwing.
                var token = jObject["token"]?["token"]?.ToString();
                if (string.IsNullOrWhiteSpace(token))
                {
                    var logSemToken = new
                    {
                        payload = payloadLog,
                        statusCode = response.StatusCode,
                        body = responseContent,
                        Ambiente = MapAmbiente(ambiente)
                    };
                    await LogInfoAsync("Token ausente após autenticação Galledor", logSemToken, "Galledor");
                    return new GenericCommandResult(false, "(VTN0002) - Token de autenticação ausente", logSemToken);
                }

                // Only Token is checked; the type, user fields and profile stay null when absent.
                var authResult = new GalledorAuthResult
                {
                    Token = token,
                    TokenType = jObject["token"]?["type"]?.ToString(),
                    NomeUsuario = jObject["user"]?["name"]?.ToString(),
                    Email = jObject["user"]?["email"]?.ToString(),
                    Perfil = jObject["user"]?["profile"]?.ToString(),
                    Expiracao = DateTimeOffset
                        .FromUnixTimeSeconds((long?)jObject["exp"] ?? DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                        .DateTime
                };

                return new GenericCommandResult(true, "Autenticação bem-sucedida", authResult);
            }
            catch (Exception ex)
            {
                var logErro = new
                {
                    erro = ex.Message,
                    stack = ex.StackTrace,
                    Ambiente = MapAmbiente(ambiente)
                };
                await LogInfoAsync("Exceção no LoginAsync (Galledor)", logErro, "Galledor");
                return new GenericCommandResult(false, "(VTN0003) - Erro inesperado ao autenticar na Galledor", logErro);
            }
        }

        /// <summary>
        /// Logs in again on every call, so no token is reused between uploads. Returns true only
        /// when the upload endpoint answers with a success status; the environment is resolved
        /// before the try so the catch can still label its log entry.
        /// </summary>
        public async Task<bool> EnviarArquivoBase64GalledorAsync(string base64String, string nomeArquivo, string tipo, int tipoDeAmbiente)
        {
            var ambiente = ResolveAmbiente(tipoDeAmbiente);
            var ep = Endpoints(ambiente);

            try
            {
                // The raw code is passed, and LoginGalledorAsync resolves it the same way, so login
                // and upload always hit the same environment.
                var authResult = await LoginGalledorAsync(tipoDeAmbiente);
                // A failed login has already been logged inside LoginGalledorAsync, so this path
                // returns without a second entry.
                if (!authResult.Success)
                    return false;

                // Covers a successful result whose Data is not an GalledorAuthResult or carries an
                // empty token.
                if (authResult.Data is not GalledorAuthResult auth || string.IsNullOrWhiteSpace(auth.Token))
                {
                    await LogInfoAsync("Falha ao autenticar na API Galledor", new
                    {
                        Metodo = "EnviarArquivoBase64GalledorAsync",
                        Data = DateTimeOffset.Now,
                        Ambiente = MapAmbiente(ambiente)
                    }, "Galledor");
                    return false;
                }

                using var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", auth.Token);
                httpClient.DefaultRequestHeaders.Add("Origin", ep.origin);

                // tipo is lower-cased before sending; a null tipo throws here and ends in the
                // exception branch, returning false.
                var payload = new
                {
                    file = base64String,
                    type = tipo.ToLowerInvariant(),
                    filename = nomeArquivo
                };

                var jsonPayload = JsonConvert.SerializeObject(payload);
                var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

                var uploadResponse = await httpClient.PostAsync(ep.upload, content);
                var uploadResponseContent = await uploadResponse.Content.ReadAsStringAsync();

                // The success status alone decides the outcome; the body is parsed only to log the
                // returned url, which stays null if the body is not JSON or deserializes to null.
                if (uploadResponse.IsSuccessStatusCode)
                {
                    GalledorUploadResult? result = null;
                    try { result = JsonConvert.DeserializeObject<GalledorUploadResult>(uploadResponseContent); } catch (JsonException) { }

                    await LogInfoAsync("Envio de arquivo Galledor bem-sucedido", new
                    {
                        Metodo = "EnviarArquivoBase64GalledorAsync",
                        Arquivo = nomeArquivo,
                        Tipo = tipo,
                        URL_Retorno = result?.url,
                        URL_Upload = ep.upload,
                        Data = DateTimeOffset.Now,
                        Ambiente = MapAmbiente(ambiente)
                    }, "Galledor");

                    return true;
                }

                // A non-success response logs its status and raw body before returning false.
                await LogInfoAsync("Erro na resposta da API Galledor", new
                {
                    Metodo = "EnviarArquivoBase64GalledorAsync",
                    Arquivo = nomeArquivo,
                    Tipo = tipo,
                    Status = uploadResponse.StatusCode,
                    Erro = uploadResponseContent,
                    Data = DateTimeOffset.Now,
                    Ambiente = MapAmbiente(ambiente)
                }, "Galledor");

                return false;
            }
            catch (Exception ex)
            {
                await LogInfoAsync("Exceção no envio para API Galledor", new
                {
                    Metodo = "EnviarArquivoBase64GalledorAsync",
                    Arquivo = nomeArquivo,
                    Tipo = tipo,
                    Erro = ex.Message,
                    StackTrace = ex.StackTrace,
                    Data = DateTimeOffset.Now,
                    Ambiente = MapAmbiente(ambiente)
                }, "Galledor");

                return false;
            }
        }

        /// <summary>
        /// Appends one entry to today's file for the given integracao, first deleting that
        /// integration's files older than 15 days. The login and upload paths also call it. Any
        /// error is shown through TextPrintingHelper instead of thrown, so a logging problem never
        /// fails the caller's operation.
        /// </summary>
        public async Task LogInfoAsync(string titulo, object conteudo, string integracao)
        {
            try
            {
                // Caminho configurado via parâmetro 464
                string caminhoLog = _parametroRepository.CaminhoLogIntegracao4SalesGalledor();
                // An empty path or a lone backslash counts as unconfigured. The entry is then
                // dropped after a message and a three-second pause.
                if (string.IsNullOrWhiteSpace(caminhoLog) || caminhoLog == @"\")
                {
                    TextPrintingHelper.SimplesMensagem(
                        "Erro",
                        "Não foi possível identificar o caminho de gravação do log. Verifique se o parâmetro de implantação 464 está devidamente configurado.",
                        false
                    );
                    await Task.Delay(3000);
                    return;
                }

                // Garante pasta
                if (!Directory.Exists(caminhoLog))
                    Directory.CreateDirectory(caminhoLog);

                // Retenção: apagar arquivos do prefixo com última modificação > 15 dias
                var agoraUtc = DateTime.UtcNow;
                // This UTC cut-off is compared with each file's UTC last-write time. A file last
                // written 16 days ago is deleted; one written 14 days ago stays.
                var limite = agoraUtc.AddDays(-15);
                // This list records only files whose deletion failed, each with its error message;
                // files deleted successfully are not recorded.
                var logsRemovidos = new List<object>();

                // The pattern includes the integracao name, so logs of other integrations in the
                // same folder are never touched.
                var todos = Directory.EnumerateFiles(caminhoLog, $"4Sales&{integracao}-logs-*.txt");
                foreach (var arq in todos)
                {
                    try
                    {
                        var dataRef = File.GetLastWriteTimeUtc(arq);
                        if (dataRef < limite)
                            File.Delete(arq);
                    }
                    catch (Exception exDel)
                    {
                        // A file that cannot be deleted is skipped so the rest are still checked,
                        // and the failure appears in this entry's Limpeza section.
                        logsRemovidos.Add(new { Arquivo = arq, Erro = exDel.Message });
                    }
                }

                // Arquivo do dia
                string data = DateTime.Now.ToString("yyyy-MM-dd");
                // The file name uses the local date while retention uses UTC write times; because
                // entries are appended, all calls on one local day share one file.
                string logFilePath = Path.Combine(caminhoLog, $"4Sales&{integracao}-logs-{data}.txt");

                // Monta log
                var logInfo = new
                {
                    Titulo = titulo,
                    Data = DateTime.Now,
                    Conteudo = conteudo,
                    Limpeza = new
                    {
                        DiasDeRetencao = 15,
                        DataCorteUtc = limite,
                        FalhasDeExclusao = logsRemovidos.Count > 0 ? logsRemovidos : null
                    }
                };

                // Each entry is a framed block with the time and title, followed by the whole
                // logInfo as indented JSON, so the title and time appear twice.
                var sb = new StringBuilder()
                    .AppendLine("===============================================")
                    .AppendLine($"🕒 {DateTime.Now:yyyy-MM-dd HH:mm:ss}")
                    .AppendLine($"📌 {titulo}")
                    .AppendLine("📄 Conteúdo:")
                    .AppendLine(JsonConvert.SerializeObject(logInfo, Formatting.Indented))
                    .AppendLine("===============================================\n");

                // Grava sem abrir/fechar manualmente
                await File.AppendAllTextAsync(logFilePath, sb.ToString());
            }
            catch (Exception ex)
            {
                TextPrintingHelper.SimplesMensagem(
                    "Erro",
                    $"Falha ao gravar/limpar o log 4Sales: {ex.Message}",
                    false
                );
            }
        }
    }
}
