/*
 * Sends billing reminder emails for open invoices in three modes (before, on or after the due
 * date), all through ProcessarReguaCobranca. A run checks the send type, permission, the issuer's
 * company data, the SMTP settings and the day window, and any failed check ends the run early. It
 * then inserts Pendente tracking records, one transaction each, and reads back the Pendente
 * records for the mode. Those records are grouped by client and due date, and each group gets its
 * slips from the slips folder, a list of recipients and a single email. The result is written to
 * every record. Paid records are then marked aborted and old aborted records are purged. The only
 * shared state is the Firebird unit of work, always driven through ExecuteInTransactionAsync, and
 * the finally block always sends an execution report.
 */
using BrasaLia.Domain.Assistants.ReguaCobranca;
using BrasaLia.Domain.Helpers;
using BrasaLia.Domain.Interfaces.Database;
using BrasaLia.Domain.Interfaces.Database.Helpers;
using BrasaLia.Domain.Interfaces.Database.Repository;
using BrasaLia.Domain.Interfaces.Infrastructure;
using BrasaLia.Domain.Interfaces.Infrastructure.External;
using BrasaLia.Domain.Interfaces.Infrastructure.Helpers;
using BrasaLia.Domain.Interfaces.Infra;
using BrasaLia.Domain.Interfaces.Services;
using BrasaLia.Domain.Queries.Result.Parametros;
using BrasaLia.Domain.Queries.Result.ReguaCobranca;
using BrasaLia.Domain.Models.DravavanControle;
using BrasaLia.Infrastructure.Helpers;
using FirebirdSql.Data.FirebirdClient;
using MimeKit;
using static BrasaLia.Domain.Assistants.ReguaCobranca.MensagemLogAssistants;

namespace BrasaLia.Domain.Services;

public class ReguaCobrancaService : IReguaCobrancaService
{
    /// <summary>
    /// Status codes placed in the execution report. Sucesso covers a clean run and the no-items
    /// run, Warning covers early exits and runs with at least one failed group, Falha covers
    /// unhandled exceptions and Cancelado covers cancellation.
    /// </summary>
    private const int StatusSucesso = 2;
    private const int StatusWarning = 3;
    private const int StatusFalha = 4;
    private const int StatusCancelado = 5;

    private readonly IParametroRepository _parametroRepository;
    private readonly IReguaCobrancaRepository _reguaCobrancaRepository;
    private readonly ICadEmpRepository _cadEmpRepository;
    private readonly IControleHelper _controleHelper;
    private readonly ILogHelper _logHelper;
    private readonly ISendEmail _sendEmail;
    /// <summary>
    /// Shared unit of work. Every write in this class goes through ExecuteInTransactionAsync, which
    /// begins, commits or rolls back on it, so writes never overlap in one transaction.
    /// </summary>
    private readonly IUnitOfWorkFirebird _uowFirebird;
    /// <summary>
    /// Supplies host, identifier and version fields only for the execution report built in the
    /// finally block.
    /// </summary>
    private readonly IRuntimeContext _runtime;
    /// <summary>
    /// Receives the execution report at the end of every run, whatever the outcome.
    /// </summary>
    private readonly IDravavanControle _controle;

    public ReguaCobrancaService(
        IParametroRepository parametroRepository,
        IReguaCobrancaRepository reguaCobrancaRepository,
        ICadEmpRepository cadEmpRepository,
        IControleHelper controleHelper,
        ILogHelper logHelper,
        ISendEmail sendEmail,
        IUnitOfWorkFirebird uowFirebird,
        IRuntimeContext runtime,
        IDravavanControle controle)
    {
        // Null dependencies fail at construction, so the methods below never null-check these
        // fields.
        _parametroRepository = parametroRepository ?? throw new ArgumentNullException(nameof(parametroRepository));
        _reguaCobrancaRepository = reguaCobrancaRepository ?? throw new ArgumentNullException(nameof(reguaCobrancaRepository));
        _cadEmpRepository = cadEmpRepository ?? throw new ArgumentNullException(nameof(cadEmpRepository));
        _controleHelper = controleHelper ?? throw new ArgumentNullException(nameof(controleHelper));
        _logHelper = logHelper ?? throw new ArgumentNullException(nameof(logHelper));
        _sendEmail = sendEmail ?? throw new ArgumentNullException(nameof(sendEmail));
        _uowFirebird = uowFirebird ?? throw new ArgumentNullException(nameof(uowFirebird));
        _runtime = runtime ?? throw new ArgumentNullException(nameof(runtime));
        _controle = controle ?? throw new ArgumentNullException(nameof(controle));
    }

    /// <summary>
    /// Each public entry point only fixes the send type. The Pre, Pos and Vencimento types map to
    /// the report commands REGUA-COBRANCA-PRE, -POS and -VENC.
    /// </summary>
    public async Task ExecutarReguaCobrancaPreVencimento()
    {
        await ProcessarReguaCobranca(TipoDeEnvioAssistants.PreVencimento);
    }

    public async Task ExecutarReguaCobrancaPosVencimento()
    {
        await ProcessarReguaCobranca(TipoDeEnvioAssistants.PosVencimento);
    }

    public async Task ExecutarReguaCobrancaNoVencimento()
    {
        await ProcessarReguaCobranca(TipoDeEnvioAssistants.Vencimento);
    }

