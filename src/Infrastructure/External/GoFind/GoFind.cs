/*
 * Pushes invoice JSON and stock-replenishment lists to a remote analytics API, authenticating with
 * a key read from the parameter repository, and records every step on disk. Both public send
 * methods follow one path: check the key and the input, save a snapshot of the payload, post it up
 * to three times with growing waits on throttling or server errors, then save the response with
 * the request and add a summary entry to a daily text log. SalvarJsonAsync and LogInfoAsync read
 * the log folder from the repository on every call. Each send builds its own HTTP client, and that
 * client refuses any server certificate that fails validation.
 */
using BrasaLia.Domain.Interfaces.Infrastructure.External;
using BrasaLia.Infrastructure.Helpers;
using static BrasaLia.Domain.Models.GoFind.StockGoFind;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using JsonSerializer = System.Text.Json.JsonSerializer;

using BrasaLia.Domain.Interfaces.Database.Repository;

namespace BrasaLia.Infrastructure.External.GoFind
{
    /// <summary>
    /// Holds only the parameter repository. Every send creates and disposes its own HttpClient, so
    /// an instance keeps no connection state between calls.
    /// </summary>
    public class GoFind : IGoFind
    {
        /// <summary>
        /// Source of the API key and of the log folder. Both are read again on each call, so a
        /// changed parameter takes effect on the next send without a new instance.
        /// </summary>
        private readonly IParametroRepository _parametroRepository;
        public GoFind(IParametroRepository parametroRepository)
        {
            _parametroRepository = parametroRepository;
        }

        /// <summary>
        /// The two fixed endpoints, one for each public method. Each is also copied into the saved
        /// records as Endpoint or UrlChamada.
        /// </summary>
        private static readonly Uri GoFindInvoiceEndpoint = new("https://app.gofind.online/api/subscribe/invoice");
        private static readonly Uri GoFindStockEndpoint = new("https://app.gofind.online/api/subscribe/product-stock-reposition");

