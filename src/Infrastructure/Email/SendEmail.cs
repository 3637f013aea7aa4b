/*
 * Builds e-mail subjects and HTML bodies from templates and passes them to IEmailService. Internal
 * messages, the success notice with attachments and the alert about unsent NFC-e receipts, go to a
 * caller list or a built-in internal list. Debt collection reminders go to the given recipients
 * using the supplied e-mail configuration. Reminders pick their template and subject from
 * tipoDeEnvio and fill the same bracketed placeholders whether bank slips are attached or not.
 * Every public method catches any exception, shows it through TextPrintingHelper and returns
 * false, so callers only ever see a boolean.
 */
using BrasaLia.Domain.Interfaces.Infra;
using BrasaLia.Infrastructure.Helpers;
using BrasaLia.Infrastructure.Templates.Emails;
using BrasaLia.Domain.Assistants.ReguaCobranca;
using MimeKit;
using System.Text.RegularExpressions;
using System.Globalization;
using BrasaLia.Domain.Queries.Result.Vend;
using BrasaLia.Domain.Queries.Result.Parametros;

namespace BrasaLia.Infrastructure.Email
{
    public sealed class SendEmail : ISendEmail
    {
        private readonly IEmailService _emailService;
        /// <summary>
        /// Fixed at construction; this is the recipient list whenever an internal message gets no
        /// list or an empty one.
        /// </summary>
        private readonly List<string> _listaEmailInterno;

        public SendEmail(IEmailService emailService)
        {
            _emailService = emailService ?? throw new ArgumentNullException(nameof(emailService));
            _listaEmailInterno = new List<string>
            {
                "interno1@empresa.example",
                "interno2@empresa.example",
                "interno3@empresa.example",
                "interno4@empresa.example",
                "interno5@empresa.example",
                "interno6@empresa.example",
                "interno7@empresa.example"
            };
        }

        public bool NotificarSucessoComAnexo(
            string empresa,
            string complementoAssunto,
            string mensagem,
            List<MimePart> anexos,
            List<string>? emails = null)
        {
            try
            {
                empresa ??= string.Empty;
                complementoAssunto ??= string.Empty;
                mensagem ??= string.Empty;
                anexos ??= new();

                var corpo = TemplatesInternos.Sucess()
                                .Replace("@Empresa", empresa)
                                .Replace("@Mensagem", mensagem);

                var destinatarios = GetDestinatariosOrDefault(emails);
                // Trim removes only trailing space: with an empty complemento the subject ends in
                // a hyphen instead of a space.
                var assunto = $"Dravavan - BRASALIA - {complementoAssunto}".Trim();

                return _emailService.EnviarInternoComAnexosTipoTextoHtml(assunto, corpo, destinatarios, anexos);
            }
            catch (Exception ex)
            {
                TextPrintingHelper.SimplesMensagem(
                    "Erro",
                    $"Não foi possível enviar o e-mail de notificação. Detalhes: {ex.Message}",
                    false
                );
                return false;
            }
        }

        /// <summary>
        /// [QUANTIDADE_TITULOS] is filled with the attachment count, unlike the variant without
        /// attachments, which takes an explicit count. A null list gives 0 and is replaced by an
        /// empty list for the send.
        /// </summary>
        public bool EnviarAvisoReguaDeCobrancaComAnexo(
            List<MimePart> anexos,
            List<string> destinatarios,
            ConfiguracoesEmailQueryResult configuracoesEmail,
            string razaoSocialCliente,
            decimal valorTotalTitulos,
            int diasVencimento,
            string tipoDeEnvio,
            string razaoSocialEmitente,
            string cnpjEmitente,
            DateTime dataVencimento)
        {
            try
            {
                // seleciona template conforme tipo de envio
                string template = SelecionarTemplateReguaCobranca(tipoDeEnvio, comAnexo: true);

                // monta placeholders
                var placeholders = new Dictionary<string, string>
                {
                    ["[RAZAO_SOCIAL_DESTINATARIO]"] = razaoSocialCliente,
                    ["[QUANTIDADE_TITULOS]"] = (anexos?.Count ?? 0).ToString(),
                    ["[VALOR_TITULO]"] = valorTotalTitulos.ToString("N2", new CultureInfo("pt-BR")),
                    ["[DIAS_VENCIMENTO]"] = diasVencimento.ToString(),
                    ["[RAZAO_SOCIAL_EMITENTE]"] = razaoSocialEmitente,
                    ["[CNPJ_EMITENTE]"] = FormatCnpj(cnpjEmitente),
                    ["[DATA_VENCIMENTO]"] = dataVencimento.ToString("dd/MM/yyyy")
                };

                // Values reach the template already formatted: an amount of 1234.5 becomes
                // 1.234,50 under pt-BR grouping and decimals, and the due date becomes dd/MM/yyyy.
                string corpo = TemplatesReguaCobranca.ApplyPlaceholders(template, placeholders);

                // assunto conforme tipo de envio
                string assunto = ObterAssuntoReguaCobranca(tipoDeEnvio, comAnexo: true);

                return _emailService.EnviarExternoComAnexosTipoTextoHtml(
                    assunto,
                    body: corpo,
                    emails: destinatarios,
                    anexos: anexos ?? new List<MimePart>(),
                    configuracoesEmail: configuracoesEmail
                );
            }
            catch (Exception ex)
            {
                TextPrintingHelper.SimplesMensagem(
                    "Erro",
                    $"Não foi possível enviar o e-mail. Detalhes: {ex.Message}",
                    false
                );
                return false;
            }
        }