    /// <summary>
    /// Runs the whole pipeline for one send type. The variables declared before the try are read by
    /// the finally block, so the report can describe even a run that returned early or threw.
    /// </summary>
    private async Task ProcessarReguaCobranca(string tipoDeEnvio)
    {
        // Format N gives 32 hex digits without hyphens. The same id goes into every log entry and
        // every report summary, so all traces of one run can be joined.
        var corr = Guid.NewGuid().ToString("N");

        // The UTC time is sent in the report as the start, while startAt below measures the
        // elapsed milliseconds in the logs and summary.
        var iniciadoEmUtc = DateTime.UtcNow;
        // Starts as success. Every early return and catch overwrites it, and the finally block
        // reports whatever value holds at that moment.
        int status = StatusSucesso;
        string? resumoReport = null;
        string? erro = null;
        string? stackTrace = null;

        var startAt = DateTime.Now;

        int grupos = 0;
        int enviosOk = 0;
        int enviosFalha = 0;
        int totalTitulos = 0;
        int totalAnexos = 0;
        // Set only after pending records were found. The no-items path returns before it is set,
        // so the final status check never reaches it as false.
        bool houveItens = false;

        // These are read before the try so the report always has issuer data. SafeGet turns both a
        // thrown exception and a blank value into the fallback text.
        var razaoSocialEmitente = SafeGet(() => _cadEmpRepository.RazaoSocialEmpresa(), "Não identificado");
        var nomeFantasiaEmitente = SafeGet(() => _cadEmpRepository.ApelidoEmpresa(), "Não identificado");
        var cnpjEmitente = SafeGet(() => _cadEmpRepository.CNPJEmpresa(), "Não identificado");
        // A failure here yields 0, which cannot be told apart from a real code of 0.
        int erpCodigo = SafeGetInt(() => _cadEmpRepository.EmpCodEmpresa(), 0);

        // This is resolved before the type check, so an unknown type is still reported under the
        // generic REGUA-COBRANCA command.
        var comandoReport = ResolveComando(tipoDeEnvio);

        await _logHelper.LogInfoAsync("Régua de cobrança - Start", new
        {
            CorrelationId = corr,
            Tipo = tipoDeEnvio,
            Comando = comandoReport,
            Host = Environment.MachineName,
            Empresa = nomeFantasiaEmitente,
            CNPJ = cnpjEmitente
        });

        // Every return inside this try still passes through finally, so early warnings are
        // reported too.
        try
        {
            // 0) Validação tipo de envio
            if (!TipoEnvioValido(tipoDeEnvio))
            {
                // Exact string comparison against the three known constants; any other value,
                // including one in different case, ends the run with a warning.
                TextPrintingHelper.SimplesMensagem("Erro", "Não foi possível identificar o 'Tipo de Envio' da 'Régua de Cobrança'. Por favor, contate os administradores.", false);
                await _logHelper.LogWarnAsync("Régua de cobrança - Tipo inválido", new { CorrelationId = corr, Tipo = tipoDeEnvio });

                status = StatusWarning;
                resumoReport = comandoReport + " | WARNING | Tipo inválido | Correlation=" + corr;

                Thread.Sleep(1000);
                return;
            }

            // 1) Permissão
            if (!_parametroRepository.PermiteReguaCobranca())
            {
                await _logHelper.LogWarnAsync("Régua de cobrança - Permissão negada", new { CorrelationId = corr });
                TextPrintingHelper.SimplesMensagem("Erro", "Não foi possível realizar a análise da Régua de Cobrança devido à falta de permissão.", false);

                status = StatusWarning;
                resumoReport = comandoReport + " | WARNING | Permissão negada | Correlation=" + corr;

                return;
            }

            // 2) Emitente (response)
            if (string.IsNullOrEmpty(razaoSocialEmitente) || string.IsNullOrEmpty(cnpjEmitente) ||
                razaoSocialEmitente == "Não identificado" || cnpjEmitente == "Não identificado")
            {
                await _logHelper.LogErrorAsync("Régua de cobrança - Empresa inválida", new
                {
                    CorrelationId = corr,
                    Razao = razaoSocialEmitente,
                    CNPJ = cnpjEmitente
                });

                TextPrintingHelper.SimplesMensagem("Erro", "Dados cadastrais da empresa inválidos (Razão Social/CNPJ). Verifique as configurações.", false);

                status = StatusWarning;
                resumoReport = comandoReport + " | WARNING | Empresa inválida (Razão/CNPJ) | Correlation=" + corr;

                return;
            }

            // 3) Parâmetros
            var pastaBoletos = _parametroRepository.CaminhoPastaBoletos();
            // The slips folder may be null or empty here. That case is not rejected now but
            // handled per title in ResolverBoletosEValorAsync, where it becomes an error message
            // on each record.
            ConfiguracoesEmailQueryResult? configuracoesEmail = _parametroRepository.RetornaConfiguracoesEmail();

            if (configuracoesEmail == null)
            {
                await _logHelper.LogErrorAsync("Régua de cobrança - SMTP ausente", new { CorrelationId = corr });
                TextPrintingHelper.SimplesMensagem("Servidor SMTP", "Não foi possível definir as configurações do servidor de e-mail (SMTP).", false);

                status = StatusWarning;
                resumoReport = comandoReport + " | WARNING | SMTP ausente | Correlation=" + corr;

                Thread.Sleep(5000);
                return;
            }

            // Positive for pre-due, negated for post-due and 0 on the due day. For example, a
            // post-due setting of 5 becomes -5 here, and Math.Abs turns it back into 5 for the
            // email text.
            var diasParaAviso = ObterDiasParaAviso(tipoDeEnvio);
            await _logHelper.LogInfoAsync("Régua de cobrança - Janela", new
            {
                CorrelationId = corr,
                Tipo = tipoDeEnvio,
                Dias = diasParaAviso
            });

            // Null means the configuration was invalid or sending on the due day is turned off;
            // ObterDiasParaAviso has already shown the message and paused.
            if (diasParaAviso == null)
            {
                status = StatusWarning;
                resumoReport = comandoReport + " | WARNING | Configuração de dias inválida | Correlation=" + corr;
                return;
            }

            // 4) Semear acompanhamentos
            var pendentes = _reguaCobrancaRepository.RetornaTitulosPendentesAcompanhamento(diasParaAviso.Value, tipoDeEnvio);
            // A null result from the repository becomes an empty list. Distinct keeps one insert
            // per id, since a repeated id would only hit the unique constraint again.
            var pendentesDistinct = pendentes?.Distinct().ToList() ?? new List<int>();

            await _logHelper.LogInfoAsync("Régua de cobrança - Pendências para semear", new
            {
                CorrelationId = corr,
                Count = pendentes?.Count() ?? 0,
                Distinct = pendentesDistinct.Count
            });

            // An empty seed list does not end the run, because Pendente records seeded by earlier
            // runs can still be waiting to be sent.
            if (!pendentesDistinct.Any())
            {
                TextPrintingHelper.SimplesMensagemAtencao("Atenção", "Não há títulos disponíveis para iniciar o acompanhamento na 'Régua de Cobrança'.");
            }

            // Seeding must come before the fetch below, so that records inserted now as Pendente
            // for this type are part of the same run.
            await SeedAcompanhamentosAsync(pendentesDistinct, tipoDeEnvio, corr);

            // 5) Buscar pendentes
            var listaRegistrosPendentesEnviarAviso =
                _reguaCobrancaRepository.RetornaRegistrosPendentesEnvioDeAviso(tipoDeEnvio, StatusAssistants.Pendente);

            await _logHelper.LogInfoAsync("Régua de cobrança - Pendentes para envio", new
            {
                CorrelationId = corr,
                Count = listaRegistrosPendentesEnviarAviso.Count()
            });

            // 6) Sem itens?
            if (!listaRegistrosPendentesEnviarAviso.Any())
            {
                await _logHelper.LogInfoAsync("Régua de cobrança - End (sem itens)", new
                {
                    CorrelationId = corr,
                    ElapsedMs = (DateTime.Now - startAt).TotalMilliseconds
                });

                TextPrintingHelper.SimplesMensagem("Régua de Cobrança", "Não há boletos disponíveis para envio de e-mails na 'Régua de Cobrança'.", true);

                status = StatusSucesso;
                resumoReport = comandoReport + " | OK | Sem itens para envio | Correlation=" + corr;

                Thread.Sleep(5000);
                return;
            }

            houveItens = true;

            // 7) Agrupar
            var gruposResultado = listaRegistrosPendentesEnviarAviso.GroupBy(r => new
            {
                r.CODIGO_CLIENTE,
                r.RAZAO_SOCIAL_CLIENTE,
                r.EMAIL_FINANCEIRO,
                r.DATA_VENCIMENTO_DUPLICATA
            });

            // Read once per run and applied to every group, both when resolving slips and when
            // choosing the send method.
            var permiteSemAnexo = _parametroRepository.PermiteEnviarAvisoReguaCobrancaSemBoletoAnexo();

            // 8) Processar grupos
            foreach (var grupo in gruposResultado)
            {
                // Counts every group, including those skipped below for missing slips or missing
                // recipients.
                grupos++;

                var titulosCliente = grupo.ToList();
                totalTitulos += titulosCliente.Count;

                var (boletos, valorTotalCliente, faltamAnexos) = await ResolverBoletosEValorAsync(
                    titulosCliente, pastaBoletos, permiteSemAnexo, corr);

                // Adds the slips found even when the group is later skipped or sent without
                // attachments.
                totalAnexos += boletos.Count;

                await _logHelper.LogInfoAsync("Régua de cobrança - Grupo", new
                {
                    CorrelationId = corr,
                    Cliente = grupo.Key.RAZAO_SOCIAL_CLIENTE,
                    CodCliente = grupo.Key.CODIGO_CLIENTE,
                    Vencimento = grupo.Key.DATA_VENCIMENTO_DUPLICATA.ToString("yyyy-MM-dd"),
                    Titulos = titulosCliente.Count,
                    Anexos = boletos.Count,
                    FaltamAnexos = faltamAnexos,
                    PermiteSemAnexo = permiteSemAnexo,
                    ValorTotal = valorTotalCliente
                });

                // Sem anexos e envio sem anexo não permitido → conta como falha e segue
                if (faltamAnexos && !permiteSemAnexo)
                {
                    // The records already received an error message inside
                    // ResolverBoletosEValorAsync, so nothing more is persisted for this group.
                    enviosFalha++;
                    continue;
                }

                // Destinatários
                var destinatarios = await ResolverEValidarDestinatariosAsync(titulosCliente, grupo.Key.EMAIL_FINANCEIRO, corr);
                // An empty list is the failure signal: invalid or missing addresses have already
                // been written to the group's records.
                if (!destinatarios.Any())
                {
                    enviosFalha++;
                    continue;
                }

                // Envio
                bool resultadoEnvioEmail;
                // Attachments go out only when every title in the group has its slip. Otherwise,
                // with sending without slips allowed, the slips that were found are dropped and
                // the title count is passed instead.
                if (!faltamAnexos)
                {
                    resultadoEnvioEmail = _sendEmail.EnviarAvisoReguaDeCobrancaComAnexo(
                        boletos,
                        destinatarios,
                        configuracoesEmail,
                        grupo.Key.RAZAO_SOCIAL_CLIENTE,
                        valorTotalCliente,
                        Math.Abs(diasParaAviso.Value),
                        tipoDeEnvio,
                        razaoSocialEmitente,
                        cnpjEmitente,
                        grupo.Key.DATA_VENCIMENTO_DUPLICATA);
                }
                else
                {
                    resultadoEnvioEmail = _sendEmail.EnviarAvisoReguaDeCobrancaSemAnexo(
                        destinatarios,
                        configuracoesEmail,
                        grupo.Key.RAZAO_SOCIAL_CLIENTE,
                        titulosCliente.Count,
                        valorTotalCliente,
                        Math.Abs(diasParaAviso.Value),
                        tipoDeEnvio,
                        razaoSocialEmitente,
                        cnpjEmitente,
                        grupo.Key.DATA_VENCIMENTO_DUPLICATA);
                }

                // Contadores (sucesso ou falha do envio)
                if (resultadoEnvioEmail) enviosOk++;
                else enviosFalha++;

                // Persistir resultado
                await PersistirResultadoEnvioAsync(titulosCliente, destinatarios, resultadoEnvioEmail,
                    titulosCliente.Count, boletos.Count, faltamAnexos, corr);
            }

            // 9) Limpeza dos "antigos"
            await MarcarPagosPendentesComoAbortadosAsync(corr);
            await LimparAbortadosAntigosAsync(corr);

            // 10) End do loop
            await _logHelper.LogInfoAsync("Régua de cobrança - End", new
            {
                CorrelationId = corr, Grupos = grupos, EnviosSucesso = enviosOk, EnviosFalha = enviosFalha,
                TotalTitulos = totalTitulos, TotalAnexos = totalAnexos, ElapsedMs = (DateTime.Now - startAt).TotalMilliseconds
            });

            // houveItens is always true at this point, so the status reduces to Warning when any
            // group failed and Sucesso otherwise.
            status = (houveItens && enviosFalha > 0)
                ? StatusWarning
                : StatusSucesso;

            var statusTexto = status == StatusWarning ? "WARNING" : "OK";

            // Builds a summary such as "REGUA-COBRANCA-PRE | WARNING | Tipo=… | Grupos=3 | Ok=2 |
            // Falha=1 | …", with the elapsed time rounded to whole milliseconds.
            resumoReport = $"{comandoReport} | {statusTexto} | "
                         + $"Tipo={tipoDeEnvio} | Grupos={grupos} | Ok={enviosOk} | Falha={enviosFalha} | "
                         + $"Titulos={totalTitulos} | Anexos={totalAnexos} | "
                         + $"ElapsedMs={(DateTime.Now - startAt).TotalMilliseconds:0} | "
                         + $"Correlation={corr}";
        }
        catch (OperationCanceledException)
        {
            // Cancellation is reported with its own status and rethrown without a log entry; the
            // finally block still sends the report.
            status = StatusCancelado;
            resumoReport = comandoReport + " | Cancelado | Correlation=" + corr;
            throw;
        }
        catch (Exception e)
        {
            // Any other exception, including a rethrow from ExecuteInTransactionAsync or from
            // seeding, ends the run as Falha. The message and stack trace go into the report, and
            // the exception is rethrown after logging.
            status = StatusFalha;
            resumoReport = comandoReport + " | Falha na execução | Correlation=" + corr;

            erro = e.Message;
            stackTrace = e.StackTrace;

            await _logHelper.LogErrorAsync("Régua de cobrança - Falha não tratada", new
            {
                CorrelationId = corr,
                Tipo = tipoDeEnvio,
                Erro = e.Message,
                Stack = e.StackTrace
            });

            throw;
        }
        finally
        {
            var finalizadoEmUtc = DateTime.UtcNow;

            var payload = new DravavanControleReportExecucaoPayload
            {
                Cnpj = cnpjEmitente,
                RazaoSocial = razaoSocialEmitente,
                NomeFantasia = nomeFantasiaEmitente,
                ErpCodigo = erpCodigo,
                Host = _runtime.Host,
                Identificador = _runtime.Identificador,
                Versao = _runtime.Versao,
                DataVersao = _runtime.DataVersao,
                Comando = comandoReport,
                IniciadoEmUtc = iniciadoEmUtc,
                FinalizadoEmUtc = finalizadoEmUtc,
                Status = status,
                Resumo = resumoReport,
                Erro = erro,
                StackTrace = stackTrace
            };

            // The report task is discarded, not awaited, so the run ends without waiting for it
            // and any exception it raises is not observed here.
            _ = _controle.ReportarExecucaoAsync(payload, 30);
        }
    }