        /// <summary>
        /// Returns true only when a 2xx response arrives. It returns false for a missing key, an
        /// empty payload, a final error status, or a failure on the third attempt. The payload is
        /// sent exactly as given. integracao only names the snapshot and log files, so a caller
        /// passing another value gets a separate daily log and a separate cleanup set.
        /// </summary>
        public async Task<bool> EnviarJsonInvoiceParaGoFindAsync(string jsonPayload, string integracao = "Invoice",  int timeoutSeconds = 60, CancellationToken ct = default)
        {
            // 0) Verifica API Key (Parâmetro 322)
            var apiKeyGoFind = _parametroRepository.APIKeyIntegracaoGoFind();
            // Checked before anything else, so no HTTP client is built and no snapshot is written
            // when the key is missing. Only the console message and a log entry are produced.
            if (string.IsNullOrWhiteSpace(apiKeyGoFind))
            {
                TextPrintingHelper.SimplesMensagem(
                    "Erro",
                    "Parâmetro 322 (API Key) não especificado. Processo encerrado.", false);

                await LogInfoAsync(
                    "API Key da GoFind não configurada",
                    new { Mensagem = "Parâmetro 322 ausente.", Metodo = "Envio de JSON", Data = DateTime.Now }, integracao
                );
                return false;
            }

            // An empty or whitespace-only payload is logged and rejected here, before the
            // heuristic below and before any request.
            if (string.IsNullOrWhiteSpace(jsonPayload))
            {
                await LogInfoAsync(
                    "JSON vazio – nada a enviar",
                    new { Metodo = "Envio de JSON", Data = DateTime.Now }, integracao
                );
                return false;
            }

            // Heurística leve: (só aviso no log, seguimos como RAW)
            var trimmed = jsonPayload.TrimStart();
            // Only warns. A payload such as a single object starting with "{", or an array without
            // the nfeProc key, is logged as suspicious and is still sent unchanged.
            if (!trimmed.StartsWith("[") || !trimmed.Contains("\"nfeProc\""))
            {
                await LogInfoAsync(
                    "JSON possivelmente fora do padrão esperado",
                    new
                    {
                        Hint = "Esperado array com objetos contendo 'nfeProc'.",
                        Metodo = "Envio de JSON",
                        Data = DateTime.Now
                    }, integracao
                );
            }

            // HttpClient.Timeout applies to each request, so with the default of 60 every one of
            // the three posts may take up to 60 seconds before it counts as a timeout.
            using var http = CriarHttpClientDiagnostico(this, timeoutSeconds);
            try
            {
                // The client is new, so clearing leaves only the key and Accept headers below on
                // every attempt.
                http.DefaultRequestHeaders.Clear();
                http.DefaultRequestHeaders.Add("X-Api-Key", apiKeyGoFind);
                http.DefaultRequestHeaders.Accept.ParseAdd("application/json");

                // Snapshot do payload ENVIADO exatamente (RAW)
                var logSavedRequestRaw = await SalvarJsonAsync(integracao, "request-raw", jsonPayload);
                // The snapshot is written before the first attempt, so it exists even when every
                // attempt fails. The name returned, or the placeholder text when the folder
                // parameter is invalid, is what this entry records.
                await LogInfoAsync(
                    "Snapshot do payload (RAW) enviado à GoFind",
                    new { UrlChamada = GoFindInvoiceEndpoint.ToString(), ArquivoGerado = logSavedRequestRaw, Metodo = "Envio de JSON", Data = DateTime.Now }, integracao
                );

                // Retries (máx 3) com backoff para 429/5xx/timeout
                int tentativa = 0;
                HttpResponseMessage response = null;
                // tentativa runs from 1 to 3 and also drives the backoff and the third-attempt
                // checks in both catch blocks.
                while (tentativa < 3)
                {
                    tentativa++;
                    // The using declaration disposes the content at the end of each iteration, so
                    // every attempt gets a fresh body built from the same string.
                    using var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                    try
                    {
                        // Checked before each post, so a cancellation raised during a backoff wait
                        // is also seen here on the next pass.
                        ct.ThrowIfCancellationRequested();
                        response = await http.PostAsync(GoFindInvoiceEndpoint, content, ct);

                        // Throttling or a server error waits 2^tentativa seconds before trying
                        // again: 2000 ms after the first attempt, 4000 ms after the second, 8000
                        // ms after the third.
                        if (response.StatusCode == System.Net.HttpStatusCode.TooManyRequests ||
                            (int)response.StatusCode >= 500)
                        {
                            // exponencial: 2s, 4s, 8s
                            await Task.Delay((int)Math.Pow(2, tentativa) * 1000, ct);
                            // After the third attempt, the loop condition ends the loop. The last
                            // 429 or 5xx response stays in response and is reported through the
                            // error path below.
                            continue;
                        }

                        // Sucesso (2xx) ou erro definitivo (4xx ≠ 429) -> sai do loop
                        break;
                    }
                    catch (TaskCanceledException ex) when (!ct.IsCancellationRequested)
                    {
                        // Timeout
                        if (tentativa >= 3)
                        {
                            // The when filter sends only client timeouts here, not caller
                            // cancellation. On attempts one and two this block does nothing and
                            // the loop posts again. On the third attempt, the exception details
                            // and the parsed request are bundled into one compact JSON record.
                            var logTimeout = JsonSerializer.Serialize(
                                new
                                {
                                    Endpoint = GoFindInvoiceEndpoint.ToString(),
                                    Tentativas = tentativa,
                                    Erro = ex.Message,
                                    Inner = ex.InnerException?.ToString(),
                                    Stack = ex.StackTrace,
                                    // por segurança, log do payload original também
                                    Request = TryParseJsonOrRaw(jsonPayload)
                                },
                                new JsonSerializerOptions { WriteIndented = false }
                            );
                            // Saved with the error-timeout prefix. The returned file name links
                            // the daily log entry to this detailed record.
                            var saved = await SalvarJsonAsync(integracao, "error-timeout", logTimeout);
                            await LogInfoAsync(
                                "Timeout ao enviar JSON para GoFind",
                                new { ArquivoGerado = saved, Tentativas = tentativa, Metodo = "Envio de JSON", Data = DateTime.Now }, integracao
                            );
                            TextPrintingHelper.SimplesMensagem(
                                "Erro",
                                "Timeout ao enviar JSON para GoFind. Verifique os logs.", false);
                            return false;
                        }
                    }
                    catch (Exception ex) when (!ct.IsCancellationRequested)
                    {
                        // Any other exception, except a caller's cancellation, lands here. Like the
                        // block above, it acts only on the third attempt and otherwise lets the
                        // loop post again.
                        if (tentativa >= 3)
                        {
                            var logEx = JsonSerializer.Serialize(
                                new
                                {
                                    Endpoint = GoFindInvoiceEndpoint.ToString(),
                                    Tentativas = tentativa,
                                    Erro = ex.Message,
                                    Inner = ex.InnerException?.ToString(),
                                    Stack = ex.StackTrace,
                                    Request = TryParseJsonOrRaw(jsonPayload)
                                },
                                new JsonSerializerOptions { WriteIndented = false }
                            );
                            // Same record layout as the timeout case, saved under the
                            // error-exception prefix so the two failure kinds can be told apart by
                            // file name.
                            var saved = await SalvarJsonAsync(integracao, "error-exception", logEx);
                            await LogInfoAsync(
                                "Exceção ao enviar JSON para GoFind",
                                new { ArquivoGerado = saved, Tentativas = tentativa, Metodo = "Envio de JSON", Data = DateTime.Now }, integracao
                            );
                            TextPrintingHelper.SimplesMensagem(
                                "Erro",
                                "Exceção ao enviar JSON para GoFind. Verifique os logs.", false);
                            return false;
                        }
                    }
                }

                if (response == null)
                {
                    // se por algum motivo não houve resposta por retries
                    return false;
                }

                // The body is read once as text and used in either the success record or the error
                // record, never both.
                var raw = await response.Content.ReadAsStringAsync(ct);

                // Any 2xx counts as success. The body itself is not inspected, only stored.
                if (response.IsSuccessStatusCode)
                {
                    // Mesmo em sucesso, salvamos a resposta CRUA e também o payload enviado em formato colapsado para referência
                    var logSuccess = JsonSerializer.Serialize(
                        new
                        {
                            Endpoint = GoFindInvoiceEndpoint.ToString(),
                            StatusCode = (int)response.StatusCode,
                            Response = TryParseJsonOrRaw(raw),
                            Request = TryParseJsonOrRaw(jsonPayload)
                        },
                        new JsonSerializerOptions { WriteIndented = false }
                    );
                    // The saved record holds both the response and the request, each embedded as
                    // JSON when it parses and as a plain string otherwise.
                    var logSaved = await SalvarJsonAsync(integracao, "success-raw", logSuccess);

                    await LogInfoAsync(
                        "Resposta de sucesso da GoFind (RAW) registrada",
                        new { ArquivoGerado = logSaved, Metodo = "Envio de JSON", Data = DateTime.Now }, integracao
                    );
                    // The console message is printed only after the record and the log entry are
                    // written. The true result follows it.
                    TextPrintingHelper.SimplesMensagem(
                        "Sucesso", $"Resposta de sucesso da GoFind registrada (RAW).", true);
                    return true;
                }

                // Erro (4xx/5xx) — salvar corpo CRU e payload enviado
                var errJson = JsonSerializer.Serialize(
                    new
                    {
                        Endpoint = GoFindInvoiceEndpoint.ToString(),
                        StatusCode = (int)response.StatusCode,
                        Reason = response.ReasonPhrase,
                        Response = TryParseJsonOrRaw(raw),
                        Request = TryParseJsonOrRaw(jsonPayload)
                    },
                    new JsonSerializerOptions { WriteIndented = false }
                );
                // Reached for 4xx codes other than 429 on any attempt, and for a 429 or 5xx still
                // present after the third attempt. ReasonPhrase is kept alongside the status code.
                var savedErr = await SalvarJsonAsync(integracao, "error-raw", errJson);

                await LogInfoAsync(
                    "Falha ao enviar JSON para GoFind (RAW)",
                    new { ArquivoGerado = savedErr, StatusCode = (int)response.StatusCode, Reason = response.ReasonPhrase, Metodo = "Envio de JSON", Data = DateTime.Now }, integracao
                );
                TextPrintingHelper.SimplesMensagem(
                    "Erro", $"Falha ao enviar JSON para GoFind (RAW). Verifique os logs.", false);
                return false;
            }
            finally
            {
                // Runs on every return path inside the try, including the early third-attempt
                // returns.
                http?.Dispose();
            }
        }