        /// <summary>
        /// Fills the same placeholders as the attachment variant, but the title count comes from
        /// quantidadeTitulos and the mail goes through the send call that takes no attachments.
        /// </summary>
        public bool EnviarAvisoReguaDeCobrancaSemAnexo(
            List<string> destinatarios,
            ConfiguracoesEmailQueryResult configuracoesEmail,
            string razaoSocialCliente,
            int quantidadeTitulos,
            decimal valorTotalTitulos,
            int diasVencimento,
            string tipoDeEnvio,
            string razaoSocialEmitente,
            string cnpjEmitente,
            DateTime dataVencimento)
        {
            try
            {
                // seleciona template conforme tipo de envio
                string template = SelecionarTemplateReguaCobranca(tipoDeEnvio, comAnexo: false);

                // monta placeholders
                var placeholders = new Dictionary<string, string>
                {
                    ["[RAZAO_SOCIAL_DESTINATARIO]"] = razaoSocialCliente,
                    ["[QUANTIDADE_TITULOS]"] = quantidadeTitulos.ToString(),
                    ["[VALOR_TITULO]"] = valorTotalTitulos.ToString("N2", new CultureInfo("pt-BR")),
                    ["[DIAS_VENCIMENTO]"] = diasVencimento.ToString(),
                    ["[RAZAO_SOCIAL_EMITENTE]"] = razaoSocialEmitente,
                    ["[CNPJ_EMITENTE]"] = FormatCnpj(cnpjEmitente),
                    ["[DATA_VENCIMENTO]"] = dataVencimento.ToString("dd/MM/yyyy")
                };

                string corpo = TemplatesReguaCobranca.ApplyPlaceholders(template, placeholders);

                // The subject carries the without-attachment suffix, matching the template chosen
                // above.
                string assunto = ObterAssuntoReguaCobranca(tipoDeEnvio, comAnexo: false);

                // chama o serviço direto (sem MimeParts)
                return _emailService.EnviarExternoTipoTextoHtml(
                    titulo: assunto,
                    body: corpo,
                    emails: destinatarios,
                    configuracoesEmail: configuracoesEmail
                );
            }
            catch (Exception ex)
            {
                TextPrintingHelper.SimplesMensagem(
                    "Erro",
                    $"Não foi possível enviar o e-mail. Detalhes: {ex.Message}",
                    false
                );
                return false;
            }
        }

        /// <summary>
        /// Sent to internal recipients. The subject carries faixaDias, so 5 yields the prefix
        /// [NFC-e 5+]. A null summary becomes an empty array before TemplateNFCe.Build receives it.
        /// </summary>
        public bool EnviarAlertaNfceNaoTransmitidas(
            string empresa,
            string cnpj,
            int faixaDias,
            IReadOnlyList<NfceNaoTransmitidaResumoPorCaixaQueryResult> resumoPorCaixa,
            List<string>? emails = null)
        {
            try
            {
                empresa ??= string.Empty;
                cnpj ??= string.Empty;
                resumoPorCaixa ??= Array.Empty<NfceNaoTransmitidaResumoPorCaixaQueryResult>();

                var destinatarios = GetDestinatariosOrDefault(emails);
                var assunto = $"[NFC-e {faixaDias}+] BrasaLia - Não transmitidas - {empresa}".Trim();
                var corpo = TemplateNFCe.Build(empresa, cnpj, faixaDias, resumoPorCaixa);

                return _emailService.EnviarInternoTipoTextoHtml(assunto, corpo, destinatarios);
            }
            catch (Exception ex)
            {
                TextPrintingHelper.SimplesMensagem(
                    "Erro",
                    $"Não foi possível enviar o alerta interno de NFC-e. Detalhes: {ex.Message}",
                    false
                );
                return false;
            }
        }