    /// <summary>
    /// Plain ordinal equality; no trimming or case folding.
    /// </summary>
    private static bool TipoEnvioValido(string tipoDeEnvio)
    {
        return tipoDeEnvio == TipoDeEnvioAssistants.PosVencimento
            || tipoDeEnvio == TipoDeEnvioAssistants.PreVencimento
            || tipoDeEnvio == TipoDeEnvioAssistants.Vencimento;
    }

    /// <summary>
    /// Unknown types fall back to the generic command so the report always has one.
    /// </summary>
    private static string ResolveComando(string tipoDeEnvio)
    {
        if (tipoDeEnvio == TipoDeEnvioAssistants.PreVencimento)
            return "REGUA-COBRANCA-PRE";

        if (tipoDeEnvio == TipoDeEnvioAssistants.PosVencimento)
            return "REGUA-COBRANCA-POS";

        if (tipoDeEnvio == TipoDeEnvioAssistants.Vencimento)
            return "REGUA-COBRANCA-VENC";

        return "REGUA-COBRANCA";
    }

    /// <summary>
    /// Returns the signed day offset passed to the seed query, or null after showing a message and
    /// blocking five seconds. An unknown type returns null with no message.
    /// </summary>
    private int? ObterDiasParaAviso(string tipo)
    {
        if (tipo == TipoDeEnvioAssistants.PreVencimento)
        {
            var dias = _parametroRepository.DiasParaAvisoReguaCobrancaPreVencimento();
            // Only zero is rejected, so this branch returns any nonzero configured value
            // unchanged.
            if (dias == 0)
            {
                TextPrintingHelper.SimplesMensagem("Régua de Cobrança", "Dias para aviso do pré-vencimento precisa ser maior que zero.", true);
                Thread.Sleep(5000);
                return null;
            }
            return dias;
        }
        if (tipo == TipoDeEnvioAssistants.PosVencimento)
        {
            // Negated so that post-due offsets are negative. For example, a setting of 3 gives -3,
            // and a setting of 0 still gives 0 and is rejected below.
            var dias = -_parametroRepository.DiasParaAvisoReguaCobrancaPosVencimento();
            if (dias == 0)
            {
                TextPrintingHelper.SimplesMensagem("Régua de Cobrança", "Dias para aviso do pós-vencimento precisa ser maior que zero.", true);
                Thread.Sleep(5000);
                return null;
            }
            return dias;
        }
        if (tipo == TipoDeEnvioAssistants.Vencimento)
        {
            if (!_parametroRepository.EnviarAvisoReguaCobrancaNoVencimento())
            {
                TextPrintingHelper.SimplesMensagem("Régua de Cobrança", "Não é permitido o envio do aviso no dia do vencimento do título.", true);
                Thread.Sleep(5000);
                return null;
            }
            // The due-day mode has no configurable offset; it only depends on the flag above.
            return 0;
        }
        return null;
    }

