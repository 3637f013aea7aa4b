/*
 * Compares stock balances with batch totals and returns true only when the repository reports no
 * discrepancies. Company metadata is read first. If there are discrepancy rows, the embedded
 * FastReport template is filled and exported to an in-memory PDF, which is emailed as an
 * attachment, and a bounded snapshot of the rows is logged. Each branch sets status and a summary,
 * and the finally block always turns them into an execution record for the monitoring client.
 * Status codes are 2 for OK, 3 for failure (including discrepancies found), 4 for an exception and
 * 5 for cancellation.
 */
using System.Linq;
using System.Reflection;
using FastReport;
using FastReport.Export.PdfSimple;
using BrasaLia.Domain.Interfaces.Database.Repository;
using BrasaLia.Domain.Interfaces.Infra;
using BrasaLia.Domain.Interfaces.Infrastructure;
using BrasaLia.Domain.Interfaces.Infrastructure.External;
using BrasaLia.Domain.Interfaces.Infrastructure.Helpers;
using BrasaLia.Domain.Interfaces.Services;
using BrasaLia.Domain.Models.DravavanControle;
using BrasaLia.Domain.Queries.Result.Cadpro;
using BrasaLia.Domain.Services;
using BrasaLia.Infrastructure.Helpers;
using MimeKit;

namespace BrasaLia.Domain.Services
{
    public sealed class CadproService : ICadproService
    {
        /// <summary>
        /// Must match the manifest name of the template embedded in the executing assembly. If it
        /// does not, the lookup below throws and the run ends with status 4.
        /// </summary>
        private const string ReportResourceName = "BrasaLia.Infrastructure.Reports.AnaliseEstoqueLote.frx";
        private const string ReportFileName = "Analise_Estoque_x_Lote.pdf";
        /// <summary>
        /// Passed to the PDF exporter. Lower values give a smaller attachment and coarser embedded
        /// images.
        /// </summary>
        private const int PdfJpegQuality = 50;

        /// <summary>
        /// Both limits keep the log payload bounded: at most this many rows are logged, and each
        /// description is cut to SnapshotMaxTextLen characters.
        /// </summary>
        private const int SnapshotMaxItems = 50;
        private const int SnapshotMaxTextLen = 120;

        /// <summary>
        /// Sent as the command in the monitoring record. The same text prefixes every summary
        /// string.
        /// </summary>
        private const string ComandoReport = "SALDOESTOQUEXLOTES";

        private readonly ICadProRepository _cadproRepository;
        private readonly ICadEmpRepository _cadempRepository;
        private readonly ISendEmail _sendEmail;
        private readonly ILogHelper _log;
        private readonly IRuntimeContext _runtime;
        private readonly IDravavanControle _controle;

        /// <summary>
        /// Any null dependency is rejected at construction, so the fields can be used without null
        /// checks later.
        /// </summary>
        public CadproService(
            ICadProRepository cadproRepository,
            ISendEmail sendEmail,
            ICadEmpRepository cadempRepository,
            ILogHelper logHelper,
            IRuntimeContext runtime,
            IDravavanControle controle
        )
        {
            _cadproRepository = cadproRepository ?? throw new ArgumentNullException(nameof(cadproRepository));
            _sendEmail = sendEmail ?? throw new ArgumentNullException(nameof(sendEmail));
            _cadempRepository = cadempRepository ?? throw new ArgumentNullException(nameof(cadempRepository));
            _log = logHelper ?? throw new ArgumentNullException(nameof(logHelper));
            _runtime = runtime ?? throw new ArgumentNullException(nameof(runtime));
            _controle = controle ?? throw new ArgumentNullException(nameof(controle));
        }