        /// <summary>
        /// An absent or empty list returns the internal list field itself. Otherwise entries are
        /// trimmed, blanks are dropped, and case-insensitive duplicates are removed keeping the
        /// first, so [" Ana ", "ana", ""] gives ["Ana"]. A non-empty list of only blanks returns an
        /// empty list, not the default.
        /// </summary>
        private List<string> GetDestinatariosOrDefault(List<string>? emails)
        {
            if (emails == null || emails.Count == 0)
                return _listaEmailInterno;

            return emails
                .Where(e => !string.IsNullOrWhiteSpace(e))
                .Select(e => e.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Picks the with- or without-attachment template for the post-due, pre-due or due-day
        /// case. Any tipoDeEnvio matching none of the three gets the pre-due template.
        /// </summary>
        private static string SelecionarTemplateReguaCobranca(string tipoDeEnvio, bool comAnexo)
        {
            if (comAnexo)
            {
                if (tipoDeEnvio == TipoDeEnvioAssistants.PosVencimento)
                    return TemplatesReguaCobranca.PosVencimentoComAnexo();
                if (tipoDeEnvio == TipoDeEnvioAssistants.PreVencimento)
                    return TemplatesReguaCobranca.PreVencimentoComAnexo();
                if (tipoDeEnvio == TipoDeEnvioAssistants.Vencimento)
                    return TemplatesReguaCobranca.VencimentoComAnexo();
            }
            else
            {
                if (tipoDeEnvio == TipoDeEnvioAssistants.PosVencimento)
                    return TemplatesReguaCobranca.PosVencimentoSemAnexo();
                if (tipoDeEnvio == TipoDeEnvioAssistants.PreVencimento)
                    return TemplatesReguaCobranca.PreVencimentoSemAnexo();
                if (tipoDeEnvio == TipoDeEnvioAssistants.Vencimento)
                    return TemplatesReguaCobranca.VencimentoSemAnexo();
            }

            // fallback
            return comAnexo ?
                TemplatesReguaCobranca.PreVencimentoComAnexo() :
                TemplatesReguaCobranca.PreVencimentoSemAnexo();
        }

        /// <summary>
        /// The subject depends on tipoDeEnvio plus a suffix telling whether slips are attached.
        /// Unmatched values get a generic collection subject, while the template chosen for them is
        /// the pre-due one.
        /// </summary>
        private static string ObterAssuntoReguaCobranca(string tipoDeEnvio, bool comAnexo)
        {
            string sufixoAnexo = comAnexo ? " - com boleto(s) anexo(s)" : " - sem anexo";

            if (tipoDeEnvio == TipoDeEnvioAssistants.PosVencimento)
                return "[BrasaLia] Aviso de Títulos em Atraso" + sufixoAnexo;

            if (tipoDeEnvio == TipoDeEnvioAssistants.PreVencimento)
                return "[BrasaLia] Lembrete de Vencimento" + sufixoAnexo;

            if (tipoDeEnvio == TipoDeEnvioAssistants.Vencimento)
                return "[BrasaLia] Título(s) vencendo hoje" + sufixoAnexo;

            // fallback
            return "[BrasaLia] Aviso de Cobrança" + sufixoAnexo;
        }

        /// <summary>
        /// Strips every non-digit and applies the CNPJ mask when exactly 14 digits remain, so
        /// "12345678000195" and "12.345.678/0001-95" both give "12.345.678/0001-95". Any other
        /// digit count returns the input unchanged, and null or blank returns empty.
        /// </summary>
        private static string FormatCnpj(string cnpj)
        {
            if (string.IsNullOrWhiteSpace(cnpj))
                return string.Empty;

            // Remove qualquer caractere que não seja dígito
            string numeros = Regex.Replace(cnpj, @"[^0-9]", "");

            // CNPJ deve ter 14 dígitos
            if (numeros.Length != 14)
                return cnpj; // retorna o original se não for válido

            // Formatting through ulong with 0 placeholders keeps leading zeros: 01234567000189
            // becomes 01.234.567/0001-89. The backslashes make the dots, slash and hyphen literal
            // characters.
            return ulong.TryParse(numeros, out var valor)
                ? valor.ToString(@"00\.000\.000\/0000\-00", CultureInfo.InvariantCulture)
                : cnpj;
        }
    }
}
