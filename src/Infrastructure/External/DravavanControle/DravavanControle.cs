/*
 * Reports an execution record to a remote control API by serializing the payload to compact
 * camelCase JSON and posting it over HTTPS with an API-key header. The public entry point logs the
 * payload's identifying fields along with the body's UTF-8 size and SHA-256. It then hands the
 * same JSON string to a sender that walks the TLS profiles in order, building a fresh HttpClient
 * for each profile and making up to three attempts per profile. Transient statuses back off
 * exponentially, timeouts and other request errors retry at once, an SSL/TLS failure moves on to
 * the next profile, and any other non-success status ends the call with false. Every failed or
 * retried attempt also logs an indented, length-capped copy of the payload, which the log titles
 * mark as a Postman export.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Authentication;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using BrasaLia.Domain.Interfaces.Infrastructure.External;
using BrasaLia.Domain.Interfaces.Infrastructure.Helpers;
using BrasaLia.Domain.Models.DravavanControle;

namespace BrasaLia.Infrastructure.External.DravavanControle
{
    /// <summary>
    /// The only instance state is the logger. No HttpClient outlives a call: each TLS profile, and
    /// the plain-HTTP sender, builds and disposes its own client and handler.
    /// </summary>
    public sealed class DravavanControle : IDravavanControle
    {
        /// <summary>
        /// Sent unchanged in the X-API-KEY header of every request, by way of PrepareHeaders.
        /// </summary>
        private const string ApiKey = "YOUR_API_KEY";
        private const bool EnableLegacyTlsFallback = false;
        /// <summary>
        /// Character cap applied by Trunc to the indented JSON that LogPayloadForPostman writes
        /// into the log.
        /// </summary>
        private const int MaxPostmanJsonChars = 12000;

        private static readonly Uri EndpointHttps =
            new("https://control-api.example/Report/Execucao");

        /// <summary>
        /// Same host and path as EndpointHttps, with the scheme switched to http and the port set
        /// explicitly to 80. TrySendHttpFallback posts to this address.
        /// </summary>
        private static readonly Uri EndpointHttpFallback =
            new UriBuilder(EndpointHttps) { Scheme = "http", Port = 80 }.Uri;

        private readonly ILogHelper _log;

        public DravavanControle(ILogHelper log)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <summary>
        /// Returns true only when a POST gets a 2xx response. A null payload returns false without
        /// logging anything. Cancellation through ct is not swallowed: each catch filter checks ct,
        /// so an OperationCanceledException reaches the caller. timeoutSeconds becomes
        /// HttpClient.Timeout for each request, with a floor of 5 seconds.
        /// </summary>
        public async Task<bool> ReportarExecucaoAsync(
            DravavanControleReportExecucaoPayload payload,
            int timeoutSeconds = 30,
            CancellationToken ct = default)
        {
            if (payload is null)
                return false;

            // Compact camelCase output with null properties omitted. ExportPayloadJsonForPostman
            // uses the same settings except for indentation, so the two strings differ only in
            // whitespace.
            var jsonOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                WriteIndented = false
            };

            // This exact string is the request body on every attempt, and it is the input to every
            // logged byte count and hash, so the hashes in later logs match the one logged here.
            var jsonPayload = JsonSerializer.Serialize(payload, jsonOptions);

            _log.LogInfoAsync(
                $"Controle | Envio iniciado",
                new
                {
                    EndpointHttps = EndpointHttps.ToString(),
                    EndpointHttpFallback = EndpointHttpFallback.ToString(),
                    payload.Identificador,
                    payload.Cnpj,
                    payload.ErpCodigo,
                    payload.Host,
                    payload.Versao,
                    payload.DataVersao,
                    payload.Comando,
                    payload.Status,
                    PayloadBytes = Encoding.UTF8.GetByteCount(jsonPayload),
                    PayloadSha256 = Sha256Hex(jsonPayload),
                },
                "BrasaLia");

            return await TrySendHttpsWithTlsFallback(jsonPayload, payload, timeoutSeconds, ct);
        }

        /// <summary>
        /// Reachable outcomes: true on the first 2xx response, false on a non-retryable status or
        /// when a profile uses up its three attempts, and false at the end if every profile ended
        /// in an SSL/TLS failure.
        /// </summary>
        private async Task<bool> TrySendHttpsWithTlsFallback(
            string jsonPayload,
            DravavanControleReportExecucaoPayload payload,
            int timeoutSeconds,
            CancellationToken ct)
        {
            // Two profiles, TLS12 first and then TLS13, each limited to a single protocol version.
            IReadOnlyList<TlsProfile> profiles = BuildTlsProfiles();

            // A new client is built for each profile because the TLS version is fixed in the
            // handler's SslOptions and cannot be changed per request.
            foreach (var profile in profiles)
            {
                using HttpClient http = CriarHttpClientHttps(timeoutSeconds, profile);
                PrepareHeaders(http);

                // The attempt counter starts again at zero for each profile.
                int tentativa = 0;

                while (tentativa < 3)
                {
                    tentativa++;

                    // A new StringContent is created for each attempt and disposed at the end of
                    // that loop iteration.
                    using var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

                    try
                    {
                        ct.ThrowIfCancellationRequested();

                        // HttpClient.Timeout applies on top of ct. When the timeout expires it
                        // surfaces as a TaskCanceledException while ct is not cancelled, which the
                        // first catch filter relies on.
                        var resp = await http.PostAsync(EndpointHttps, content, ct);
                        // The body is read before the status is checked so that it can be logged
                        // on both success and failure.
                        var raw = await resp.Content.ReadAsStringAsync(ct);

                        // HTTP 429 and every 5xx status count as transient; only these get the
                        // backoff retry.
                        if (resp.StatusCode == HttpStatusCode.TooManyRequests || (int)resp.StatusCode >= 500)
                        {
                            // The wait doubles with each attempt: attempt 1 waits 2^1·1000 = 2000
                            // ms and attempt 2 waits 4000 ms. Attempt 3 returns false at the next
                            // check before any wait.
                            var delayMs = (int)Math.Pow(2, tentativa) * 1000;

                            _log.LogWarnAsync(
                                $"Controle | Retry por status transitório (HTTPS)",
                                new
                                {
                                    Tentativa = tentativa,
                                    StatusCode = (int)resp.StatusCode,
                                    Reason = resp.ReasonPhrase,
                                    WaitMs = delayMs,
                                    Transport = "HTTPS",
                                    TlsProfile = profile.Name,

                                    payload.Cnpj,
                                    payload.Host,
                                    payload.Comando
                                },
                                "BrasaLia");

                            LogPayloadForPostman(
                                "Controle | Payload export (Postman) - status transitório (HTTPS)",
                                payload,
                                jsonPayload,
                                new
                                {
                                    Tentativa = tentativa,
                                    StatusCode = (int)resp.StatusCode,
                                    Reason = resp.ReasonPhrase,
                                    Transport = "HTTPS",
                                    TlsProfile = profile.Name,
                                });

                            if (tentativa >= 3) return false;
                            // Because this Task.Delay sits inside the try block, cancelling ct
                            // during the wait throws a TaskCanceledException with ct set. No catch
                            // filter accepts that exception, so it propagates.
                            await Task.Delay(delayMs, ct);
                            continue;
                        }

                        // Any 2xx status ends the whole method with true. No further attempts or
                        // profiles are tried.
                        if (resp.IsSuccessStatusCode)
                        {
                            _log.LogInfoAsync(
                                $"Controle | Envio OK",
                                new
                                {
                                    StatusCode = (int)resp.StatusCode,
                                    Transport = "HTTPS",
                                    TlsProfile = profile.Name,
                                    payload.Cnpj,
                                    payload.Host,
                                    payload.Comando,
                                    payload.Status,
                                    Response = TryParseJsonOrRaw(raw)
                                },
                                "BrasaLia");

                            return true;
                        }

                        // Reached for non-transient, non-success statuses such as 400, 401 or 404.
                        // They are logged and the method returns false at once, without retrying
                        // or trying the next profile.
                        _log.LogErrorAsync(
                            $"Controle | Envio falhou (HTTPS)",
                            new
                            {
                                Tentativa = tentativa,
                                StatusCode = (int)resp.StatusCode,
                                Reason = resp.ReasonPhrase,
                                Transport = "HTTPS",
                                TlsProfile = profile.Name,
                                payload.Cnpj,
                                payload.Host,
                                payload.Comando,
                                payload.Status,
                                Response = TryParseJsonOrRaw(raw)
                            },
                            "BrasaLia");

                        LogPayloadForPostman(
                            "Controle | Payload export (Postman) - falha definitiva (HTTPS)",
                            payload,
                            jsonPayload,
                            new
                            {
                                Tentativa = tentativa,
                                StatusCode = (int)resp.StatusCode,
                                Reason = resp.ReasonPhrase,
                                Transport = "HTTPS",
                                TlsProfile = profile.Name,
                            });

                        return false;
                    }
                    catch (TaskCanceledException exTimeout) when (!ct.IsCancellationRequested)
                    {
                        _log.LogWarnAsync(
                            $"Controle | Timeout no envio (HTTPS)",
                            new
                            {
                                Tentativa = tentativa,
                                TimeoutSeconds = timeoutSeconds,
                                Transport = "HTTPS",
                                TlsProfile = profile.Name,
                                payload.Cnpj,
                                payload.Host,
                                payload.Comando,
                                Erro = exTimeout.Message
                            },
                            "BrasaLia");

                        LogPayloadForPostman(
                            "Controle | Payload export (Postman) - timeout (HTTPS)",
                            payload,
                            jsonPayload,
                            new
                            {
                                Tentativa = tentativa,
                                TimeoutSeconds = timeoutSeconds,
                                Transport = "HTTPS",
                                TlsProfile = profile.Name,
                                Erro = exTimeout.Message
                            });

                        if (tentativa >= 3) return false;
                    }
                    catch (HttpRequestException exHttp) when (IsSslRelated(exHttp))
                    {
                        _log.LogWarnAsync(
                            $"Controle | Falha SSL/TLS no HTTPS (perfil)",
                            new
                            {
                                Tentativa = tentativa,
                                Transport = "HTTPS",
                                TlsProfile = profile.Name,
                                payload.Cnpj,
                                payload.Host,
                                payload.Comando,
                                Erro = exHttp.Message,
                                Inner = exHttp.InnerException?.ToString()
                            },
                            "BrasaLia");

                        LogPayloadForPostman(
                            "Controle | Payload export (Postman) - SSL/TLS (HTTPS)",
                            payload,
                            jsonPayload,
                            new
                            {
                                Tentativa = tentativa,
                                Transport = "HTTPS",
                                TlsProfile = profile.Name,
                                Erro = exHttp.Message,
                                Inner = exHttp.InnerException?.ToString()
                            });

                        break; // próximo perfil
                    }
                    catch (HttpRequestException exHttp)
                    {
                        _log.LogWarnAsync(
                            $"Controle | HttpRequestException no envio (HTTPS)",
                            new
                            {
                                Tentativa = tentativa,
                                Transport = "HTTPS",
                                TlsProfile = profile.Name,
                                payload.Cnpj,
                                payload.Host,
                                payload.Comando,
                                Erro = exHttp.Message,
                                Inner = exHttp.InnerException?.ToString(),
                                StatusCode = exHttp.StatusCode.HasValue ? (int?)exHttp.StatusCode.Value : null
                            },
                            "BrasaLia");

                        LogPayloadForPostman(
                            "Controle | Payload export (Postman) - HttpRequestException (HTTPS)",
                            payload,
                            jsonPayload,
                            new
                            {
                                Tentativa = tentativa,
                                Transport = "HTTPS",
                                TlsProfile = profile.Name,
                                Erro = exHttp.Message,
                                Inner = exHttp.InnerException?.ToString(),
                                StatusCode = exHttp.StatusCode.HasValue ? (int?)exHttp.StatusCode.Value : null
                            });

                        if (tentativa >= 3) return false;
                    }
                    catch (Exception ex) when (!ct.IsCancellationRequested)
                    {
                        _log.LogErrorAsync(
                            $"Controle | Exceção não tratada no envio (HTTPS)",
                            new
                            {
                                Tentativa = tentativa,
                                Transport = "HTTPS",
                                TlsProfile = profile.Name,
                                payload.Cnpj,
                                payload.Host,
                                payload.Comando,
                                Erro = ex.Message,
                                Stack = ex.StackTrace
                            },
                            "BrasaLia");

                        LogPayloadForPostman(
                            "Controle | Payload export (Postman) - exceção não tratada (HTTPS)",
                            payload,
                            jsonPayload,
                            new
                            {
                                Tentativa = tentativa,
                                Transport = "HTTPS",
                                TlsProfile = profile.Name,
                                Erro = ex.Message
                            });

                        if (tentativa >= 3) return false;
                    }
                }
            }

            // Every non-SSL path returns by the third attempt, so this line is reached only after
            // each profile ended in an SSL/TLS break. For example, if both handshakes fail on
            // their first attempt, the method returns false after two requests in total.
            return false;
        }

        /// <summary>
        /// Plain-HTTP sender with at most two attempts. Unlike the HTTPS path it has no backoff:
        /// any non-2xx status, transient or not, returns false at once, while timeouts and
        /// exceptions retry immediately.
        /// </summary>
        private async Task<bool> TrySendHttpFallback(
            string jsonPayload,
            DravavanControleReportExecucaoPayload payload,
            int timeoutSeconds,
            CancellationToken ct)
        {
            using HttpClient http = CriarHttpClientHttp(timeoutSeconds);
            PrepareHeaders(http);

            // The counter starts at 1 and is incremented at the bottom of the loop, so the loop
            // runs for attempts 1 and 2.
            int tentativa = 1;

            while (tentativa <= 2)
            {
                // A new StringContent is created on each pass, the same as on the HTTPS path.
                using var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

                try
                {
                    ct.ThrowIfCancellationRequested();

                    var resp = await http.PostAsync(EndpointHttpFallback, content, ct);
                    var raw = await resp.Content.ReadAsStringAsync(ct);

                    // Success here means any 2xx status, logged with Transport "HTTP" and no TLS
                    // profile.
                    if (resp.IsSuccessStatusCode)
                    {
                        _log.LogInfoAsync(
                            $"Controle | Envio OK",
                            new
                            {
                                StatusCode = (int)resp.StatusCode,
                                Transport = "HTTP",
                                payload.Cnpj,
                                payload.Host,
                                payload.Comando,
                                payload.Status,
                                Response = TryParseJsonOrRaw(raw)
                            },
                            "BrasaLia");

                        return true;
                    }

                    // This path has no 429/5xx branch, so a 503, for example, is logged and
                    // returns false at once without a second attempt.
                    _log.LogErrorAsync(
                        $"Controle | Envio falhou (HTTP fallback)",
                        new
                        {
                            Tentativa = tentativa,
                            StatusCode = (int)resp.StatusCode,
                            Reason = resp.ReasonPhrase,
                            Transport = "HTTP",
                            payload.Cnpj,
                            payload.Host,
                            payload.Comando,
                            payload.Status,
                            Response = TryParseJsonOrRaw(raw)
                        },
                        "BrasaLia");

                    LogPayloadForPostman(
                        "Controle | Payload export (Postman) - falha (HTTP fallback)",
                        payload,
                        jsonPayload,
                        new
                        {
                            Tentativa = tentativa,
                            StatusCode = (int)resp.StatusCode,
                            Reason = resp.ReasonPhrase,
                            Transport = "HTTP"
                        });

                    return false;
                }
                catch (TaskCanceledException exTimeout) when (!ct.IsCancellationRequested)
                {
                    _log.LogWarnAsync(
                        $"Controle | Timeout no envio (HTTP fallback)",
                        new
                        {
                            Tentativa = tentativa,
                            TimeoutSeconds = timeoutSeconds,
                            Transport = "HTTP",
                            payload.Cnpj,
                            payload.Host,
                            payload.Comando,
                            Erro = exTimeout.Message
                        },
                        "BrasaLia");

                    LogPayloadForPostman(
                        "Controle | Payload export (Postman) - timeout (HTTP fallback)",
                        payload,
                        jsonPayload,
                        new
                        {
                            Tentativa = tentativa,
                            TimeoutSeconds = timeoutSeconds,
                            Transport = "HTTP",
                            Erro = exTimeout.Message
                        });

                    // Ends the method after the second timed-out attempt; after the first, control
                    // falls through to the increment and the next pass.
                    if (tentativa >= 2) return false;
                }
                catch (HttpRequestException exHttp)
                {
                    _log.LogWarnAsync(
                        $"Controle | HttpRequestException no envio (HTTP fallback)",
                        new
                        {
                            Tentativa = tentativa,
                            Transport = "HTTP",
                            payload.Cnpj,
                            payload.Host,
                            payload.Comando,
                            Erro = exHttp.Message,
                            Inner = exHttp.InnerException?.ToString(),
                            StatusCode = exHttp.StatusCode.HasValue ? (int?)exHttp.StatusCode.Value : null
                        },
                        "BrasaLia");

                    LogPayloadForPostman(
                        "Controle | Payload export (Postman) - HttpRequestException (HTTP fallback)",
                        payload,
                        jsonPayload,
                        new
                        {
                            Tentativa = tentativa,
                            Transport = "HTTP",
                            Erro = exHttp.Message,
                            Inner = exHttp.InnerException?.ToString(),
                            StatusCode = exHttp.StatusCode.HasValue ? (int?)exHttp.StatusCode.Value : null
                        });

                    if (tentativa >= 2) return false;
                }
                catch (Exception ex) when (!ct.IsCancellationRequested)
                {
                    _log.LogErrorAsync(
                        $"Controle | Exceção não tratada no envio (HTTP fallback)",
                        new
                        {
                            Tentativa = tentativa,
                            Transport = "HTTP",
                            payload.Cnpj,
                            payload.Host,
                            payload.Comando,
                            Erro = ex.Message,
                            Stack = ex.StackTrace
                        },
                        "BrasaLia");

                    LogPayloadForPostman(
                        "Controle | Payload export (Postman) - exceção não tratada (HTTP fallback)",
                        payload,
                        jsonPayload,
                        new
                        {
                            Tentativa = tentativa,
                            Transport = "HTTP",
                            Erro = ex.Message
                        });

                    if (tentativa >= 2) return false;
                }

                // Only timeouts and exceptions that are still under the limit reach this
                // increment. Every response-status branch has already returned.
                tentativa++;
            }

            return false;
        }

        // -------------------- Helpers (HTTP/TLS) --------------------

        private static void PrepareHeaders(HttpClient http)
        {
            // Clearing first ensures that headers added on an earlier use of this client are not
            // duplicated. The key and the JSON Accept header are then set on every request from
            // this client.
            http.DefaultRequestHeaders.Clear();
            http.DefaultRequestHeaders.Add("X-API-KEY", ApiKey);
            http.DefaultRequestHeaders.Accept.Clear();
            http.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// Name is used only as the TlsProfile field in logs. Protocols is copied into the
        /// handler's EnabledSslProtocols.
        /// </summary>
        private sealed record TlsProfile(string Name, SslProtocols Protocols);

        private static IReadOnlyList<TlsProfile> BuildTlsProfiles()
        {
            // Profile order sets the order of attempts: a TLS 1.3-only handshake is tried only
            // after the TLS 1.2-only profile has failed with an SSL-related error.
            return new List<TlsProfile>
            {
                new("TLS12", SslProtocols.Tls12),
                new("TLS13", SslProtocols.Tls13)
            };
        }

        private static HttpClient CriarHttpClientHttps(int timeoutSeconds, TlsProfile profile)
        {
            // Requests go through HttpClient.DefaultProxy, the process-wide proxy, rather than
            // straight to the host.
            var handler = new SocketsHttpHandler
            {
                UseProxy = true,
                Proxy = HttpClient.DefaultProxy
            };

            // This restricts the handshake to the profile's single protocol version, so a server
            // that rejects that version fails here with an SSL error.
            handler.SslOptions = new SslClientAuthenticationOptions
            {
                EnabledSslProtocols = profile.Protocols
            };

            // The timeout is floored at 5 seconds, so a timeoutSeconds of 2 becomes 5 and 30 stays
            // 30. Requests use HTTP/1.1 and may only downgrade, never go up to HTTP/2.
            return new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(Math.Max(5, timeoutSeconds)),
                DefaultRequestVersion = HttpVersion.Version11,
                DefaultVersionPolicy = HttpVersionPolicy.RequestVersionOrLower
            };
        }

        private static HttpClient CriarHttpClientHttp(int timeoutSeconds)
        {
            // The handler has no SslOptions because this client only talks plain HTTP. Its proxy,
            // timeout and version settings match the HTTPS client.
            var handler = new SocketsHttpHandler();
            handler.UseProxy = true;
            handler.Proxy = HttpClient.DefaultProxy;

            return new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(Math.Max(5, timeoutSeconds)),
                DefaultRequestVersion = HttpVersion.Version11,
                DefaultVersionPolicy = HttpVersionPolicy.RequestVersionOrLower
            };
        }

        private static bool IsSslRelated(HttpRequestException ex)
        {
            // .NET não tem uma propriedade confiável tipo "CurlError" como no PHP.
            // Aqui a melhor prática é detectar por mensagem/exception interna.
            if (ex.InnerException is AuthenticationException) return true;

            // Message checks are case-insensitive substring matches, so a message such as "The SSL
            // connection could not be established" returns true. Any other message containing one
            // of the four words also counts as SSL-related.
            var msg = ex.Message ?? string.Empty;

            if (msg.Contains("SSL", StringComparison.OrdinalIgnoreCase)) return true;
            if (msg.Contains("TLS", StringComparison.OrdinalIgnoreCase)) return true;
            if (msg.Contains("handshake", StringComparison.OrdinalIgnoreCase)) return true;
            if (msg.Contains("certificate", StringComparison.OrdinalIgnoreCase)) return true;

            return false;
        }

        /// <summary>
        /// Lets logs show a JSON response as structured data and anything else as text. Invalid
        /// JSON, including an empty body, makes JsonDocument.Parse throw, so the raw string is
        /// returned.
        /// </summary>
        private static object TryParseJsonOrRaw(string raw)
        {
            try
            {
                using var doc = JsonDocument.Parse(raw);
                // Clone copies the element out of the document, which is disposed when this method
                // returns.
                return doc.RootElement.Clone();
            }
            catch
            {
                return raw;
            }
        }

        /// <summary>
        /// Re-serializes the payload object rather than reformatting the sent string, so the result
        /// has the same fields as the body that was posted.
        /// </summary>
        private static string ExportPayloadJsonForPostman(DravavanControleReportExecucaoPayload payload)
        {
            // JSON do payload com o mesmo naming/ignore do envio
            var jsonOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                WriteIndented = true // aqui é só export humano (Postman)
            };

            return JsonSerializer.Serialize(payload, jsonOptions);
        }

        /// <summary>
        /// Returns 64 uppercase hexadecimal characters from the UTF-8 bytes of the input.
        /// </summary>
        private static string Sha256Hex(string input)
        {
            var bytes = Encoding.UTF8.GetBytes(input);
            var hash = System.Security.Cryptography.SHA256.HashData(bytes);
            return Convert.ToHexString(hash);
        }

        /// <summary>
        /// A null or empty string comes back as empty. A longer string is cut to max characters
        /// with a marker appended: for example, a 15000-character JSON at the 12000 cap becomes its
        /// first 12000 characters plus "…(trunc)".
        /// </summary>
        private static string Trunc(string s, int max)
        {
            if (string.IsNullOrEmpty(s)) return s ?? string.Empty;
            if (s.Length <= max) return s;
            return s.Substring(0, max) + "…(trunc)";
        }

        /// <summary>
        /// Called on every retried or failed attempt and always logs at warning level, even for a
        /// final failure. The size and hash come from the compact sent string, not from the
        /// indented export, so they match the values logged when the send started.
        /// </summary>
        private void LogPayloadForPostman(
    string titulo,
    DravavanControleReportExecucaoPayload payload,
    string jsonPayloadToHash,
    object? extra = null)
        {
            var postmanJson = ExportPayloadJsonForPostman(payload);

            _log.LogWarnAsync(
                titulo,
                new
                {
                    payload.Identificador,
                    payload.Cnpj,
                    payload.Host,
                    payload.Comando,
                    payload.Status,
                    PayloadBytes = Encoding.UTF8.GetByteCount(jsonPayloadToHash),
                    PayloadSha256 = Sha256Hex(jsonPayloadToHash),

                    // Export Postman (com limite pra não estourar o log)
                    PayloadJson = Trunc(postmanJson, MaxPostmanJsonChars),

                    Extra = extra
                },
                "BrasaLia");
        }
    }
}