        /// <summary>
        /// Serializes the items into a wrapper payload with null properties left out. It then
        /// follows the same key check, snapshot, retry and recording flow as the invoice method,
        /// using stock-specific file prefixes. The return rules match: true only on a 2xx response.
        /// </summary>
        public async Task<bool> EnviarJsonStockParaGoFindAsync(
            IEnumerable<ProductStockRepositionItem> products,
            string integracao = "Stock",
            int timeoutSeconds = 60,
            CancellationToken ct = default)
        {
            // Verifica se possui api key para autorizar requisição, caso contrário nem continua para de gastar recursos.
            var apiKeyGoFind = _parametroRepository.APIKeyIntegracaoGoFind();
            // As in the invoice method, a missing key stops the send before serialization or any
            // network work.
            if (string.IsNullOrWhiteSpace(apiKeyGoFind))
            {
                TextPrintingHelper.SimplesMensagem(
                    "Erro",
                    "Parâmetro 322 (API Key) não especificado. Processo de reposição de estoque encerrado.",
                    false
                );

                await LogInfoAsync(
                    "API Key da GoFind não configurada (Stock)",
                    new
                    {
                        Mensagem = "Parâmetro 322 ausente para envio de reposição de estoque.",
                        Metodo = "Envio de JSON de estoque",
                        Data = DateTime.Now
                    },
                    integracao
                );
                return false;
            }

            // A null sequence becomes an empty list and is rejected just below. ToList also
            // enumerates the input only once, so a lazy sequence is not evaluated again by later
            // steps.
            var list = products?.ToList() ?? new List<ProductStockRepositionItem>();

            // An empty list is logged and returns false without writing a snapshot.
            if (list.Count == 0)
            {
                await LogInfoAsync(
                    "Lista de estoque vazia – nada a enviar",
                    new { Metodo = "Envio de JSON de estoque", Data = DateTime.Now },
                    integracao
                );
                return false;
            }

            // Only a warning. With 150 items, for example, the entry records QtdeProdutos 150 and
            // all 150 still go out in one request. Splitting into batches is left to the caller.
            if (list.Count > 100)
            {
                await LogInfoAsync(
                    "Lista de estoque acima do limite recomendado (100 itens)",
                    new
                    {
                        QtdeProdutos = list.Count,
                        Hint = "A GoFind impõe limite de 100 produtos por requisição. Recomenda-se enviar em lotes.",
                        Metodo = "Envio de JSON de estoque",
                        Data = DateTime.Now
                    },
                    integracao
                );
            }

            // JSON Payload
            var jsonOptions = new JsonSerializerOptions
            {
                // Não inclui no JSON caso os dados sejam null, sendo assim não seja
                // utilizado caractere do limite da api da GoFind e para informar apenas
                // os que podem ser atualizados na API
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                WriteIndented = false
            };

            // The payload is built once, before the client exists. Every attempt below sends this
            // same serialized string.
            var payloadObj = new ProductStockRepositionPayload(list);
            // Because of WhenWritingNull, item properties left null are absent from the JSON
            // rather than sent as null.
            var jsonPayload = JsonSerializer.Serialize(payloadObj, jsonOptions);

            // Same client setup as the invoice send: TLS 1.2 or 1.3, strict certificate check, and
            // a per-request timeout of timeoutSeconds.
            using var http = CriarHttpClientDiagnostico(this, timeoutSeconds);
            try
            {
                http.DefaultRequestHeaders.Clear();
                http.DefaultRequestHeaders.Add("X-Api-Key", apiKeyGoFind);
                // Accept is cleared and set to a single application/json value through the typed
                // header API. The headers match what the invoice method produces with ParseAdd.
                http.DefaultRequestHeaders.Accept.Clear();
                http.DefaultRequestHeaders.Accept.Add(
                    new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json")
                );

                // Snapshot do payload ENVIADO (RAW)
                var logSavedRequestRaw = await SalvarJsonAsync(
                    integracao,
                    "request-stock-raw",
                    jsonPayload
                );

                // The snapshot file name is logged before any attempt, so a failed send can still
                // be traced back to the exact body.
                await LogInfoAsync(
                    "Snapshot do payload de estoque (RAW) enviado à GoFind",
                    new
                    {
                        UrlChamada = GoFindStockEndpoint.ToString(),
                        ArquivoGerado = logSavedRequestRaw,
                        Metodo = "Envio de JSON de estoque",
                        Data = DateTime.Now
                    },
                    integracao
                );

                // Retries (máx 3) com backoff para 429/5xx/timeout
                int tentativa = 0;
                HttpResponseMessage response = null;

                // Same three-attempt loop as the invoice method, with identical backoff and exit
                // rules.
                while (tentativa < 3)
                {
                    tentativa++;
                    // A fresh body for each attempt, disposed at the end of the iteration.
                    using var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                    try
                    {
                        ct.ThrowIfCancellationRequested();
                        response = await http.PostAsync(GoFindStockEndpoint, content, ct);

                        // For a 429 or 5xx response, the waits after attempts 1, 2 and 3 are 2, 4
                        // and 8 seconds.
                        if (response.StatusCode == System.Net.HttpStatusCode.TooManyRequests ||
                            (int)response.StatusCode >= 500)
                        {
                            // exponencial: 2s, 4s, 8s
                            await Task.Delay((int)Math.Pow(2, tentativa) * 1000, ct);
                            // A throttled or server-error response on the third attempt leaves the
                            // loop here and is handled by the error branch below.
                            continue;
                        }

                        // Sucesso (2xx) ou erro definitivo (4xx ≠ 429) -> sai do loop
                        break;
                    }
                    catch (TaskCanceledException ex) when (!ct.IsCancellationRequested)
                    {
                        // Timeout
                        if (tentativa >= 3)
                        {
                            // Only timeouts on the third attempt are recorded. Earlier ones fall
                            // through to another post.
                            var logTimeout = JsonSerializer.Serialize(
                                new
                                {
                                    Endpoint = GoFindStockEndpoint.ToString(),
                                    Tentativas = tentativa,
                                    Erro = ex.Message,
                                    Inner = ex.InnerException?.ToString(),
                                    Stack = ex.StackTrace,
                                    Request = TryParseJsonOrRaw(jsonPayload)
                                },
                                new JsonSerializerOptions { WriteIndented = false }
                            );

                            // Saved under error-stock-timeout, separate from the invoice prefixes,
                            // so files from both flows can share one folder.
                            var saved = await SalvarJsonAsync(integracao, "error-stock-timeout", logTimeout);
                            await LogInfoAsync(
                                "Timeout ao enviar JSON de estoque para GoFind",
                                new
                                {
                                    ArquivoGerado = saved,
                                    Tentativas = tentativa,
                                    Metodo = "Envio de JSON de estoque",
                                    Data = DateTime.Now
                                },
                                integracao
                            );
                            TextPrintingHelper.SimplesMensagem(
                                "Erro",
                                "Timeout ao enviar reposição de estoque para GoFind. Verifique os logs.",
                                false);
                            return false;
                        }
                    }
                    catch (Exception ex) when (!ct.IsCancellationRequested)
                    {
                        // Other exceptions, except a caller's cancellation, are acted on only when
                        // tentativa has reached 3.
                        if (tentativa >= 3)
                        {
                            // Same record shape as the timeout record: endpoint, attempt count,
                            // message, inner exception, stack, and the request.
                            var logEx = JsonSerializer.Serialize(
                                new
                                {
                                    Endpoint = GoFindStockEndpoint.ToString(),
                                    Tentativas = tentativa,
                                    Erro = ex.Message,
                                    Inner = ex.InnerException?.ToString(),
                                    Stack = ex.StackTrace,
                                    Request = TryParseJsonOrRaw(jsonPayload)
                                },
                                new JsonSerializerOptions { WriteIndented = false }
                            );

                            // The detailed record goes to its own file, and the daily log below
                            // only points to it by name.
                            var saved = await SalvarJsonAsync(integracao, "error-stock-exception", logEx);
                            await LogInfoAsync(
                                "Exceção ao enviar JSON de estoque para GoFind",
                                new
                                {
                                    ArquivoGerado = saved,
                                    Tentativas = tentativa,
                                    Metodo = "Envio de JSON de estoque",
                                    Data = DateTime.Now
                                },
                                integracao
                            );
                            TextPrintingHelper.SimplesMensagem(
                                "Erro",
                                "Exceção ao enviar reposição de estoque para GoFind. Verifique os logs.",
                                false);
                            return false;
                        }
                    }
                }

                // After the loop, response holds the last response received. Every failure on the
                // third attempt has already returned.
                if (response == null)
                {
                    // se por algum motivo não houve resposta por retries
                    return false;
                }

                // The body is read as text so it can be stored whether or not it is JSON.
                var raw = await response.Content.ReadAsStringAsync(ct);

                // Success is decided by the status code alone.
                if (response.IsSuccessStatusCode)
                {
                    // The request is parsed back from the string the code itself produced, so here
                    // it is always embedded as JSON.
                    var logSuccess = JsonSerializer.Serialize(
                        new
                        {
                            Endpoint = GoFindStockEndpoint.ToString(),
                            StatusCode = (int)response.StatusCode,
                            Response = TryParseJsonOrRaw(raw),
                            Request = TryParseJsonOrRaw(jsonPayload)
                        },
                        new JsonSerializerOptions { WriteIndented = false }
                    );

                    // Saved under success-stock-raw. Each file name carries a timestamp down to
                    // the second.
                    var logSaved = await SalvarJsonAsync(integracao, "success-stock-raw", logSuccess);

                    await LogInfoAsync(
                        "Resposta de sucesso da GoFind (reposicao de estoque) registrada",
                        new { ArquivoGerado = logSaved, Metodo = "Envio de JSON de estoque", Data = DateTime.Now },
                        integracao
                    );
                    // The console message is printed after the files are written, then true is
                    // returned.
                    TextPrintingHelper.SimplesMensagem(
                        "Sucesso",
                        "Resposta de sucesso da GoFind para reposição de estoque registrada (RAW).", true);
                    return true;
                }

                // Erro (4xx/5xx)
                var errJson = JsonSerializer.Serialize(
                    new
                    {
                        Endpoint = GoFindStockEndpoint.ToString(),
                        StatusCode = (int)response.StatusCode,
                        Reason = response.ReasonPhrase,
                        Response = TryParseJsonOrRaw(raw),
                        Request = TryParseJsonOrRaw(jsonPayload)
                    },
                    new JsonSerializerOptions { WriteIndented = false }
                );
                // Covers 4xx codes other than 429 on any attempt, and a 429 or 5xx still present
                // after the third attempt.
                var savedErr = await SalvarJsonAsync(integracao, "error-stock-raw", errJson);

                await LogInfoAsync(
                    "Falha ao enviar JSON de reposição de estoque para GoFind (RAW)",
                    new
                    {
                        ArquivoGerado = savedErr,
                        StatusCode = (int)response.StatusCode,
                        Reason = response.ReasonPhrase,
                        Metodo = "Envio de JSON de estoque",
                        Data = DateTime.Now
                    },
                    integracao
                );

                // The caller learns of the failure only through this console message, the log
                // files and the false result.
                TextPrintingHelper.SimplesMensagem(
                    "Erro",
                    "Falha ao enviar reposição de estoque para GoFind. Verifique os logs.",
                    false);
                return false;
            }
            finally
            {
                // Disposes the client and, with it, the handler it owns.
                http?.Dispose();
            }
        }