        public bool AnaliseSaldoEstoquexLote()
        {
            // The "N" format gives 32 hex digits with no hyphens. The same id appears in the email
            // subject, the logs and the summary, so one run can be traced across all three.
            var correlationId = Guid.NewGuid().ToString("N");
            var startedAtUtc = DateTime.UtcNow;

            // Every exit path overwrites this before the finally block reads it. The initial value
            // only stands if nothing else assigns it.
            int status = 2; // 2=OK
            string? resumo = null;
            string? erro = null;
            string? stack = null;

            // Null values are replaced with a placeholder text, so these three variables are never
            // null from here on.
            var razaoSocialEmpresa = _cadempRepository.RazaoSocialEmpresa() ?? "Não identificado";
            var apelidoEmpresa = _cadempRepository.ApelidoEmpresa() ?? "Não identificado";
            var cnpjEmpresa = _cadempRepository.CNPJEmpresa() ?? "Não identificado";

            // A failure while reading the code yields 0 instead of ending the method before the
            // try starts.
            var empCodEmpresa = SafeGetInt(() => _cadempRepository.EmpCodEmpresa(), fallback: 0);

            try
            {
                if (apelidoEmpresa == null || cnpjEmpresa == null)
                {
                    _log.LogWarnAsync(
                        "Análise de saldo de estoque por lotes - Empresa sem apelido/CNPJ",
                        new { CorrelationId = correlationId, Apelido = apelidoEmpresa, CNPJ = cnpjEmpresa },
                        "BrasaLia"
                    ).ConfigureAwait(false);

                    TextPrintingHelper.SimplesMensagem("Estoque", "Metadados da empresa incompletos (apelido/CNPJ).", false);

                    status = 3; // 3=Falha
                    resumo = $"SALDOESTOQUEXLOTES | Metadados incompletos (apelido/CNPJ) | Correlation={correlationId}";
                    return false;
                }

                // A null or empty result is the only route to status 2 and a true return.
                var resultado = _cadproRepository.RelatorioSaldoEstoquexLote();

                if (resultado == null || !resultado.Any())
                {
                    // The logging task is not awaited, so its failures never reach the catch
                    // blocks below.
                    _log.LogInfoAsync(
                        "Análise de saldo de estoque por lotes - Sem divergências (Saldo x Lote)",
                        new { CorrelationId = correlationId, Empresa = apelidoEmpresa },
                        "BrasaLia"
                    ).ConfigureAwait(false);

                    TextPrintingHelper.SimplesMensagem(
                        "Estoque",
                        "Não identificamos divergências ao comparar o saldo de estoque com a soma das quantidades dos lotes.",
                        true
                    );

                    status = 2; // 2=OK
                    resumo = $"SALDOESTOQUEXLOTES | OK | Sem divergências | Correlation={correlationId}";
                    return true;
                }

                // The report is disposed when the try scope ends, after the email has been sent.
                using var report = new Report();

                // The resource stream is only needed while the template loads, so it is closed
                // right after Load.
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ReportResourceName))
                {
                    if (stream == null)
                        throw new InvalidOperationException(
                            $"Recurso de relatório não localizado: {ReportResourceName}"
                        );

                    report.Load(stream);
                }

                report.SetParameterValue("RAZAO_SOCIAL", razaoSocialEmpresa);
                report.SetParameterValue("CNPJ", FormatCnpj(cnpjEmpresa));

                // The template's data bands must reference the rows by the name "Produtos". The 6
                // limits how deep nested properties are exposed to the template.
                report.Report.Dictionary.RegisterBusinessObject(resultado, "Produtos", 6, true);
                // Prepare builds the pages and must run after the parameters and data are set, or
                // the export would not include them.
                report.Prepare();

                using var ms = new MemoryStream();
                using (var pdfExport = new PDFSimpleExport { JpegQuality = PdfJpegQuality })
                    pdfExport.Export(report, ms);

                // The export leaves the position at the end of the stream. Without the rewind,
                // MimeContent would read from there and the attachment would be empty.
                ms.Position = 0;

                // The attachment wraps ms directly, and ms is disposed at the end of the try. The
                // email must therefore be sent within this scope.
                var mimePart = new MimePart("application", "pdf")
                {
                    Content = new MimeContent(ms, ContentEncoding.Default),
                    ContentDisposition = new ContentDisposition { Disposition = "attachment" },
                    ContentTransferEncoding = ContentEncoding.Base64,
                    FileName = ReportFileName
                };

