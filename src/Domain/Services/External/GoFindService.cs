/*
 * Sends closed sales invoices and manufacturer stock replenishment quantities to an external
 * service through the injected client, and reads every switch and value it needs from the
 * parameter repository. The invoice routine checks the switch, the last-sent date window, the
 * manufacturer list and the log folder in that order. On the first failure it returns early with a
 * console message and usually a log entry. Otherwise it maps each invoice row and its filtered
 * items into nested records, writes a two-sheet workbook copy and sends JSON envelopes in batches
 * of 300. Only when every batch succeeds does it store the latest sent emission date inside a
 * Firebird unit-of-work transaction. The stock routine repeats the switch, list and folder checks,
 * cleans the replenishment rows and sends them in batches of 100 with no date bookkeeping, while
 * static helpers normalize digits, build the composite invoice identifier and split lists into
 * batches.
 */
using BrasaLia.Domain.Interfaces.Database;
using BrasaLia.Domain.Interfaces.Database.Repository;
using BrasaLia.Domain.Interfaces.Database.Repository.External;
using BrasaLia.Domain.Interfaces.Infra;
using BrasaLia.Domain.Interfaces.Infrastructure.External;
using BrasaLia.Domain.Interfaces.Services.External;
using static BrasaLia.Domain.Models.GoFind.InvoiceGoFind;
using static BrasaLia.Domain.Models.GoFind.StockGoFind;
using BrasaLia.Domain.Queries.Result.External.GoFind;
using BrasaLia.Infrastructure.Helpers;
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace BrasaLia.Domain.Services.External
{
    /// <summary>
    /// Holds no state of its own beyond the injected collaborators, which are set only in the
    /// constructor, so each public call rereads every setting and parameter changes take effect on
    /// the next run.
    /// </summary>
    public class GoFindService : IGoFindService
    {
        /// <summary>
        /// Reads invoice headers, their items and replenishment rows; every query here receives the
        /// raw manufacturer list string as read from the parameters.
        /// </summary>
        private readonly IGoFindRepository _goFindRepository;
        /// <summary>
        /// Source of every switch, the last-sent date, the manufacturer list and the log folder,
        /// and the only writer of the advanced date.
        /// </summary>
        private readonly IParametroRepository _parametroRepository;
        /// <summary>
        /// Outbound client used for both logging and batch sends; each send reports success as a
        /// bool, which the batch loops test to decide whether to stop.
        /// </summary>
        private readonly IGoFind _goFind;
        /// <summary>
        /// Wraps only the date update at the end of the invoice run; the read queries in this class
        /// run without any explicit transaction.
        /// </summary>
        private readonly IUnitOfWorkFirebird _uowFirebird;
        /// <summary>
        /// Used only for the final cleanup of the log folder after the invoice batches.
        /// </summary>
        private readonly IFileHelper _fileHelper;

        /// <summary>
        /// Stores the dependencies exactly as given, with no null checks, so a null argument
        /// surfaces only when the corresponding member is first used.
        /// </summary>
        public GoFindService(IGoFindRepository goFindRepository, IParametroRepository parametroRepository, IGoFind goFind, IUnitOfWorkFirebird uowFirebird, IFileHelper fileHelper)
        {
            _goFindRepository = goFindRepository;
            _parametroRepository = parametroRepository;
            _goFind = goFind;
            _uowFirebird = uowFirebird;
            _fileHelper = fileHelper;
        }

        /// <summary>
        /// Each configuration check returns immediately on failure, so later settings are never
        /// read once an earlier one is invalid, and no query runs until all pass. Configuration
        /// problems end with a message rather than an exception; a failure while saving the new
        /// date is rethrown after rollback.
        /// </summary>
        public async Task IntegracaoNotaFiscalGoFind()
        {
            // Verifica se o usuário fez a liberação da integração com a GoFind
            if (_parametroRepository.PermiteIntegracaoGoFind() == false)
            {
                // The log entry is written before the console message, and both happen before any
                // other parameter is read.
                await _goFind.LogInfoAsync("Integração com a GoFind desabilitada.",
                    new { Mensagem = "Verifique se o parâmetro 324 está habilitado no sistema TELNOTOR, acessando: Utilitários → Parâmetros de Implantação → Parâmetro 324.", Data = DateTime.Now }, module: "Invoice");

                // The trailing true marks the message as a success style even though it reports
                // that the integration is off.
                TextPrintingHelper.SimplesMensagem("Mensagem", "Integração com a GoFind não habilitado. Verifique se há logs disponíveis para análise.", true);
                return;
            }
            // Data do último envio (a partir da qual consideramos os movimentos)
            DateTime? dataUltimoEnvio = _parametroRepository.DataUltimoEnvioIntegracaoGoFind();

            // Janela válida: (hoje - 12 meses) até (ontem)
            var isoLimiteInferior = DateTime.Today.AddMonths(-12);
            // Both bounds are midnight values and the test compares only the date part, so the
            // window is inclusive at each end: with today on the 15th, the 15th of the same month
            // a year earlier is accepted, yesterday is accepted, and today is not.
            var isoLimiteSuperior = DateTime.Today.AddDays(-1);

            // Regras:
            // 1) Se for null OU se estiver FORA da janela válida → força um default em C#
            // 2) Só permite retroceder para datas anteriores à data atual
            bool usarDefault = !(dataUltimoEnvio.HasValue &&
                                 dataUltimoEnvio.Value.Date >= isoLimiteInferior &&
                                 dataUltimoEnvio.Value.Date <= isoLimiteSuperior);

            // Caso especial: Se a data gravada for igual a hoje → aborta e pede para alterar no parâmetro
            if (dataUltimoEnvio.HasValue && dataUltimoEnvio.Value.Date == DateTime.Today)
            {
                // Exibe orientação amigável ao usuário
                TextPrintingHelper.SimplesMensagem(
                    "Aviso",
                    $"Não é possível processar documentos com a data de hoje. " +
                    $"Apenas movimentos fechados (até ontem) podem ser enviados.",
                    isSuccess: false
                );

                // Registro no log com detalhes do motivo
                await _goFind.LogInfoAsync(
                    "Data do último envio configurada para hoje",
                    new
                    {
                        Mensagem = "O parâmetro 325 (data do último documento enviado para a GoFind) foi configurado com a data de hoje. " +
                                   "Apenas movimentos fechados (até ontem) podem ser processados.",
                        Método = "Integração de notas fiscais",
                        Data = DateTime.Now
                    },
                    module: "Invoice"
                );

                // A date equal to today also sets usarDefault, so testing this case first is what
                // makes it show its own message instead of the generic out-of-window one.
                return;
            }

            // 2) Só permite retroceder para datas anteriores à data atual
            if (usarDefault)
            {
                // Exibe alerta de aviso amigável ao utilizador
                TextPrintingHelper.SimplesMensagem(
                    "Aviso",
                    $"Data do último documento enviado não foi especificada corretamente – Parâmetro 325. Detalhes foram registrados no log.",
                    isSuccess: false
                );

                // Registro no log com os detalhes
                await _goFind.LogInfoAsync(
                    "Não foi possível obter a data do último envio para a GoFind",
                    new
                    {
                        Mensagem = "Verifique o valor do parâmetro 325 (data do último documento enviado para a GoFind). " +
                                   "Período de consulta: [Data do parâmetro … Ontem]. Restrições: [Hoje - 12 meses … Ontem].",
                        Método = "Integração de notas fiscais",
                        Data = DateTime.Now
                    },
                    module: "Invoice");

                // Mantém o fluxo atual sem lançar exceção
                return;
            }

            // Fabricantes que podem integrar pelo GoFind
            var fabricantesHabilitados = _parametroRepository.FabricantesParaEnvioIntegracaoGoFind();

            // 4) Validar fabricantes habilitados: não pode ser nulo/espacos,
            //    não pode terminar com vírgula e deve conter somente dígitos e vírgulas.
            var fabricantesTrim = fabricantesHabilitados?.Trim() ?? string.Empty;

            // Lista vazia ou somente com espaços
            if (string.IsNullOrWhiteSpace(fabricantesTrim))
            {
                // The raw string literal yields a single line: indentation up to the closing
                // quotes is stripped, and the line breaks after the opening and before the closing
                // quotes are not part of the text.
                TextPrintingHelper.SimplesMensagem(
                    "Aviso",
                    """
                    Parâmetro 323 (Lista de fabricantes para envio à GoFind) não foi especificado.
                    """,
                    isSuccess: false);

                // Log obrigatório da condição
                await _goFind.LogInfoAsync(
                    "Não foi possível obter os fabricantes autorizados para integração com a GoFind.",
                    new { Mensagem = "Informe apenas números de fabricantes separados por vírgula (ex: 1,4,5).", Método = "Integração de notas fiscais", Data = DateTime.Now },
                    module: "Invoice");

                // Null and whitespace-only values both end here, because a null is turned into an
                // empty string before the test.
                return;
            }

            // Não termina com vírgula
            if (fabricantesTrim.EndsWith(","))
            {
                TextPrintingHelper.SimplesMensagem(
                    "Aviso",
                    "Parâmetro 323 inválido: a lista de fabricantes não deve terminar com vírgula.",
                    isSuccess: false);

                // Log obrigatório da condição
                await _goFind.LogInfoAsync(
                    "Parâmetro 323 inválido (lista com vírgula no final).",
                    new { Mensagem = "Corrija o valor para conter apenas números separados por vírgula (ex: 1,4,5), sem vírgula final.", Método = "Integração de notas fiscais", Data = DateTime.Now },
                    module: "Invoice");

                // The pattern test below would also reject a trailing comma; this branch only
                // gives that case its own message and log entry.
                return;
            }

            // Somente dígitos e vírgulas (sem espaços, letras etc.)
            var regexFab = new Regex(@"^\d+(,\d+)*$");
            // Spaces are removed before matching, so "1, 4,5" passes while "1;4", "1,,4" or any
            // letter fails. The repository calls later still receive the original string with its
            // spaces, not this normalized copy.
            if (!regexFab.IsMatch(fabricantesTrim.Replace(" ", "")))
            {
                TextPrintingHelper.SimplesMensagem(
                    "Aviso",
                    """
                    Parâmetro 323 inválido: a lista de fabricantes deve conter apenas números separados por vírgula (ex: 1,4,5).
                    """,
                    isSuccess: false);

                // Log obrigatório da condição
                await _goFind.LogInfoAsync(
                    "Parâmetro 323 inválido (formato incorreto).",
                    new { Mensagem = "Use apenas números e vírgulas. Espaços/letras/caracteres especiais não são permitidos.", Método = "Integração de notas fiscais", Data = DateTime.Now },
                    module: "Invoice");

                // Same early exit as the two checks above, leaving the stored date and all files
                // untouched.
                return;
            }

            // Define se devem ser enviados os valores referentes aos itens da nota fiscal
            var permiteEnvioValoresReferenteItemNotaFiscalGoFind = _parametroRepository.PermiteEnvioValoresReferenteItemNotaFiscalGoFind();

            // Define se deve enviar o Id da nota fiscal para a GoFind
            var enviarIdNota = _parametroRepository.PermiteEnvioIdNFeParaGoFind();

            // Verifica se a empresa autoriza o envio dos dados pessoais para a GoFind
            var enviarDadosPessoaFisica = _parametroRepository.PermiteEnvioDeDadosDePessoaFisicaParaEnvioIntegracaoGoFind();

            // Read only after the manufacturer checks pass, so a missing folder is reported only
            // once the list is valid.
            var caminhoLogIntegracaoGoFind = _parametroRepository.CaminhoLogIntegracaoGoFind();

            // Verifica se os parâmetros foram devidamente especificados
            if (string.IsNullOrEmpty(caminhoLogIntegracaoGoFind) || caminhoLogIntegracaoGoFind == @"\")
            {
                // Unlike the earlier checks, this branch writes no log entry, so the console
                // message is the only trace of the failure.
                TextPrintingHelper.SimplesMensagem("Erro", """
                    Não foi possível identificar o caminho de gravação do log. Verifique se o parâmetro de implantação 326 está devidamente configurado.
                    """, isSuccess: false);

                // Pauses three seconds before returning; nothing else runs during the wait.
                await Task.Delay(3000);

                return;
            }


            // Query de notas
            var notas = _goFindRepository.NotasFiscaisGoFind(dataUltimoEnvio.Value, fabricantesHabilitados, enviarDadosPessoaFisica);

            // from and to feed only log messages. The invoice query receives just the start date,
            // and dataUltimoEnvio.Value cannot be null here because an absent date already
            // returned through usarDefault.
            var from = dataUltimoEnvio.Value;
            var to = DateTime.Today.AddDays(-1);

            // An empty result ends the run before any export, send or cleanup, so the stored date
            // stays where it was.
            if (!notas.Any())
            {
                TextPrintingHelper.SimplesMensagem(
                    "Aviso",
                    """
                    Não existem dados de notas fiscais de vendas a serem enviados para a GoFind.
                    """,
                    isSuccess: false);

                await _goFind.LogInfoAsync(
                    "Não foi possível localizar dados de notas fiscais para integração com a GoFind",
                    new { Mensagem = $"Sem registros no período {from:dd/MM/yyyy} a {to:dd/MM/yyyy}. Revise 325/323.", Metodo = "Integração de notas fiscais", Data = DateTime.Now },
                    module: "Invoice");

                return;
            }

            // Lista que será enviada na requisição
            var invoices = new List<Invoice>();
            // Filled in the same loop as invoices and appended only together with it, so position
            // i of both lists always describes the same invoice, which the batch loop relies on.
            var envelopes = new List<Envelope>();

            // Notas sem itens
            var notasSemItens = new List<string>();

            // Items are queried once per invoice with the same manufacturer list, so an invoice
            // whose items all belong to other manufacturers yields an empty list and is skipped.
            foreach (var nfe in notas)
            {
                // Filtro de notas que tenha somente os itens de fabricantes autorizados.
                var itensNota = _goFindRepository.ProdutosNotaFiscalGoFind(
                    nfe.NOTANUM,
                    fabricantesHabilitados,
                    permiteEnvioValoresReferenteItemNotaFiscalGoFind);

                if (!itensNota.Any())
                {
                    // A null invoice number is recorded with a placeholder label so the warning
                    // log still counts every skipped invoice.
                    notasSemItens.Add(nfe.NOTANUM?.ToString() ?? "(sem número)");
                    continue;
                }

                // IDE
                var ide = new IdeInvoice(nfe.IDE_DHEMI, nfe.IDE_DHSAIENT, nfe.IDE_NNF?.Trim() ?? string.Empty, nfe.IDE_SERIE?.Trim() ?? string.Empty);

                // EMIT.enderEmit
                var enderEmit = new EndEmitInvoice(
                    (nfe.EMIT_CEP ?? "").Trim(),
                    nfe.EMIT_FONE?.Trim(),
                    (nfe.EMIT_NRO ?? "").Trim(),
                    (nfe.EMIT_UF ?? "").Trim(),
                    (nfe.EMIT_XBAIRRO ?? "").Trim(),
                    nfe.EMIT_XCPL?.Trim(),
                    (nfe.EMIT_XLGR ?? "").Trim(),
                    (nfe.EMIT_XMUN ?? "").Trim(),
                    (nfe.EMIT_XPAIS ?? "").Trim());

                // EMIT
                var emit = new EmitInvoice(
                    OnlyDigits(nfe.EMIT_CNPJ),
                    enderEmit,
                    OnlyDigits(nfe.EMIT_IE),
                    (nfe.EMIT_XNOME ?? "").Trim(),
                    (nfe.EMIT_XFANT ?? "").Trim());

                // DEST.enderDest (também reaproveitado em ENTREGA)
                var enderDest = new EndDestInvoice(
                    (nfe.DEST_CEP ?? "").Trim(),
                    nfe.DEST_FONE?.Trim(),
                    (nfe.DEST_NRO ?? "").Trim(),
                    (nfe.DEST_UF ?? "").Trim(),
                    (nfe.DEST_XBAIRRO ?? "").Trim(),
                    nfe.DEST_XCPL?.Trim(),
                    (nfe.DEST_XLGR ?? "").Trim(),
                    (nfe.DEST_XMUN ?? "").Trim(),
                    (nfe.DEST_XPAIS ?? "").Trim());

                // Preferir CNPJ/CPF, caindo para RUC (somente dígitos) para classificar PF/PJ
                var cpfCnpjAtivo = OnlyDigits(nfe.DEST_CNPJ_CPF ?? nfe.DEST_RUC);

                // Chooses person or company by the flag and the digit count. With the flag on, an
                // 11-digit number goes through FromPessoaFisica; a 14-digit number, an empty one,
                // or any number while the flag is off goes through FromPessoaJuridica. The ??
                // above falls back to DEST_RUC only when DEST_CNPJ_CPF is null, not when it is
                // empty.
                DestInvoice dest;
                // DEST condicional: se flag ligada e CPF (11 dígitos) → PF; caso contrário → PJ (mantém contrato atual)
                if (!enviarDadosPessoaFisica || cpfCnpjAtivo.Length != 11)
                {
                    // Cadastro de PJ
                    dest = FromPessoaJuridica(
                        cpfCnpjAtivo,
                        nfe.DEST_EMAIL?.Trim(),
                        enderDest,
                        OnlyDigits(nfe.DEST_IE),
                        nfe.DEST_XNOME?.Trim() ?? "",
                        nfe.DEST_XFANT?.Trim() ?? nfe.DEST_XNOME?.Trim() ?? ""
                    );
                }
                else
                {
                    // Cadastro de PF
                    dest = FromPessoaFisica(
                        cpfCnpjAtivo,
                        nfe.DEST_EMAIL?.Trim(),
                        enderDest,
                        OnlyDigits(nfe.DEST_IE),
                        nfe.DEST_XNOME?.Trim() ?? "",
                        nfe.DEST_XFANT?.Trim() ?? nfe.DEST_XNOME?.Trim() ?? ""
                    );
                }

                // DET (todos os itens já filtrados por fabricante, e os valores de acordo com o parâmetro)
                var det = itensNota
                    .Select((p, index) =>
                    {
                        // index comes from Select over the already filtered items, so numbering
                        // restarts at 1 for each invoice and leaves no gaps for excluded
                        // manufacturers: the third kept item gets "3" whatever its place in the
                        // invoice.
                        var numLinhas = index + 1;

                        string nItem = $"{numLinhas}";
                        // Codes have every space removed, not just outer ones, so " 789 123 "
                        // becomes "789123"; the descriptive text fields below keep their inner
                        // spaces.
                        string cEan = TrimNoSpacesInside(p.CEAN);
                        string cEanTrib = TrimNoSpacesInside(p.CEANTRIB);
                        string cfop = TrimNoSpacesInside(p.CFOP);
                        string cProd = (p.CPROD ?? "").Trim();
                        string ncm = (p.NCM ?? "").Trim();
                        // Quantities keep at most four decimals with a dot separator regardless of
                        // machine culture: 2.50000 becomes "2.5", 3 becomes "3" and 1.23456
                        // becomes "1.2346".
                        string qCom = p.QCOM.ToString("0.####", CultureInfo.InvariantCulture);
                        string qTrib = p.QTRIB.ToString("0.####", CultureInfo.InvariantCulture);
                        string uCom = (p.UCOM ?? "").Trim();
                        string uTrib = (p.UTRIB ?? "").Trim();
                        string xProd = (p.XPROD ?? "").Trim();

                        // Campos de valor por item.
                        string vProd = permiteEnvioValoresReferenteItemNotaFiscalGoFind
                            ? p.VPROD.ToString("0.##", CultureInfo.InvariantCulture)
                            : p.VPROD.ToString("0.##", CultureInfo.InvariantCulture);

                        // Monetary fields are written with at most two decimals and the invariant
                        // dot, so 12.346 becomes "12.35" and 7.00 becomes "7".
                        string vUnCom = permiteEnvioValoresReferenteItemNotaFiscalGoFind
                            ? p.VUNCOM.ToString("0.##", CultureInfo.InvariantCulture)
                            : p.VUNCOM.ToString("0.##", CultureInfo.InvariantCulture);

                        string vUnTrib = permiteEnvioValoresReferenteItemNotaFiscalGoFind
                            ? p.VUNTRIB.ToString("0.##", CultureInfo.InvariantCulture)
                            : p.VUNTRIB.ToString("0.##", CultureInfo.InvariantCulture);

                        // Every item field is already a string here, so the JSON carries numbers
                        // as text in the formats chosen above.
                        return new DetItemInvoice(
                            NItem: nItem,
                            Prod: new ProdInvoice(
                                CEan: cEan,
                                CEanTrib: cEanTrib,
                                Cfop: cfop,
                                CProd: cProd,
                                Ncm: ncm,
                                QCom: qCom,
                                QTrib: qTrib,
                                UCom: uCom,
                                UTrib: uTrib,
                                VUnCom: vUnCom,
                                VUnTrib: vUnTrib,
                                VProd: vProd,
                                XProd: xProd
                            )
                        );
                    })
                    .ToList();

                // ENTREGA — reaproveita o endereço do destinatário
                var entrega = enderDest;

                // Chave (se 44 dígitos)
                string? chaveOk = nfe.IDE_CHNFE?.Trim();
                chaveOk = string.IsNullOrEmpty(chaveOk) ? null : Regex.Replace(chaveOk!, @"[^0-9]", "");
                if (chaveOk != null && chaveOk.Length != 44) chaveOk = null;

                // Construção do Id:
                // 1) Prioridade: mandatedId configurado com o CNPJ do emitente e o CPF/CNPJ do destinatário.
                // 2) Se o parâmetro vier desligado, não monta mandatedId.
                // 3) ChaveOk permanece apenas como campo interno/legado, mas não é enviado no JSON final.
                string? id = null;

                // With the flag off, id stays null, and the Id property is then left out of the
                // JSON entirely because both the record attribute and the serializer options skip
                // nulls.
                if (enviarIdNota)
                {
                    // Prefers a non-blank CNPJ and falls back to CPF; if both are blank, no
                    // identifier is built even with the flag on.
                    var cpfCnpjDestinatario = !string.IsNullOrWhiteSpace(dest.Cnpj) ? dest.Cnpj : dest.Cpf;
                    if (!string.IsNullOrWhiteSpace(cpfCnpjDestinatario))
                    {
                        // Produces emitter digits, destination digits and the invoice number
                        // left-padded to nine characters, joined by hyphens; BuildMandatedId below
                        // shows a worked value.
                        id = BuildMandatedId(emit.Cnpj, cpfCnpjDestinatario, ide.Nnf);
                    }
                }

                // Modelo da nota fiscal para envio à GoFind
                var invoice = new Invoice(
                    Id: id,
                    Ide: ide,
                    Emit: emit,
                    Dest: dest,
                    Entrega: entrega,
                    Det: det
                );

                // Modelo que será utilizado na criação do arquivo XLSX
                invoices.Add(invoice);

                // Envelope
                var envelope = new Envelope(
                    new NfeProcWrapper(
                        new NFeWrapper(
                            new InfNFeWrapper(
                                Id: invoice.Id,
                                ide: invoice.Ide,
                                emit: invoice.Emit,
                                dest: invoice.Dest,
                                entrega: invoice.Entrega,
                                det: invoice.Det
                            )
                        )
                    )
                );
                // The envelope nests the very objects held by the invoice record, so the
                // spreadsheet and the JSON are built from identical values.
                envelopes.Add(envelope);
            }

            // Notas e itens elegíveis para a GoFind
            if (!invoices.Any())
            {
                // Reached when every queried invoice had no eligible items; the run ends before
                // export, sending or the final cleanup.
                TextPrintingHelper.SimplesMensagem(
                    "Aviso",
                    """
                    Não existem notas fiscais para envio à GoFind. Processo encerrado.
                    """,
                    isSuccess: false);

                await _goFind.LogInfoAsync(
                    "Nenhuma nota fiscal disponível para envio",
                    new { Mensagem = "Consulta não retornou NFes elegíveis (ver 325/323).", Metodo = "Integração de notas fiscais", Data = DateTime.Now },
                    module: "Invoice");
                return;
            }

            // AVISO: Algumas notas não possuem nenhum item elegível para a GoFind
            if (notasSemItens.Any())
            {
                // Partial skips only warn; the eligible invoices still go on to export and
                // sending.
                TextPrintingHelper.SimplesMensagem(
                    "Aviso",
                    """
                    Algumas notas fiscais não possuem itens elegíveis para envio à GoFind. Detalhes foram registrados no log.
                    """,
                    isSuccess: false);

                await _goFind.LogInfoAsync(
                    "Notas fiscais sem itens para integração com a GoFind",
                    new
                    {
                        Mensagem = "NFes sem itens elegíveis foram ignoradas.",
                        PeriodoConsulta = new { Inicio = from.ToString("dd/MM/yyyy"), Fim = to.ToString("dd/MM/yyyy") },
                        FabricantesConsiderados = fabricantesHabilitados,
                        NotasSemProdutos = string.Join(", ", notasSemItens),
                        Metodo = "Integração de notas fiscais",
                        Data = DateTime.Now
                    },
                    module: "Invoice");
            }

            // ---- Exportação XLSX (sempre executa) ----
            try
            {
                // Diretório de logs = base + subpasta
                var pastaLogs = _parametroRepository.CaminhoLogIntegracaoGoFind();
                // The folder is read again instead of reusing caminhoLogIntegracaoGoFind; it was
                // already checked above, so this branch logs only when the second read comes back
                // blank.
                if (string.IsNullOrWhiteSpace(pastaLogs))
                {
                    await _goFind.LogInfoAsync(
                        "Exportação não realizada – Parâmetro 326 ausente",
                        new { Mensagem = "O parâmetro 326 (caminho base) está vazio.", QtdeNFe = invoices.Count, Data = DateTime.Now },
                        module: "Invoice");
                }
                else
                {
                    var dirUltimosDados = Path.Combine(pastaLogs, "Ultimos dados exportados");
                    // Creates the subfolder under the base folder and does nothing if it already
                    // exists; the export helper checks the same path again.
                    Directory.CreateDirectory(dirUltimosDados);

                    // Awaited inside the try, so any file or workbook error lands in the catch
                    // below and the batches are still sent.
                    await ExportarXlsxNFeEProdutosGoFindAsync(pastaLogs, invoices);

                    await _goFind.LogInfoAsync(
                        "Exportação CSV/XLSX (NFe/Produtos) – GoFind",
                        new
                        {
                            Pasta = dirUltimosDados,
                            Arquivos = new[] { "GoFind_UltimosDados.xlsx", "GoFind_NFe.csv", "GoFind_Produtos.csv" },
                            QtdeNFe = invoices.Count,
                            QtdeItens = invoices.Sum(i => i.Det?.Count ?? 0),
                            Data = DateTime.Now
                        },
                        module: "Invoice");
                }
            }
            catch (Exception exCsv)
            {
                // Nunca quebra a execução principal
                await _goFind.LogInfoAsync(
                    "Falha ao exportar CSV/XLSX (NFe/Produtos) – GoFind",
                    new { Erro = exCsv.Message, Data = DateTime.Now },
                    module: "Invoice");
            }

            // ----- IntegracaoGoFind -----
            var jsonOptions = new JsonSerializerOptions
            {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                WriteIndented = false
            };

            // Interrompe o envio dos lotes se acontecer erro em algum deles.
            // Se no final, o processo for concluido com êxito, então avanço a data para a ultima data 
            // em que foram enviadas notas GoFind
            var chunkedEnvelopes = ChunkBy(envelopes, 300).ToList();
            // Both lists are cut with the same size and have equal length, so chunk i of each
            // covers the same invoices. With 650 invoices, the batches hold 300, 300 and 50, and
            // at most three sends are attempted.
            var chunkedInvoices = ChunkBy(invoices, 300).ToList();

            // Set on the first failed send; it both stops the loop and blocks the date update.
            var houveFalha = false;
            // Collects emission dates only from batches confirmed as sent; the largest of them
            // becomes the new stored date.
            var resultadoData = new List<DateTime>();

            // Processa em lotes (índice estável para alinhar Envelopes x Invoices)
            for (int index = 0; index < chunkedEnvelopes.Count; index++)
            {
                var lote = chunkedEnvelopes[index];
                var lotePaired = chunkedInvoices[index]; // mesma ordem de slicing

                // Each batch is serialized as one JSON array of envelopes, with nulls omitted and
                // no indentation.
                var jsonEnvelopes = JsonSerializer.Serialize(lote, jsonOptions);
                var ok = await _goFind.EnviarJsonInvoiceParaGoFindAsync(jsonEnvelopes, module: "GoFind");
                if (!ok)
                {
                    houveFalha = true;
                    await _goFind.LogInfoAsync(
                        "Falha ao enviar lote para GoFind",
                        new { Lote = (index + 1), QtdeNFeNoLote = lotePaired.Count, QtdeLotes = chunkedEnvelopes.Count, Metodo = nameof(_goFind.EnviarJsonInvoiceParaGoFindAsync), Data = DateTime.Now },
                        module: "Invoice");
                    // Stops at the first failure, so later batches are never attempted in this
                    // run. Dates from earlier successful batches stay in resultadoData but are not
                    // saved, because the update below requires no failure.
                    break;
                }

                // Invoices with a null Ide are skipped, and DhEmi.Date drops the time of day, so
                // each invoice counts for its calendar day only.
                resultadoData.AddRange(lotePaired.Select(d => d.Ide).Where(d => d != null).Select(d => d.DhEmi.Date));

                await _goFind.LogInfoAsync(
                    "Lote enviado com sucesso para GoFind",
                    new { Lote = (index + 1), QtdeNFeNoLote = lotePaired.Count, QtdeLotes = chunkedEnvelopes.Count, Metodo = nameof(_goFind.EnviarJsonInvoiceParaGoFindAsync), Data = DateTime.Now },
                    module: "Invoice");
            }

            // Atualiza parâmetro de data SOMENTE se não houve falha em lote
            if (!houveFalha && resultadoData.Any())
            {
                try
                {
                    // Takes the latest emission date among all sent invoices: if the batches held
                    // invoices from the 3rd, 5th and 7th, the stored date becomes the 7th.
                    var resultadoDataEmi = resultadoData.Max();
                    var ontem = DateTime.Today.AddDays(-1);

                    // Together with the next test, this caps the value at yesterday, so the stored
                    // date never reaches today, which the next run would refuse through the
                    // same-day check at the top.
                    if (resultadoDataEmi >= DateTime.Today)
                        resultadoDataEmi = ontem;

                    if (resultadoDataEmi > ontem)
                        resultadoDataEmi = ontem;

                    // Only the parameter update runs inside the transaction; BeginTransaction, the
                    // update and Commit must stay in this order so the catch can roll back a write
                    // that failed midway.
                    _uowFirebird.BeginTransaction();
                    // The date is passed as text in day.month.year order with dots, formatted with
                    // the invariant culture.
                    _parametroRepository.AtualizaDataUltimoEnvioIntegracaoGoFind(resultadoDataEmi.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
                    _uowFirebird.Commit();

                    await _goFind.LogInfoAsync(
                        "Integração GoFind concluída com sucesso (envio em lotes)",
                        new { QtdeInvoicesTotal = invoices.Count, QtdeLotes = chunkedEnvelopes.Count, DataBaseAtualizadaPara = resultadoDataEmi.ToString("dd/MM/yyyy"), Metodo = nameof(_goFind.EnviarJsonInvoiceParaGoFindAsync) },
                        module: "Invoice");
                }
                catch (Exception exDb)
                {
                    // Rollback runs before logging, and the exception is then rethrown, so the
                    // cleanup and final message below are skipped when saving fails.
                    _uowFirebird.Rollback();

                    await _goFind.LogInfoAsync(
                        "Falha ao atualizar data de último envio (GoFind) após lotes",
                        new
                        {
                            Mensagem = "Transação revertida ao atualizar o parâmetro 325.",
                            Erro = exDb.Message,
                            StackTrace = exDb.StackTrace,
                            Data = DateTime.Now
                        },
                        module: "Invoice");

                    // Rethrowing leaves the sent batches at the service while the stored date
                    // stays unchanged, so a later run will send them again from the old date.
                    throw;
                }
            }
            else if (houveFalha)
            {
                // If every batch succeeded but no invoice had an Ide, neither branch runs and the
                // date stays unchanged without any log entry.
                await _goFind.LogInfoAsync(
                    "Envio para GoFind não concluído (falha em lote)",
                    new { Mensagem = "Pelo menos um lote retornou falha. Parâmetro 325 não foi avançado.", QtdeInvoicesTotal = invoices.Count, DataTentativa = DateTime.Now },
                    module: "Invoice");
            }

            // Runs after both full success and a batch failure, but not after an early return or a
            // rethrown date-save error; it is given the base folder read at the start and the
            // argument 7.
            _fileHelper.LimparArquivosAntigos(caminhoLogIntegracaoGoFind, 7);

            // The message is about the cleanup and appears even when a batch failed.
            TextPrintingHelper.SimplesMensagem("Sucesso", "A rotina de manutenção removeu os arquivos antigos da pasta de logs com sucesso.", isSuccess: true);
        }

        /// <summary>
        /// Follows the same check-then-send order as the invoice routine but has no date window, no
        /// spreadsheet, no transaction and no cleanup, so each run sends every row the
        /// replenishment query returns.
        /// </summary>
        public async Task IntegracaoReposicaoEstoqueGoFind()
        {
            // Flags de liberação via parâmetros
            var permissaoIntegracao = _parametroRepository.PermiteIntegracaoGoFind();
            // Both switches are read before either is tested, so the log entry can report each
            // value separately.
            var permiteReposicaoEstoque = _parametroRepository.PermiteEnvioReposicaoEstoqueGoFind();

            if (!permissaoIntegracao || !permiteReposicaoEstoque)
            {
                await _goFind.LogInfoAsync("Integração de reposição de estoque GoFind desabilitada",
                    new { Mensagem = "Verifique se o parâmetro 324 (Habilitar integração GoFind) e o parâmetro 504 (Enviar dados de reposição de estoque) estão devidamente habilitados.", Parametro324_Ativo = permissaoIntegracao, Parametro504_Ativo = permiteReposicaoEstoque, Data = DateTime.Now }, module: "Stock");

                TextPrintingHelper.SimplesMensagem("Aviso",
                    "Integração de reposição de estoque com a GoFind não está habilitada. Verifique os parâmetros 324 e 504.",
                    isSuccess: false);
                // Returns before the manufacturer list is read, so nothing else is validated while
                // either switch is off.
                return;
            }

            // Fabricantes que podem integrar pelo GoFind (usa a mesma lista do parâmetro 323)
            var fabricantesHabilitados = _parametroRepository.FabricantesParaEnvioIntegracaoGoFind();

            // Validar fabricantes habilitados: não pode ser nulo/espaços,
            // não pode terminar com vírgula e deve conter somente dígitos e vírgulas.
            var fabricantesTrim = fabricantesHabilitados?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(fabricantesTrim))
            {
                TextPrintingHelper.SimplesMensagem("Aviso",
                    """
                    Parâmetro 323 (Lista de fabricantes para envio à GoFind) não foi especificado.
                    """,
                    isSuccess: false);

                await _goFind.LogInfoAsync(
                    "Não foi possível obter os fabricantes autorizados para reposição de estoque GoFind",
                    new { Mensagem = "Informe apenas números de fabricantes separados por vírgula (ex: 1,4,5).", Metodo = "Integração de reposição de estoque", Data = DateTime.Now },
                    module: "Stock");

                return;
            }

            if (fabricantesTrim.EndsWith(","))
            {
                TextPrintingHelper.SimplesMensagem("Aviso",
                    "Parâmetro 323 inválido: a lista de fabricantes não deve terminar com vírgula.",
                    isSuccess: false);

                await _goFind.LogInfoAsync(
                    "Parâmetro 323 inválido (lista com vírgula no final) – estoque",
                    new { Mensagem = "Corrija o valor para conter apenas números separados por vírgula (ex: 1,4,5), sem vírgula final.", Metodo = "Integração de reposição de estoque", Data = DateTime.Now },
                    module: "Stock");

                return;
            }

            var regexFab = new Regex(@"^\d+(,\d+)*$");
            // Same rule as the invoice routine: spaces are removed only for matching, and the
            // query below still gets the original string.
            if (!regexFab.IsMatch(fabricantesTrim.Replace(" ", "")))
            {
                TextPrintingHelper.SimplesMensagem("Aviso",
                    """
                    Parâmetro 323 inválido: a lista de fabricantes deve conter apenas números separados por vírgula (ex: 1,4,5).
                    """,
                    isSuccess: false);

                await _goFind.LogInfoAsync(
                    "Parâmetro 323 inválido (formato incorreto) – estoque",
                    new
                    {
                        Mensagem = """
                        Use apenas números e vírgulas. Espaços/letras/caracteres especiais não são permitidos.
                        """,
                        Metodo = "Integração de reposição de estoque",
                        Data = DateTime.Now
                    },
                    module: "Stock");

                return;
            }

            // Caminho de log (usa o mesmo parâmetro de caminho base)
            var caminhoLogIntegracaoGoFind = _parametroRepository.CaminhoLogIntegracaoGoFind();

            // Same folder test as the invoice run; here too no log entry is written, only the
            // console message.
            if (string.IsNullOrEmpty(caminhoLogIntegracaoGoFind) || caminhoLogIntegracaoGoFind == @"\")
            {
                TextPrintingHelper.SimplesMensagem("Erro",
                    "Não foi possível identificar o caminho de gravação do log (parâmetro 326). Processo de reposição de estoque encerrado.",
                    isSuccess: false);

                await Task.Delay(3000);

                return;
            }

            // ============================================================
            // 1) QUERY + SANITIZAÇÃO
            // ============================================================

            // Query sempre envia DADOS BRUTOS (CNPJ, GTIN, qtd)
            var registrosBrutos = _goFindRepository.ReposicaoEstoqueGoFind(fabricantesHabilitados).ToList();

            // The query result was materialized with ToList, so this emptiness check and the
            // mapping below use one set of rows.
            if (!registrosBrutos.Any())
            {
                await _goFind.LogInfoAsync(
                    "Nenhum produto elegível para envio de reposição de estoque",
                    new { Mensagem = "Consulta de reposição de estoque retornou 0 itens.", FabricantesConsiderados = fabricantesHabilitados, Metodo = "Integração de reposição de estoque", Data = DateTime.Now },
                    module: "Stock");

                TextPrintingHelper.SimplesMensagem("Aviso",
                    """
                    Nenhum produto de estoque elegível para envio à GoFind.
                    """,
                    isSuccess: false);
                return;
            }

            // Sanitização dos campos: GTIN e CNPJ apenas dígitos
            // StoreId = CNPJ do fabricante
            var items = registrosBrutos.Select(r =>
            {
                // Only outer whitespace is trimmed from the product code, unlike the invoice
                // items, where inner spaces are also removed.
                var gtin = (r.CEAN ?? string.Empty).Trim();
                var cnpjFabricanteOnlyDigits = OnlyDigits(r.EMIT_CNPJ);
                // Math.Truncate drops the fraction toward zero: 2.9 becomes 2 and 0.5 becomes 0,
                // which the filter below then removes; Convert.ToInt32 throws OverflowException
                // for a value outside the int range.
                var quantidade = Convert.ToInt32(Math.Truncate(r.QTD));    // int truncado

                // ProductName becomes null for a blank description, while the other three fields are
                // always set.
                return new ProductStockRepositionItem(
                    ProductId: gtin,
                    StoreId: cnpjFabricanteOnlyDigits,
                    Quantity: quantidade,
                    ProductName: string.IsNullOrWhiteSpace(r.DESCPROD) ? null : r.DESCPROD.Trim()
                );
            })
            // filtra registros absolutamente inválidos para evitar 400:
            // - ProductId vazio
            // - StoreId vazio
            // - quantidade <= 0
            .Where(p =>
                !string.IsNullOrWhiteSpace(p.ProductId) &&
                !string.IsNullOrWhiteSpace(p.StoreId) &&
                p.Quantity > 0
            )
            .ToList();

            // Reached when rows existed but every one failed the filter; this gets its own log
            // entry, separate from the empty-query case.
            if (!items.Any())
            {
                await _goFind.LogInfoAsync(
                    "Itens de reposição descartados após sanitização",
                    new { Mensagem = "Todos os registros de reposição foram descartados (GTIN/CNPJ inválidos ou quantidade <= 0).", FabricantesConsiderados = fabricantesHabilitados, Metodo = "Integração de reposição de estoque", Data = DateTime.Now },
                    module: "Stock");

                TextPrintingHelper.SimplesMensagem("Aviso",
                    "Nenhuma reposição de estoque com dados válidos para envio (GTIN, CNPJ e quantidade).",
                    isSuccess: false);
                return;
            }

            // ============================================================
            // 2) CHUNK E ENVIO PARA A GOFIND
            // ============================================================

            var lotes = ChunkBy(items, 100).ToList();
            // With 250 valid items, ChunkBy gives batches of 100, 100 and 50.
            var houveFalhaEmAlgumLote = false;

            for (int i = 0; i < lotes.Count; i++)
            {
                var lote = lotes[i];

                // The list itself is passed rather than JSON, together with a 60-second timeout;
                // serialization happens inside the client.
                var ok = await _goFind.EnviarJsonStockParaGoFindAsync(
                                 lote,
                                 module: "Stock",
                                 timeoutSeconds: 60);

                if (!ok)
                {
                    // As with invoices, the first failure ends the loop; batches already sent are
                    // not undone, and a rerun sends every row again since no progress is stored.
                    houveFalhaEmAlgumLote = true;
                    await _goFind.LogInfoAsync(
                        "Falha ao enviar lote de reposição de estoque para GoFind",
                        new { Lote = (i + 1), QtdeProdutosNoLote = lote.Count, QtdeLotes = lotes.Count, Metodo = nameof(_goFind.EnviarJsonStockParaGoFindAsync), Data = DateTime.Now },
                        module: "Stock");

                    // Caso o lote falhe, encerra NÃO envia os demais.
                    break;
                }

                await _goFind.LogInfoAsync(
                    "Lote de reposição de estoque enviado com sucesso para GoFind",
                    new { Lote = (i + 1), QtdeProdutosNoLote = lote.Count, QtdeLotes = lotes.Count, Metodo = nameof(_goFind.EnviarJsonStockParaGoFindAsync), Data = DateTime.Now },
                    module: "Stock");
            }

            // Without a break, every batch was confirmed; there is nothing to persist, only the
            // final log and message.
            if (!houveFalhaEmAlgumLote)
            {
                await _goFind.LogInfoAsync(
                    "Integração de reposição de estoque GoFind concluída com sucesso",
                    new { QtdeProdutosTotal = items.Count, QtdeLotes = lotes.Count, Metodo = nameof(_goFind.EnviarJsonStockParaGoFindAsync), Data = DateTime.Now },
                    module: "Stock");
                TextPrintingHelper.SimplesMensagem("Sucesso",
                    "Reposição de estoque enviada com sucesso para a GoFind.",
                    isSuccess: true);
            }
            else
            {
                await _goFind.LogInfoAsync(
                    "Integração de reposição de estoque GoFind concluída com falhas",
                    new { Mensagem = "Pelo menos um lote de reposição retornou falha. Recomenda-se revisar os logs e reexecutar a rotina.", QtdeProdutosTotal = items.Count, QtdeLotes = lotes.Count, Data = DateTime.Now },
                    module: "Stock");
                TextPrintingHelper.SimplesMensagem("Aviso",
                    "A integração de reposição de estoque com a GoFind foi finalizada com falhas em pelo menos um lote. Verifique os logs.",
                    isSuccess: false);
            }
        }

        // ===== Validação/normalização =====
        private static bool IsValidAccessKey(string chave)
            => !string.IsNullOrWhiteSpace(chave) && Regex.IsMatch(chave, @"^\d{44}$");

        /// <summary>
        /// Joins three parts with hyphens: digits of the emitter, digits of the destination, and
        /// the invoice number trimmed and left-padded with zeros to nine characters. For nNF
        /// "4521", the last part is "000004521"; a number longer than nine characters is kept
        /// whole, and a null one becomes "000000000".
        /// </summary>
        private static string BuildMandatedId(string cnpjEmit, string cnpjDest, string nNF)
            => $"{OnlyDigits(cnpjEmit)}-{OnlyDigits(cnpjDest)}-{(nNF ?? "").Trim().PadLeft(9, '0')}";

        /// <summary>
        /// Strips every non-digit, so "12.345/0001-9" becomes "1234500019"; null and empty both
        /// return an empty string rather than null, which the Length test on the destination number
        /// relies on.
        /// </summary>
        private static string OnlyDigits(string s) =>
            string.IsNullOrEmpty(s) ? "" : Regex.Replace(s, @"[^0-9]", "");

        /// <summary>
        /// Outer whitespace of any kind is trimmed, but inside the string only the space character
        /// is removed, so an inner tab survives; null becomes an empty string.
        /// </summary>
        private static string TrimNoSpacesInside(string s)
            => (s ?? "").Trim().Replace(" ", "");

        /// <summary>
        /// Formata o valor no formato desejado se o parametro para envio estiver liberado.
        /// Retorna null caso o parametro esteja desabilitado.
        /// </summary>
        private string FormatarSePermitido(object valor, bool enviar, string formato = "0.##")
        {
            if (!enviar) return null;

            return valor switch
            {
                decimal d => d.ToString(formato, CultureInfo.InvariantCulture),
                null => null,
                _ => valor.ToString()?.Trim()
            };
        }

        /// <summary>
        /// Throws ArgumentException for a blank base folder; otherwise returns the fixed subfolder
        /// path, creating it first when absent.
        /// </summary>
        private static string EnsureUltimosDadosDir(string baseDir)
        {
            if (string.IsNullOrWhiteSpace(baseDir)) throw new ArgumentException("Diretório base não informado.", nameof(baseDir));
            var pasta = Path.Combine(baseDir, "Ultimos dados exportados");
            if (!Directory.Exists(pasta)) Directory.CreateDirectory(pasta);
            return pasta;
        }

        // ====================== MÉTODO PÚBLICO: XLSX (NFe + Produtos) ======================
        public async Task ExportarXlsxNFeEProdutosGoFindAsync(
            string baseDir,
            List<Invoice> invoices)
        {
            // Cede a execução antes de gerar o arquivo.
            await Task.Yield();

            // After the initial yield, the rest of the method runs synchronously. Any existing
            // workbook is deleted first and a failed delete is ignored, so a file that stays
            // locked shows up instead as an error from SaveAs, which reaches the caller's catch.
            var xlsxPath = Path.Combine(EnsureUltimosDadosDir(baseDir), "GoFind_UltimosDados.xlsx");
            if (File.Exists(xlsxPath)) { try { File.Delete(xlsxPath); } catch { } }

            // ---------- XLSX (aba NFe) ----------
            using var wb = new XLWorkbook();
            var wsNfe = wb.AddWorksheet("NFe");
            // Header order must match the column indexes written in the loop below; adding a
            // header means shifting those indexes too.
            var headersNfe = new[]
            {
                "DhEmi","DhSaiEnt","NNF","Serie",
                "Emit_CNPJ","Emit_XNome",
                "Dest_CNPJ_RUC","Dest_XNome",
                "Entrega_UF","Entrega_Municipio",
                "TotalItens"
            };
            for (int c = 0; c < headersNfe.Length; c++) wsNfe.Cell(1, c + 1).Value = headersNfe[c];

            int rowNfe = 2;
            foreach (var inv in invoices)
            {
                var ide = inv.Ide;
                var emit = inv.Emit;
                var dest = inv.Dest;
                // Falls back to the destination address when Entrega is null; in the invoice run,
                // Entrega is the destination address itself, so both give the same values.
                var entr = inv.Entrega ?? inv.Dest?.EnderDest;

                // A null Ide writes DateTime.MinValue rather than an empty cell, so such rows show
                // the minimum date in the given format.
                wsNfe.Cell(rowNfe, 1).Value = ide?.DhEmi ?? DateTime.MinValue;
                wsNfe.Cell(rowNfe, 2).Value = ide?.DhSaiEnt ?? DateTime.MinValue;
                wsNfe.Cell(rowNfe, 1).Style.DateFormat.Format = "yyyy-MM-dd HH:mm:ss";
                wsNfe.Cell(rowNfe, 2).Style.DateFormat.Format = "yyyy-MM-dd HH:mm:ss";

                wsNfe.Cell(rowNfe, 3).Value = ide?.Nnf ?? "";
                wsNfe.Cell(rowNfe, 4).Value = ide?.Serie ?? "";

                wsNfe.Cell(rowNfe, 5).Value = emit?.Cnpj ?? "";
                wsNfe.Cell(rowNfe, 6).Value = emit?.XNome ?? "";

                wsNfe.Cell(rowNfe, 7).Value = dest?.Cnpj ?? "";
                wsNfe.Cell(rowNfe, 8).Value = dest?.XNome ?? "";

                wsNfe.Cell(rowNfe, 9).Value = entr?.Uf ?? "";
                wsNfe.Cell(rowNfe, 10).Value = entr?.XMun ?? "";

                // Counts the items actually sent for this invoice, after the manufacturer filter.
                wsNfe.Cell(rowNfe, 11).Value = inv.Det?.Count ?? 0;
                rowNfe++;
            }
            // Clears bold across the used range, then sets it on the header row; Math.Max keeps
            // the range at least one row when there are no invoices.
            wsNfe.Range(1, 1, Math.Max(1, rowNfe - 1), headersNfe.Length).Style.Font.Bold = false;
            wsNfe.Row(1).Style.Font.Bold = true;
            wsNfe.Columns().AdjustToContents();

            // ---------- XLSX (aba Produtos) ----------
            var wsProd = wb.AddWorksheet("Produtos");
            var headersProd = new[]
            {
                "NNF","Serie","NItem","CProd","XProd",
                "NCM","CFOP","QCom","UCom","QTrib","UTrib",
                "VUnCom","VProd","VUnTrib","CEan","CEanTrib"
            };
            for (int c = 0; c < headersProd.Length; c++) wsProd.Cell(1, c + 1).Value = headersProd[c];

            int rowProd = 2;
            foreach (var inv in invoices)
            {
                var nnf = inv.Ide?.Nnf ?? "";
                var serie = inv.Ide?.Serie ?? "";

                if (inv.Det != null)
                {
                    int idx = 0;
                    foreach (var d in inv.Det)
                    {
                        idx++;
                        var p = d?.Prod;

                        wsProd.Cell(rowProd, 1).Value = nnf;
                        wsProd.Cell(rowProd, 2).Value = serie;
                        // NItem is the 1-based text built during mapping, so it normally parses;
                        // idx is a running count used only when parsing fails.
                        wsProd.Cell(rowProd, 3).Value = int.TryParse(d?.NItem, out var nitem) ? nitem : idx;

                        wsProd.Cell(rowProd, 4).Value = p?.CProd ?? "";
                        wsProd.Cell(rowProd, 5).Value = p?.XProd ?? "";

                        wsProd.Cell(rowProd, 6).Value = p?.Ncm ?? "";
                        wsProd.Cell(rowProd, 7).Value = p?.Cfop ?? "";

                        // ToDec turns the text quantity back into a number so the cell sorts and
                        // sums as a number; unparsable or null text becomes 0.
                        wsProd.Cell(rowProd, 8).Value = ToDec(p?.QCom);
                        wsProd.Cell(rowProd, 8).Style.NumberFormat.Format = "0.####";

                        wsProd.Cell(rowProd, 9).Value = p?.UCom ?? "";

                        wsProd.Cell(rowProd, 10).Value = ToDec(p?.QTrib);
                        wsProd.Cell(rowProd, 10).Style.NumberFormat.Format = "0.####";

                        wsProd.Cell(rowProd, 11).Value = p?.UTrib ?? "";

                        // Valores opcionais (VUnCom, VProd e VUnTrib)
                        SetOptionalDecimal(wsProd.Cell(rowProd, 12), p?.VUnCom);
                        // Value fields go through SetOptionalDecimal, which leaves the cell empty
                        // for blank text instead of writing 0 as ToDec would.
                        SetOptionalDecimal(wsProd.Cell(rowProd, 13), p?.VProd);
                        SetOptionalDecimal(wsProd.Cell(rowProd, 14), p?.VUnTrib);

                        wsProd.Cell(rowProd, 15).Value = p?.CEan ?? "";
                        wsProd.Cell(rowProd, 16).Value = p?.CEanTrib ?? "";

                        rowProd++;
                    }
                }
            }
            wsProd.Row(1).Style.Font.Bold = true;
            wsProd.Columns().AdjustToContents();

            // Saved once, after both sheets are filled; an exception before this point leaves no
            // new file on disk.
            wb.SaveAs(xlsxPath);
        }

        // ===== Auxiliares XLSX =====
        private static decimal ToDec(string s)
            => decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0m;

        /// <summary>
        /// Blank text clears the cell, numeric text becomes a decimal shown with up to four
        /// decimals, and anything else is written as trimmed text.
        /// </summary>
        private static void SetOptionalDecimal(IXLCell cell, string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                // XLClearOptions.All removes contents and formatting, so no number format is left
                // on an empty value cell.
                cell.Clear(XLClearOptions.All);
                return;
            }

            // tenta converter para número para preservar alinhamento numérico no Excel
            if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var d))
            {
                cell.Value = d;
                // mantém até 4 casas decimais
                cell.Style.NumberFormat.Format = "0.####";
            }
            else
            {
                cell.Value = s?.Trim(); // fallback texto
            }
        }

        /// <summary>
        /// As an iterator, it runs the argument checks only when enumeration starts, and the
        /// callers force that at once with ToList. The last chunk holds the remainder: 7 items with
        /// size 3 give chunks of 3, 3 and 1, and an empty source gives no chunks.
        /// </summary>
        private static IEnumerable<List<T>> ChunkBy<T>(IReadOnlyList<T> source, int size)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (size <= 0) throw new ArgumentOutOfRangeException(nameof(size));
            for (int i = 0; i < source.Count; i += size)
                yield return source.Skip(i).Take(size).ToList();
        }

        // ===== DTOs do envio (nomes conforme o manual) =====
        public record Envelope([property: JsonPropertyName("nfeProc")] NfeProcWrapper nfeProc);
        /// <summary>
        /// Envelope, NfeProcWrapper, NFeWrapper and InfNFeWrapper nest as nfeProc, then NFe, then
        /// infNFe; the JsonPropertyName attributes fix these exact spellings and casing regardless
        /// of the C# parameter names.
        /// </summary>
        public record NfeProcWrapper([property: JsonPropertyName("NFe")] NFeWrapper NFe);
        public record NFeWrapper([property: JsonPropertyName("infNFe")] InfNFeWrapper infNFe);
        /// <summary>
        /// Id is omitted when null both by its own attribute and by the serializer options used for
        /// sending; the other properties have no attribute of their own, but under those options a
        /// null among them is also left out.
        /// </summary>
        public record InfNFeWrapper(
            [property: JsonPropertyName("Id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Id,
            [property: JsonPropertyName("ide")] IdeInvoice ide,
            [property: JsonPropertyName("emit")] EmitInvoice emit,
            [property: JsonPropertyName("dest")] DestInvoice dest,
            [property: JsonPropertyName("entrega")] EndDestInvoice entrega,
            [property: JsonPropertyName("det")] IReadOnlyList<DetItemInvoice> det
        );
    }
}