    /// <summary>
    /// Wraps a synchronous action in one Firebird transaction. If the action or the Commit throws,
    /// the transaction is rolled back, the error is logged as TxError, a console message is shown
    /// and the thread blocks five seconds before the original exception is rethrown. The caller
    /// decides whether to absorb it.
    /// </summary>
    private async Task ExecuteInTransactionAsync(Action action, string mensagemErroContexto, string correlationId)
    {
        _uowFirebird.BeginTransaction();
        try
        {
            action();
            _uowFirebird.Commit();
        }
        catch (Exception ex)
        {
            _uowFirebird.Rollback();
            await _logHelper.LogErrorAsync("Régua de cobrança - TxError", new
            {
                CorrelationId = correlationId,
                Contexto = mensagemErroContexto,
                Erro = ex.Message,
                Stack = ex.StackTrace
            });
            TextPrintingHelper.SimplesMensagem("Erro", $"{mensagemErroContexto}. Detalhes: {ex.Message} - Consulte os logs para mais detalhes", false);
            Thread.Sleep(5000);
            // A bare rethrow keeps the original exception type and stack, which IsUniqueViolation
            // relies on to see the FbException directly.
            throw;
        }
    }

    /// <summary>
    /// Detects a duplicate insert by message text. It checks the Firebird exception's own message
    /// first, then the full ToString, which includes inner exceptions and also matches the
    /// UNQ1_REGUA_COBRANCA constraint name.
    /// </summary>
    private static bool IsUniqueViolation(Exception ex)
    {
        if (ex is FbException fb && !string.IsNullOrWhiteSpace(fb.Message) &&
            fb.Message.Contains("violation of PRIMARY or UNIQUE KEY constraint", StringComparison.OrdinalIgnoreCase))
            return true;

        var msg = ex.ToString();
        return msg.Contains("violation of PRIMARY or UNIQUE KEY constraint", StringComparison.OrdinalIgnoreCase)
            || msg.Contains("UNQ1_REGUA_COBRANCA", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Inserts one Pendente record per id, each in its own transaction, so a duplicate only rolls
    /// back that one insert. Inserts committed before a failure stay in the database.
    /// </summary>
    private async Task SeedAcompanhamentosAsync(IList<int> pendentesDistinct, string tipoDeEnvio, string correlationId)
    {
        // Only logs and returns; the caller treats an empty seed list as normal.
        if (pendentesDistinct is null || pendentesDistinct.Count == 0)
        {
            await _logHelper.LogInfoAsync("Régua de cobrança - Seed (vazio)", new
            {
                CorrelationId = correlationId,
                Tipo = tipoDeEnvio
            });
            return;
        }

        int inseridos = 0;
        int ignoradosDuplicidade = 0;
        int falhas = 0;

        foreach (var duprId in pendentesDistinct)
        {
            try
            {
                // semeia 1 item por transação (evita abortar o todo em caso de duplicidade)
                await ExecuteInTransactionAsync(() =>
                {
                    // The new record starts as Pendente for this send type and is timestamped with
                    // the local time.
                    var reguaCobranca = new Entities.ReguaCobranca(
                        duprId,
                        tipoDeEnvio,
                        DateTime.Now,
                        StatusAssistants.Pendente,
                        null
                    );
                    // The id comes from the control sequence for REGUA_COBRANCA.FD_ID and must be
                    // set before Create.
                    reguaCobranca.setId(_controleHelper.SequenciaControle("REGUA_COBRANCA", "FD_ID"));
                    _reguaCobrancaRepository.Create(reguaCobranca);
                }, "Erro ao confirmar acompanhamentos da Régua de Cobrança", correlationId);

                // Counted only after the commit succeeded.
                inseridos++;
            }
            catch (Exception ex) when (IsUniqueViolation(ex))
            {
                // Each duplicate has already gone through ExecuteInTransactionAsync's catch, so it
                // was rolled back, logged as TxError and blocked five seconds before being counted
                // here.
                ignoradosDuplicidade++;
                await _logHelper.LogWarnAsync("Régua de cobrança - Seed (duplicidade ignorada)", new
                {
                    CorrelationId = correlationId,
                    Tipo = tipoDeEnvio,
                    Duprid = duprId,
                    Detalhe = ex.Message
                });
                // segue para o próximo
            }
            catch (Exception ex)
            {
                // Any non-duplicate failure is rethrown, so the summary below only runs when this
                // counter is still 0.
                falhas++;
                await _logHelper.LogErrorAsync("Régua de cobrança - Seed (falha item)", new
                {
                    CorrelationId = correlationId,
                    Tipo = tipoDeEnvio,
                    Duprid = duprId,
                    Erro = ex.Message,
                    Stack = ex.StackTrace
                });
                // Interrompe ao primeiro erro
                throw;
            }
        }

        await _logHelper.LogInfoAsync("Régua de cobrança - Seed (resumo)", new
        {
            CorrelationId = correlationId,
            Tipo = tipoDeEnvio,
            PendentesDistinct = pendentesDistinct.Count,
            Inseridos = inseridos,
            DuplicidadesIgnoradas = ignoradosDuplicidade,
            Falhas = falhas
        });
    }

    /// <summary>
    /// Finds each title's slip and sums the amounts. The sum includes titles without a slip only
    /// when sending without slips is allowed. With sending without slips not allowed, each missing
    /// slip writes an error message to that title's record instead. The third value is true when
    /// any title lacks a slip.
    /// </summary>
    private async Task<(List<MimePart> boletos, decimal valorTotal, bool faltamAnexos)> ResolverBoletosEValorAsync(
        IList<RegistrosPendenteEnvioEmailQueryResult> titulosCliente,
        string? pastaBoletos,
        bool permiteSemAnexo,
        string correlationId)
    {
        var boletos = new List<MimePart>();
        decimal soma = 0;

        foreach (var titulo in titulosCliente)
        {
            var ano = titulo.DATA_EMISSAO_DUPLICATA.Year.ToString();
            // Slips are looked up in a subfolder named after the title's issue year. A null folder
            // becomes an empty string, so the search path is just the year as a relative path.
            var basePath = Path.Combine(pastaBoletos ?? string.Empty, ano);

            var anexo = NotaFiscalAnexosHelper.PesquisarBoletoPorNome(basePath, titulo.NUMERO_DUPLICATA);
            if (anexo != null)
            {
                boletos.Add(anexo);
                soma += titulo.VALOR_DUPLICATA;
            }
            else if (permiteSemAnexo)
            {
                // For example, with this allowed, three titles of which two have slips sum all
                // three values; the group then goes out without attachments, because faltamAnexos
                // is true.
                soma += titulo.VALOR_DUPLICATA;
                await _logHelper.LogWarnAsync("Régua de cobrança - Boleto ausente (permitido sem anexo)",
                    new { CorrelationId = correlationId, Duplicata = titulo.NUMERO_DUPLICATA, Path = basePath });
            }
            else
            {
                var regDb = _reguaCobrancaRepository.GetPorId(titulo.REGUA_COBRANCA_ID);
                if (regDb is null)
                {
                    TextPrintingHelper.SimplesMensagem("Erro", $"ID: {titulo.REGUA_COBRANCA_ID} do registro não encontrado na 'Régua de Cobrança'.", false);
                    await _logHelper.LogErrorAsync("Régua de cobrança - Registro não encontrado para marcar erro de anexo",
                        new { CorrelationId = correlationId, ReguaId = titulo.REGUA_COBRANCA_ID, Duplicata = titulo.NUMERO_DUPLICATA });
                    Thread.Sleep(5000);
                    // Returns at once, leaving the remaining titles unchecked. The true flag makes
                    // the caller either skip the group or send it without attachments.
                    return (boletos, soma, faltamAnexos: true);
                }

                await ExecuteInTransactionAsync(() =>
                {
                    // The stored message tells a missing folder apart from a missing file. Each
                    // title gets its own transaction here.
                    if (string.IsNullOrEmpty(pastaBoletos))
                    {
                        regDb.SetMensagemLogErro(ErroLocalizacaoPastaBoletos);
                        TextPrintingHelper.SimplesMensagem("Erro", ErroLocalizacaoPastaBoletos, false);
                    }
                    else
                    {
                        regDb.SetMensagemLogErro(ErroLocalizacaoBoletos);
                        TextPrintingHelper.SimplesMensagem("Erro", ErroLocalizacaoBoletos, false);
                    }

                    _reguaCobrancaRepository.Update(regDb, "FD_ID");
                }, "Erro ao confirmar transação para marcação de erro de anexo", correlationId);

                if (string.IsNullOrEmpty(pastaBoletos))
                {
                    await _logHelper.LogErrorAsync("Régua de cobrança - Pasta de boletos não configurada",
                        new { CorrelationId = correlationId, ReguaId = titulo.REGUA_COBRANCA_ID });
                }
                else
                {
                    await _logHelper.LogErrorAsync("Régua de cobrança - Arquivo de boleto não encontrado",
                        new { CorrelationId = correlationId, ReguaId = titulo.REGUA_COBRANCA_ID, Duplicata = titulo.NUMERO_DUPLICATA, Path = basePath });
                }
            }
        }

        // True when no slip was found or the counts differ. For example, three titles with three
        // slips give false, and three titles with two slips give true.
        bool faltam = boletos.Count <= 0 || titulosCliente.Count != boletos.Count;

        await _logHelper.LogInfoAsync("Régua de cobrança - Resumo anexos por cliente", new
        {
            CorrelationId = correlationId,
            Titulos = titulosCliente.Count,
            Anexos = boletos.Count,
            FaltamAnexos = faltam,
            Soma = soma
        });

        return (boletos, soma, faltam);
    }

    /// <summary>
    /// Parses the finance email field and validates every address. On any problem it writes an
    /// error message to every record of the group and returns an empty list, which the caller
    /// counts as a failed group.
    /// </summary>
    private async Task<List<string>> ResolverEValidarDestinatariosAsync(
        IList<RegistrosPendenteEnvioEmailQueryResult> titulosCliente,
        string? rawEmails,
        string correlationId)
    {
        var destinatarios = ResolverDestinatarios(rawEmails);

        // The invalid-address check runs first. An empty list has no invalid entries, so it falls
        // through to the no-recipient branch.
        if (PossuiEmailInvalido(destinatarios, out var emailInvalido))
        {
            await _logHelper.LogWarnAsync("Régua de cobrança - E-mail inválido detectado",
                new { CorrelationId = correlationId, Email = emailInvalido, Raw = rawEmails });

            // All records of the group are updated in one transaction. Records no longer found are
            // skipped without a message.
            await ExecuteInTransactionAsync(() =>
            {
                foreach (var titulo in titulosCliente)
                {
                    var regDb = _reguaCobrancaRepository.GetPorId(titulo.REGUA_COBRANCA_ID);
                    if (regDb is not null)
                    {
                        regDb.SetMensagemLogErro(ErroEmailInvalido + " " + emailInvalido);
                        _reguaCobrancaRepository.Update(regDb, "FD_ID");
                    }
                }
            }, "Erro ao confirmar transação (e-mails inválidos)", correlationId);

            return new List<string>();
        }

        if (!destinatarios.Any())
        {
            await _logHelper.LogWarnAsync("Régua de cobrança - Sem destinatários",
                new { CorrelationId = correlationId, Raw = rawEmails });

            await ExecuteInTransactionAsync(() =>
            {
                foreach (var titulo in titulosCliente)
                {
                    var regDb = _reguaCobrancaRepository.GetPorId(titulo.REGUA_COBRANCA_ID);
                    if (regDb is not null)
                    {
                        regDb.SetMensagemLogErro(ErroSemEmail);
                        _reguaCobrancaRepository.Update(regDb, "FD_ID");
                    }
                }
            }, "Erro ao confirmar transação (ausência de e-mails)", correlationId);

            return new List<string>();
        }

        await _logHelper.LogInfoAsync("ReguaCobranca - Destinatários válidos",
            new { CorrelationId = correlationId, Qtde = destinatarios.Count });

        return destinatarios;
    }

    /// <summary>
    /// Writes the send result to every record of the group. Records are loaded before the
    /// transaction, and those not found only produce a console message and are left out.
    /// </summary>
    private async Task PersistirResultadoEnvioAsync(
        IList<RegistrosPendenteEnvioEmailQueryResult> titulosCliente,
        List<string> destinatarios,
        bool sucesso,
        int qtdTitulos,
        int qtdAnexos,
        bool faltamAnexos,
        string correlationId)
    {
        // carrega fora da TX para não ficar pesado na transação
        var regs = new List<Entities.ReguaCobranca>();
        foreach (var t in titulosCliente)
        {
            var reg = _reguaCobrancaRepository.GetPorId(t.REGUA_COBRANCA_ID);
            if (reg is not null) regs.Add(reg);
            else TextPrintingHelper.SimplesMensagem("Erro", $"ID: {t.REGUA_COBRANCA_ID} do registro não encontrado na 'Régua de Cobrança'.", false);
        }

        await ExecuteInTransactionAsync(() =>
        {
            var destinatariosFiltrados = destinatarios.Where(d => !string.IsNullOrWhiteSpace(d)).ToList();
            var destinatariosTexto = string.Join(";", destinatariosFiltrados);

            foreach (var registro in regs)
            {
                if (sucesso)
                {
                    // The success text depends on how the email was sent: the title count when it
                    // went without slips, the attachment count when it carried them.
                    string msg = faltamAnexos
                        ? SucessoEnvioAvisoSemBoletosDetalhado(qtdTitulos)
                        : SucessoEnvioAvisoComBoletosDetalhado(qtdAnexos);

                    registro.SetMensagemLogSucesso(msg + SufixoDestinatarios + destinatariosTexto);

                    TextPrintingHelper.SimplesMensagem("Régua de Cobrança", msg + SufixoDestinatarios + destinatariosTexto, true);
                }
                else
                {
                    string msgErro = ErroEnviarEmail + " " + destinatariosTexto;
                    registro.SetMensagemLogErro(msgErro);
                }

                _reguaCobrancaRepository.Update(registro, "FD_ID");
            }

            // ResolverDestinatarios never yields empty entries, so this normally removes nothing.
            // It changes the caller's list, whose count is logged below.
            destinatarios.RemoveAll(string.IsNullOrEmpty);
        }, "Ocorreu um erro ao confirmar o envio dos boletos no .FDB", correlationId);

        await _logHelper.LogInfoAsync("Régua de cobrança - Resultado envio (grupo)", new
        {
            CorrelationId = correlationId,
            Sucesso = sucesso,
            Titulos = qtdTitulos,
            Anexos = qtdAnexos,
            FaltamAnexos = faltamAnexos,
            Destinatarios = destinatarios.Count
        });
    }

    /// <summary>
    /// Records still Pendente whose titles are now paid get an abort message, all in one
    /// transaction; nothing is opened when there are none.
    /// </summary>
    private async Task MarcarPagosPendentesComoAbortadosAsync(string correlationId)
    {
        var registrosPagos = _reguaCobrancaRepository.RetornaRegistrosPagos(StatusAssistants.Pendente);

        if (!registrosPagos.Any()) return;

        await ExecuteInTransactionAsync(() =>
        {
            foreach (var registro in registrosPagos)
            {
                registro.SetMensagemLogAborto(AbortoTituloPago);
                _reguaCobrancaRepository.Update(registro, "FD_ID");
            }
        }, "Erro ao confirmar títulos pagos", correlationId);

        await _logHelper.LogInfoAsync("Régua de cobrança - Pagos pendentes marcados como abortados",
            new { CorrelationId = correlationId, Quantidade = registrosPagos.Count() });
    }

    /// <summary>
    /// Always opens a transaction, even when no aborted record qualifies as old. The console
    /// message is shown only after the commit.
    /// </summary>
    private async Task LimparAbortadosAntigosAsync(string correlationId)
    {
        await ExecuteInTransactionAsync(() =>
        {
            _reguaCobrancaRepository.RemovendoRegistrosAntigos(StatusAssistants.Abortado);
        }, "Erro ao remover registros abortados (antigos)", correlationId);

        TextPrintingHelper.SimplesMensagem("Régua de Cobrança", "Removendo os registros abortados (antigos) no banco de dados.", true);

        await _logHelper.LogInfoAsync("Régua de cobrança - Abortados antigos removidos",
            new { CorrelationId = correlationId, Ok = true });
    }

    private static List<string> ResolverDestinatarios(string? emailsFinanceiro)
    {
        var lista = new List<string>();

        if (string.IsNullOrWhiteSpace(emailsFinanceiro))
            return lista;

        var tokens = emailsFinanceiro
            .Replace("\r", " ")
            .Replace("\n", " ")
            .Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

        foreach (var t in tokens)
        {
            var e = t.Trim();
            // Trim removes whitespace the split does not, such as tabs, and tokens that end up
            // blank are dropped.
            if (!string.IsNullOrWhiteSpace(e)) lista.Add(e);
        }

        return lista;
    }

    /// <summary>
    /// Stops at the first address the validator rejects and reports only that one.
    /// </summary>
    private static bool PossuiEmailInvalido(IEnumerable<string> destinatarios, out string emailInvalido)
    {
        emailInvalido = string.Empty;
        foreach (var d in destinatarios)
        {
            if (!ValidadorHelper.EmailValido(d))
            {
                // Addresses over 40 characters are replaced by a fixed text in the message stored
                // on each record.
                emailInvalido = d.Length > 40 ? "Não foi possivel identificar o e-mail" : d;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Swallows any exception and maps null or whitespace results to the fallback, so callers never
    /// receive a blank string.
    /// </summary>
    private static string SafeGet(Func<string> func, string fallback)
    {
        try
        {
            var v = func();
            return string.IsNullOrWhiteSpace(v) ? fallback : v;
        }
        catch
        {
            return fallback;
        }
    }

    /// <summary>
    /// Only exceptions map to the fallback; a returned value, including 0, passes through
    /// unchanged.
    /// </summary>
    private static int SafeGetInt(Func<int> func, int fallback)
    {
        try { return func(); }
        catch { return fallback; }
    }
}