        // ===== Helpers =====

        private async Task<string> SalvarJsonAsync(string integracao, string prefixoArquivo, string jsonRaw)
        {
            // The folder is read on every save. Each save in a send repeats this read and the
            // check below.
            var pastaDest = _parametroRepository.CaminhoLogIntegracaoGoFind();
            // An empty value, whitespace, or a lone backslash is rejected.
            if (string.IsNullOrWhiteSpace(pastaDest) || pastaDest == @"\")
            {
                TextPrintingHelper.SimplesMensagem(
                    "Erro",
                    $"Parâmetro 326 (caminho de log) inválido.",
                    false);
                // Pauses 3 seconds so the console message can be read, then returns a placeholder
                // instead of throwing. Callers continue and record that placeholder as the file
                // name.
                await Task.Delay(3000);
                return "(caminho de log inválido)";
            }

            // Creates the folder, including missing parent folders, on first use.
            if (!Directory.Exists(pastaDest))
                Directory.CreateDirectory(pastaDest);

            // With integracao "Invoice" and prefix "request-raw", the name ends in
            // "Invoice-request-raw-" followed by the local date and a HHmmss time. Names are
            // therefore unique only to the second.
            var fileName = $"GoFind&{integracao}-{prefixoArquivo}-{DateTime.Now:yyyy-MM-dd_HHmmss}.json";
            var fullPath = Path.Combine(pastaDest, fileName);

            // Overwrites any existing file with the same name.
            await File.WriteAllTextAsync(fullPath, jsonRaw, Encoding.UTF8);
            // Only the file name is returned, not the full path. Log entries therefore show names
            // relative to the configured folder.
            return fileName;
        }

        /// <summary>
        /// Returns a JsonElement when the text parses, so the serializer embeds it as nested JSON
        /// rather than an escaped string. Any text that fails to parse, such as an HTML error page
        /// or an empty body, is returned unchanged as a string.
        /// </summary>
        private static object TryParseJsonOrRaw(string raw)
        {
            try
            {
                using var doc = JsonDocument.Parse(raw);
                // Clone is required because the using declaration disposes the document on return.
                // The uncloned root element would no longer be usable.
                return doc.RootElement.Clone();
            }
            catch
            {
                return raw;
            }
        }

        /// <summary>
        /// Builds a new client for each send. goFindLogger is the calling instance, passed in so
        /// this static method can log certificate failures.
        /// </summary>
        private static HttpClient CriarHttpClientDiagnostico(IGoFind goFindLogger, int timeoutSeconds)
        {
            // The handler limits the connection to TLS 1.2 or 1.3.
            var handler = new HttpClientHandler
            {
                SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13,
                ServerCertificateCustomValidationCallback = (req, cert, chain, errors) =>
                {
                    // A certificate with no policy errors is accepted as is. Any error leads to
                    // the log entry below and a refusal.
                    if (errors == System.Net.Security.SslPolicyErrors.None) return true;
                    // The log call is not awaited, because the callback must return synchronously.
                    // The entry goes to a fixed integration name, not the caller's, so certificate
                    // failures land in their own daily log file.
                    _ = goFindLogger.LogInfoAsync(
                        "TLS/SSL - Falha na validação do certificado",
                        new
                        {
                            Host = req.RequestUri.Host,
                            Errors = errors.ToString(),
                            Certificate = new
                            {
                                Subject = cert?.Subject,
                                Issuer = cert?.Issuer,
                                NotBefore = cert?.NotBefore,
                                NotAfter = cert?.NotAfter,
                                Thumbprint = cert?.Thumbprint
                            },
                            Chain = chain?.ChainStatus?.Select(s => new { s.Status, s.StatusInformation })
                        }, "GoFind");
                    // Returning false makes the request fail. The send loop sees that as an
                    // exception, which is retried and then recorded on the third attempt.
                    return false; // manter validação segura
                }
            };
            // The client owns the handler, so disposing the client at the end of a send also
            // disposes the handler.
            return new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(timeoutSeconds)
            };
        }