                var assunto = $"Divergências: Estoque x Lote | {apelidoEmpresa} | {correlationId}";
                var conteudo = "Segue em anexo as divergências identificadas entre o saldo de estoque e a soma das quantidades por lote.";

                // If this send throws, control goes to the general catch and the run is recorded
                // with status 4.
                _sendEmail.NotificarSucessoComAnexo(
                    apelidoEmpresa,
                    assunto,
                    conteudo,
                    new List<MimePart> { mimePart }
                );

                TextPrintingHelper.SimplesMensagem("Estoque", "E-mail enviado com o relatório de divergências (Estoque x Lote).", true);

                var snapshot = BuildSnapshot(resultado, maxItems: SnapshotMaxItems, maxText: SnapshotMaxTextLen);

                _log.LogInfoAsync(
                    "Análise de saldo de estoque por lotes - Relatório enviado por e-mail",
                    new
                    {
                        CorrelationId = correlationId,
                        Empresa = apelidoEmpresa,
                        RazaoSocial = razaoSocialEmpresa,
                        CNPJ = cnpjEmpresa,
                        KPIs = new
                        {
                            TotalItens = snapshot.TotalItens,
                            SomaDiferencas = snapshot.SomaDiferencas,
                            MaiorDivergenciaAbsoluta = snapshot.MaiorDiferenca,
                            CodigoMaiorDivergencia = snapshot.ProdutoCodigoMaiorDif,
                            ReferenciaMaiorDivergencia = snapshot.ProdutoRefMaiorDif
                        },
                        Report = new
                        {
                            Resource = ReportResourceName,
                            PdfQuality = PdfJpegQuality,
                            Anexo = ReportFileName
                        },
                        DivergenciasSnapshot = snapshot.Top50
                    },
                    "BrasaLia"
                ).ConfigureAwait(false);

                // Finding discrepancies counts as a failed check, so the method returns false even
                // though the email went out.
                status = 3; // 3=Falha
                resumo = $"SALDOESTOQUEXLOTES | Divergências encontradas | Email enviado | Itens={snapshot.TotalItens} | Correlation={correlationId}";

