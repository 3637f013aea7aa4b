/*
 * Decides whether pending electronic receipts, summarised per cash register, call for an alert,
 * and reports every run's outcome. The service reads company identity from one repository and the
 * per-register summary from another. It picks the single most severe age band reached (15, 10 or 5
 * days) and e-mails only the registers in that band. Whatever path is taken, including early
 * returns and exceptions, the finally block builds one execution report from the status and
 * summary set along the way and hands it to the control service.
 */
using BrasaLia.Domain.Interfaces.Database.Repository;
using BrasaLia.Domain.Interfaces.Infra;
using BrasaLia.Domain.Interfaces.Infrastructure;
using BrasaLia.Domain.Interfaces.Infrastructure.External;
using BrasaLia.Domain.Interfaces.Infrastructure.Helpers;
using BrasaLia.Domain.Interfaces.Services;
using BrasaLia.Domain.Models.DravavanControle;
using BrasaLia.Domain.Queries.Result.Vend;
using BrasaLia.Infrastructure.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrasaLia.Domain.Services
{
    public sealed class VendService : IVendService
    {
        /// <summary>
        /// All six dependencies are required; the constructor rejects null for each, so members
        /// never need null checks on them.
        /// </summary>
        private readonly IVendRepository _vendRepository;
        private readonly ICadEmpRepository _cadEmpRepository;
        private readonly ISendEmail _sendEmail;
        private readonly ILogHelper _log;
        private readonly IRuntimeContext _runtime;
        private readonly IDravavanControle _controle;

        /// <summary>
        /// Band thresholds in days of the oldest pending receipt; the bands are checked from
        /// highest to lowest, so their order must stay ascending.
        /// </summary>
        private const int FaixaAviso = 5;
        private const int FaixaAtencao = 10;
        private const int FaixaCritico = 15;
        /// <summary>
        /// Sent as the command name in every execution report and repeated at the start of each
        /// summary string.
        /// </summary>
        private const string ComandoReport = "NFCE-PENDENTES";

        public VendService(
            IVendRepository vendRepository,
            ICadEmpRepository cadEmpRepository,
            ISendEmail sendEmail,
            ILogHelper log,
            IRuntimeContext runtime,
            IDravavanControle controle)
        {
            _vendRepository = vendRepository ?? throw new ArgumentNullException(nameof(vendRepository));
            _cadEmpRepository = cadEmpRepository ?? throw new ArgumentNullException(nameof(cadEmpRepository));
            _sendEmail = sendEmail ?? throw new ArgumentNullException(nameof(sendEmail));
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _runtime = runtime ?? throw new ArgumentNullException(nameof(runtime));
            _controle = controle ?? throw new ArgumentNullException(nameof(controle));
        }

        /// <summary>
        /// Passes straight through to the repository with no filtering, so callers get every
        /// register, including those below the lowest band.
        /// </summary>
        public IEnumerable<NfceNaoTransmitidaResumoPorCaixaQueryResult> ObterResumoNfceNaoTransmitidasPorCaixa()
            => _vendRepository.ObterResumoNfceNaoTransmitidasPorCaixa();

        /// <summary>
        /// Returns true only when an alert e-mail was sent; no records, no band reached, a failed
        /// send, cancellation or an exception all give false. A null list of addresses is passed
        /// unchanged to the e-mail sender.
        /// </summary>
        public bool ProcessarAlertaNfceNaoTransmitidas(List<string> emailsDestino = null)
        {
            // Added to every summary string so a report can be matched to its log entries.
            var correlationId = Guid.NewGuid().ToString("N");
            var iniciadoEmUtc = DateTime.UtcNow;
            // Identity lookups never throw: a failing or blank value is replaced by the fallback,
            // so the report is built even when the company table cannot be read.
            var empresa = SafeGet(() => _cadEmpRepository.ApelidoEmpresa(), "Não identificado");
            // The legal name falls back to the short name, which may itself already be the "Não
            // identificado" placeholder.
            var razaoSocial = SafeGet(() => _cadEmpRepository.RazaoSocialEmpresa(), empresa);
            var cnpj = SafeGet(() => _cadEmpRepository.CNPJEmpresa(), "Não identificado");
            var erpCodigo = SafeGetInt(() => _cadEmpRepository.EmpCodEmpresa(), 0);

            // Status and summary are set on each exit path and read in the finally block: 2 is
            // used for the OK outcomes, 3 for an alert, 4 for an exception and 5 for cancellation.
            var status = 2;
            string resumo = null;
            string erro = null;
            string stackTrace = null;

            var logScope = new { Empresa = razaoSocial, Apelido = empresa, CNPJ = cnpj, EmailsDestino = emailsDestino };
            _log.LogInfoAsync("NFC-e pendentes | Início do monitoramento", logScope);

            try
            {
                // A null result from the repository is treated like an empty list, so Count, Sum
                // and Max below never run on null.
                var resultado = _vendRepository.ObterResumoNfceNaoTransmitidasPorCaixa()?.ToList()
                                ?? new List<NfceNaoTransmitidaResumoPorCaixaQueryResult>();

                if (resultado.Count == 0)
                {
                    _log.LogInfoAsync("NFC-e pendentes | Sem registros", logScope);
                    status = 2;
                    resumo = $"NFCE-PENDENTES | OK | Sem registros | Correlation={correlationId}";
                    return false;
                }

                // Both values cover all registers, not only the triggered band, and go into the
                // summary string.
                var totalPendentes = resultado.Sum(x => x.QtdPendentes);
                var maxDias = resultado.Max(x => x.DiasAtrasoMaximo);

                _log.LogInfoAsync("NFC-e pendentes | Snapshot", new
                {
                    logScope.Empresa,
                    logScope.Apelido,
                    logScope.CNPJ,
                    Caixas = resultado.Count,
                    TotalPendentes = totalPendentes,
                    MaxAtrasoDias = maxDias
                });

                // The three flags are mutually exclusive, so only the highest band reached is
                // alerted. Example: registers at 3, 7 and 12 days give Critico false, Atencao true
                // and Aviso false.
                var deveEnviarCritico = resultado.Any(x => x.DiasAtrasoMaximo >= FaixaCritico);
                var deveEnviarAtencao = !deveEnviarCritico && resultado.Any(x => x.DiasAtrasoMaximo >= FaixaAtencao);
                var deveEnviarAviso = !deveEnviarCritico && !deveEnviarAtencao && resultado.Any(x => x.DiasAtrasoMaximo >= FaixaAviso);

                // Every register is under 5 days here, so no e-mail is sent and the run is
                // reported as OK.
                if (!deveEnviarCritico && !deveEnviarAtencao && !deveEnviarAviso)
                {
                    _log.LogInfoAsync("NFC-e pendentes | Abaixo da faixa mínima (5+)", logScope);
                    status = 2;
                    resumo = $"NFCE-PENDENTES | OK | Abaixo da faixa (5+) | Total={totalPendentes} | MaxAtraso={maxDias} | Correlation={correlationId}";
                    return false;
                }

                int faixaDias;
                List<NfceNaoTransmitidaResumoPorCaixaQueryResult> caixasFaixa;

                // The chosen list is never empty, because the flag that selected the band proves
                // at least one register lies in its range, so the Max in the next log call cannot
                // throw.
                if (deveEnviarCritico)
                {
                    faixaDias = FaixaCritico;
                    caixasFaixa = resultado
                        .Where(x => x.DiasAtrasoMaximo >= FaixaCritico)
                        .OrderByDescending(x => x.QtdPendentes)
                        .ToList();
                }
                else if (deveEnviarAtencao)
                {
                    faixaDias = FaixaAtencao;
                    // The upper bound drops registers of higher bands. In the 3, 7, 12 example
                    // only the 12-day register is e-mailed; the 7-day one is left out because only
                    // the 10-day band is alerted.
                    caixasFaixa = resultado
                        .Where(x => x.DiasAtrasoMaximo >= FaixaAtencao && x.DiasAtrasoMaximo < FaixaCritico)
                        .OrderByDescending(x => x.QtdPendentes)
                        .ToList();
                }
                else
                {
                    faixaDias = FaixaAviso;
                    caixasFaixa = resultado
                        .Where(x => x.DiasAtrasoMaximo >= FaixaAviso && x.DiasAtrasoMaximo < FaixaAtencao)
                        .OrderByDescending(x => x.QtdPendentes)
                        .ToList();
                }

                _log.LogInfoAsync("NFC-e pendentes | Faixa acionada", new
                {
                    logScope.Empresa,
                    logScope.Apelido,
                    logScope.CNPJ,
                    FaixaDias = faixaDias,
                    CaixasNaFaixa = caixasFaixa.Count,
                    TotalPendentesNaFaixa = caixasFaixa.Sum(x => x.QtdPendentes),
                    MaxAtrasoNaFaixa = caixasFaixa.Max(x => x.DiasAtrasoMaximo)
                });

                // Registers are passed sorted by pending count, largest first; the label joins the
                // legal name and the short name.
                var enviado = _sendEmail.EnviarAlertaNfceNaoTransmitidas(
                    $"{razaoSocial} ({empresa})",
                    cnpj,
                    faixaDias,
                    caixasFaixa,
                    emailsDestino);

                _log.LogInfoAsync("NFC-e pendentes | Resultado do envio", new
                {
                    logScope.Empresa,
                    logScope.Apelido,
                    logScope.CNPJ,
                    FaixaDias = faixaDias,
                    Enviado = enviado
                });

                // This notice is shown once a band is triggered, whatever the e-mail result was.
                TextPrintingHelper.SimplesMensagem("NFCe", "E-mail enviado com a relação de NFCe sem autorização explicita da SEFAZ.");

                // Status 3 is set whether or not the e-mail went out; only the summary text tells
                // the two cases apart.
                status = 3;
                resumo = enviado
                    ? $"NFCE-PENDENTES | WARNING | Email enviado | Faixa={faixaDias} | Total={totalPendentes} | MaxAtraso={maxDias} | Correlation={correlationId}"
                    : $"NFCE-PENDENTES | WARNING | Email NÃO enviado | Faixa={faixaDias} | Total={totalPendentes} | MaxAtraso={maxDias} | Correlation={correlationId}";

                return enviado;
            }
            catch (OperationCanceledException)
            {
                status = 5;
                resumo = $"NFCE-PENDENTES | Cancelado | Correlation={correlationId}";
                return false;
            }
            catch (Exception ex)
            {
                status = 4;
                resumo = $"NFCE-PENDENTES | Falha não tratada | Correlation={correlationId}";
                erro = ex.Message;
                stackTrace = ex.StackTrace;
                _log.LogErrorAsync("NFC-e pendentes | Falha não tratada", new { contexto = logScope, Erro = ex.Message, ex.StackTrace });
                return false;
            }
            finally
            {
                // Runs after every return and after both catch blocks, so each run produces
                // exactly one report built from whatever status, summary and error fields were
                // set.
                var finalizadoEmUtc = DateTime.UtcNow;
                var payload = new DravavanControleReportExecucaoPayload
                {
                    Cnpj = cnpj,
                    RazaoSocial = razaoSocial,
                    NomeFantasia = empresa,
                    ErpCodigo = erpCodigo,
                    Identificador = _runtime.Identificador,
                    Host = _runtime.Host,
                    Versao = _runtime.Versao,
                    DataVersao = _runtime.DataVersao,
                    Comando = ComandoReport,
                    IniciadoEmUtc = iniciadoEmUtc,
                    FinalizadoEmUtc = finalizadoEmUtc,
                    Status = status,
                    Resumo = resumo,
                    Erro = erro,
                    StackTrace = stackTrace
                };

                // The returned task is discarded, so the method returns without waiting for the
                // report to finish.
                _ = _controle.ReportarExecucaoAsync(payload, 30);
            }
        }

        /// <summary>
        /// Gives the fallback both when the lookup throws and when it returns null, empty or
        /// whitespace.
        /// </summary>
        private static string SafeGet(Func<string> func, string fallback)
        {
            try
            {
                var value = func();
                return string.IsNullOrWhiteSpace(value) ? fallback : value;
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// Only an exception gives the fallback; a returned 0 is kept as it is.
        /// </summary>
        private static int SafeGetInt(Func<int> func, int fallback)
        {
            try { return func(); }
            catch { return fallback; }
        }
    }
}