        /// <summary>
        /// Grava um log diário e limpa logs com mais de 7 dias em um caminho específico.
        /// </summary>
        public async Task LogInfoAsync(string titulo, object conteudo, string integracao)
        {
            // The whole body is guarded, so logging problems never reach the send methods. They
            // only produce a console message.
            try
            {
                // The same folder parameter and the same validity check as SalvarJsonAsync.
                // Snapshots and daily logs always share one folder.
                var resolved = _parametroRepository.CaminhoLogIntegracaoGoFind();
                if (string.IsNullOrWhiteSpace(resolved) || resolved == @"\")
                {
                    TextPrintingHelper.SimplesMensagem(
                        "Erro",
                        $"Não foi possível identificar o caminho de gravação do log. Verifique se o parâmetro 326 está devidamente configurado.",
                        false);
                    // Waits 3 seconds and writes nothing. Every later log call in the same send
                    // repeats this wait.
                    await Task.Delay(3000);
                    return;
                }

                // Garante que o diretório exista
                if (!Directory.Exists(resolved))
                    Directory.CreateDirectory(resolved);

                // ===== Limpeza ANTES de gravar =====
                var diasRetencao = 7;
                // The cutoff is in UTC to match GetLastWriteTimeUtc, so the comparison does not
                // depend on the local time zone.
                var dataLimite = DateTime.UtcNow.AddDays(-diasRetencao);
                var logsDeletar = new List<object>();

                // The pattern matches only this integration's daily text logs. The JSON snapshots
                // and records written by SalvarJsonAsync never match it, so this loop never
                // deletes them.
                foreach (var arquivo in Directory.EnumerateFiles(resolved, "GoFind&" + integracao+"-logs-*.txt"))
                {
                    try
                    {
                        var lastWriteUtc = File.GetLastWriteTimeUtc(arquivo);
                        // With a seven-day retention, a log last written eight days ago is
                        // deleted. Today's file, written again on every call, always stays.
                        if (lastWriteUtc < dataLimite)
                        {
                            File.Delete(arquivo);
                        }
                    }
                    catch (Exception gex)
                    {
                        // A file that cannot be read or deleted is skipped. The failure is carried
                        // into the entry written below instead of stopping the log call.
                        logsDeletar.Add(new { Arquivo = arquivo, Erro = gex.Message });
                    }
                }
                // ==================================

                var hoje = DateTime.Now;
                // One file per local calendar day, named from local time while the cutoff above
                // uses UTC. Every entry of that day is appended to it.
                var fileName = $"GoFind&{integracao}-logs-{hoje:yyyy-MM-dd}.txt";
                var fullPath = Path.Combine(resolved, fileName);

                // Every entry carries the cleanup settings of this call. FalhasDeExclusao is null
                // unless at least one deletion failed.
                var logDescrita = new
                {
                    Titulo = titulo,
                    DataRegistro = DateTime.Now,
                    Conteudo = conteudo,
                    Limpeza = new
                    {
                        DiasDeRetencao = diasRetencao,
                        DataCorteUtc = dataLimite,
                        FalhasDeExclusao = logsDeletar.Count > 0 ? logsDeletar : null,
                    }
                };

                // Entries are framed by separator lines so entries that share a file stay
                // readable. The content is serialized with Newtonsoft.Json, indented.
                var sb = new StringBuilder()
                    .AppendLine("===============================================")
                    .AppendLine($"🕒 {DateTime.Now:yyyy-MM-dd HH:mm:ss}")
                    .AppendLine($"📌 {titulo}")
                    .AppendLine("📄 Conteúdo:")
                    .AppendLine(JsonConvert.SerializeObject(logDescrita, Formatting.Indented))
                    .AppendLine("===============================================\n");

                // Creates the day's file when it does not exist yet and appends otherwise.
                await File.AppendAllTextAsync(fullPath, sb.ToString());
            }
            catch (Exception ex)
            {
                // Reports any failure in creating the folder, enumerating files or appending the
                // entry, then returns normally.
                TextPrintingHelper.SimplesMensagem(
                        "Erro",
                        $"Falha ao gravar/limpar o log GoFind: " + ex.Message,
                        false);
            }
        }
    }
}