                return false;
            }
            catch (OperationCanceledException)
            {
                status = 5; // 5=Cancelado
                resumo = $"SALDOESTOQUEXLOTES | Cancelado | Correlation={correlationId}";
                return false;
            }
            catch (Exception exc)
            {
                status = 4; // 4=Exception
                resumo = $"SALDOESTOQUEXLOTES | Falha na execução | Correlation={correlationId}";
                erro = exc.Message;
                stack = exc.StackTrace;

                _log.LogErrorAsync(
                    "Análise de saldo de estoque por lotes - Falha na análise (Saldo x Lote)",
                    new { CorrelationId = correlationId, Erro = exc.Message, Stack = exc.StackTrace },
                    "BrasaLia"
                ).ConfigureAwait(false);

                TextPrintingHelper.SimplesMensagem("Estoque", $"Falha ao executar a análise Estoque x Lote. Detalhes: {exc.Message}", false);

                return false;
            }
            finally
            {
                // This block runs after every return in the try and after each catch, so status,
                // resumo, erro and stack already hold their final values.
                var finalizedAtUtc = DateTime.UtcNow;

                // Empty metadata becomes the placeholder text. erro and stack stay null unless the
                // general catch ran.
                var payload = new DravavanControleReportExecucaoPayload
                {
                    Cnpj = cnpjEmpresa,
                    RazaoSocial = razaoSocialEmpresa,
                    NomeFantasia = apelidoEmpresa,
                    ErpCodigo = empCodEmpresa,

                    Host = _runtime.Host,
                    Identificador = _runtime.Identificador,
                    Versao = _runtime.Versao,
                    DataVersao = _runtime.DataVersao,

                    Comando = ComandoReport,

                    IniciadoEmUtc = startedAtUtc,
                    FinalizadoEmUtc = finalizedAtUtc,
                    Status = status,

                    Resumo = resumo,
                    Erro = erro,
                    StackTrace = stack
                };

                // falha silenciosa proposital
                _ = _controle.ReportarExecucaoAsync(payload);
            }
        }

        /// <summary>
        /// Non-digits are removed first. For example, "12.345.678/0001-95" or "12345678000195" both
        /// become "12.345.678/0001-95". Leading zeros survive because the custom format pads to 14
        /// digits: 01234567000100 becomes "01.234.567/0001-00". Input with any other digit count is
        /// returned unchanged.
        /// </summary>
        private static string FormatCnpj(string cnpjRaw)
        {
            if (string.IsNullOrWhiteSpace(cnpjRaw))
                return "00.000.000/0000-00";

            var digits = new string(cnpjRaw.Where(char.IsDigit).ToArray());
            if (digits.Length != 14)
                return cnpjRaw;

            // char.IsDigit also accepts non-ASCII digits, which ulong.TryParse rejects. In that
            // case the method falls through and returns the raw input.
            if (ulong.TryParse(digits, out var n))
                return n.ToString(@"00\.000\.000\/0000\-00");

            return cnpjRaw;
        }

        /// <summary>
        /// Null or empty input gives an empty string. Otherwise the method keeps at most the first
        /// max characters.
        /// </summary>
        private static string Trunc(string? s, int max)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;

            return s.Length <= max ? s : s.Substring(0, max);
        }

        /// <summary>
        /// Each row's difference is the batch balance minus the current stock balance, and rows are
        /// ordered by absolute difference, largest first. For example, batch 10 with stock 12 gives
        /// -2 and batch 5 with stock 2 gives 3, so the order is 3 then -2. The signed sum is 1 and
        /// MaiorDiferenca is 3, keeping its sign. With no rows, the three top-row values are null.
        /// </summary>
        private static (
            int TotalItens,
            double SomaDiferencas,
            double? MaiorDiferenca,
            int? ProdutoCodigoMaiorDif,
            string? ProdutoRefMaiorDif,
            IEnumerable<object> Top50
        ) BuildSnapshot(
            IEnumerable<SaldoEstoquexLoteQueryResult> resultado,
            int maxItems,
            int maxText
        )
        {
            // objeto volátil com propriedades esperadas pelo relatório
            // (usado apenas para snapshot em log)
            var list = resultado
                .Select(x => new
                {
                    CODIGO_PRODUTO = x.CODIGO_PRODUTO,
                    REFERENCIA_PRODUTO = x.REFERENCIA_PRODUTO,
                    DESCRICAO_PRODUTO = Trunc(x.DESCRICAO_PRODUTO, maxText),
                    SALDO_ATUAL = x.SALDO_ATUAL,
                    SALDO_DISPONIVEL = x.SALDO_DISPONIVEL,
                    SALDO_ATUAL_LOTE = x.SALDO_ATUAL_LOTE,
                    DIFERENCA = x.SALDO_ATUAL_LOTE - x.SALDO_ATUAL
                })
                .OrderByDescending(x => Math.Abs(x.DIFERENCA))
                .ToList();

            // The list is materialized, so counting, summing and taking the top rows reuse one
            // sequence instead of re-running the projection.
            var total = list.Count;
            var somaDiferencas = list.Sum(x => x.DIFERENCA);

            // The sort puts the row with the largest absolute difference first. Ties keep their
            // source order, because OrderByDescending is stable.
            var top1 = list.FirstOrDefault();

            return (
                TotalItens: total,
                SomaDiferencas: somaDiferencas,
                MaiorDiferenca: top1?.DIFERENCA,
                ProdutoCodigoMaiorDif: top1?.CODIGO_PRODUTO,
                ProdutoRefMaiorDif: top1?.REFERENCIA_PRODUTO,
                Top50: list.Take(maxItems)
            );
        }

        /// <summary>
        /// Any exception from the delegate, of any type, is swallowed and replaced by the fallback
        /// value.
        /// </summary>
        private static int SafeGetInt(Func<int> func, int fallback)
        {
            try { return func(); }
            catch { return fallback; }
        }
    }
}
