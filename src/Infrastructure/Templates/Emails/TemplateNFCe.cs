/*
 * Builds a self-contained HTML alert e-mail about consumer electronic invoices not yet
 * transmitted, by taking a fixed template with @-prefixed placeholder tokens and filling each one
 * with a string replacement. Build is the only public entry point that fills the template. It
 * normalises null inputs, totals the pending counts, renders one table row per register summary
 * and picks a severity badge and a recommended-action text from the day threshold. It then
 * substitutes every token into BaseHtml. No state is kept between calls, so each call builds a
 * fresh string, and the generation time is read from the local clock at call time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BrasaLia.Domain.Queries.Result.Vend;

namespace BrasaLia.Infrastructure.Templates.Emails
{
    public static class TemplateNFCe
    {
        /// <summary>
        /// Returns the raw template with its placeholder tokens still in place; only Build fills
        /// them, so a caller using this alone gets literal @ tokens in the markup.
        /// </summary>
        public static string BaseHtml()
        {
            return @"
<!DOCTYPE html>
<html lang=""pt-BR"">
<head>
  <meta charset=""UTF-8"">
  <meta name=""viewport"" content=""width=device-width, initial-scale=1"">
  <title>Alerta NFC-e</title>
</head>
<body style=""margin:0;padding:0;background:#f3f4f6;font-family:Arial,Helvetica,sans-serif;font-size:14px;line-height:20px;"">
  <table width=""100%"" cellpadding=""0"" cellspacing=""0"" style=""background:#f3f4f6;padding:24px 0;"">
    <tr>
      <td align=""center"">
        <table width=""640"" cellpadding=""0"" cellspacing=""0"" style=""background:#ffffff;border-radius:10px;overflow:hidden;box-shadow:0 2px 12px rgba(0,0,0,.06);"">
          <!-- Header -->
          <tr>
            <td style=""padding:18px 22px;background:#111827;color:#ffffff;"">
              <div style=""font-size:18px;font-weight:700;line-height:24px;"">BrasaLia • Alerta Interno</div>
              <div style=""font-size:13px;opacity:.9;margin-top:4px;line-height:18px;"">NFC-e não transmitidas (Modelo 65) • @DATA_GERACAO</div>
            </td>
          </tr>

          <!-- Title + Badge -->
          <tr>
            <td style=""padding:18px 22px;border-bottom:1px solid #e5e7eb;"">
              <div style=""display:flex;align-items:center;justify-content:space-between;"">
                <div>
                  <div style=""font-size:20px;font-weight:700;color:#111827;line-height:26px;"">@EMPRESA</div>
                  <div style=""font-size:13px;color:#6b7280;margin-top:4px;line-height:18px;"">CNPJ: @CNPJ</div>
                </div>
                <div style=""padding:8px 12px;border-radius:999px;background:@BADGE_COR;color:#111827;font-weight:700;font-size:13px;line-height:18px;"">
                  @BADGE_TEXTO
                </div>
              </div>
            </td>
          </tr>

          <!-- Summary Cards -->
          <tr>
            <td style=""padding:16px 22px;"">
              <table width=""100%"" cellpadding=""0"" cellspacing=""0"">
                <tr>
                  <td style=""padding:10px;border:1px solid #e5e7eb;border-radius:10px;"">
                    <div style=""font-size:13px;color:#6b7280;line-height:18px;"">Faixa acionada</div>
                    <div style=""font-size:18px;font-weight:700;color:#111827;margin-top:4px;line-height:24px;"">@FAIXA_DIAS+ dias</div>
                  </td>
                  <td style=""width:12px;""></td>
                  <td style=""padding:10px;border:1px solid #e5e7eb;border-radius:10px;"">
                    <div style=""font-size:13px;color:#6b7280;line-height:18px;"">Caixas impactados</div>
                    <div style=""font-size:18px;font-weight:700;color:#111827;margin-top:4px;line-height:24px;"">@QTD_CAIXAS</div>
                  </td>
                  <td style=""width:12px;""></td>
                  <td style=""padding:10px;border:1px solid #e5e7eb;border-radius:10px;"">
                    <div style=""font-size:13px;color:#6b7280;line-height:18px;"">Pendências (total)</div>
                    <div style=""font-size:18px;font-weight:700;color:#111827;margin-top:4px;line-height:24px;"">@TOTAL_PENDENTES</div>
                  </td>
                </tr>
              </table>
            </td>
          </tr>

          <!-- Table -->
          <tr>
            <td style=""padding:0 22px 18px 22px;"">
              <div style=""font-size:14px;color:#111827;font-weight:700;margin-bottom:10px;line-height:20px;"">Resumo por caixa</div>
              <table width=""100%"" cellpadding=""0"" cellspacing=""0"" style=""border-collapse:collapse;border:1px solid #e5e7eb;border-radius:10px;overflow:hidden;"">
                <tr style=""background:#f9fafb;"">
                  <th align=""left"" style=""padding:10px;border-bottom:1px solid #e5e7eb;font-size:13px;color:#374151;line-height:18px;"">N° Caixa</th>
                  <th align=""right"" style=""padding:10px;border-bottom:1px solid #e5e7eb;font-size:13px;color:#374151;line-height:18px;"">Qtd</th>
                  <th align=""left"" style=""padding:10px;border-bottom:1px solid #e5e7eb;font-size:13px;color:#374151;line-height:18px;"">Primeira - Data</th>
                  <th align=""left"" style=""padding:10px;border-bottom:1px solid #e5e7eb;font-size:13px;color:#374151;line-height:18px;"">Última - Data</th>
                  <th align=""right"" style=""padding:10px;border-bottom:1px solid #e5e7eb;font-size:13px;color:#374151;line-height:18px;"">Atraso (dias)</th>
                </tr>
                @TABELA_LINHAS
              </table>
            </td>
          </tr>

          <!-- Action -->
          <tr>
            <td style=""padding:0 22px 18px 22px;"">
              <div style=""padding:12px 14px;background:#f9fafb;border:1px solid #e5e7eb;border-radius:10px;"">
                <div style=""font-size:14px;font-weight:700;color:#111827;line-height:20px;"">Ação recomendada</div>
                <div style=""font-size:13px;color:#374151;margin-top:6px;line-height:19px;"">@ACAO_RECOMENDADA</div>
              </div>
            </td>
          </tr>

          <!-- Footer -->
          <tr>
            <td style=""padding:14px 22px;background:#111827;color:#9ca3af;font-size:12px;line-height:18px;"">
              Este e-mail é interno (DRAVAVAN). Não responder.
            </td>
          </tr>

        </table>
      </td>
    </tr>
  </table>
</body>
</html>";
        }

        /// <summary>
        /// The threshold drives the badge and the action text, while the header card prints it
        /// verbatim with a plus sign; for example 12 shows "12+ dias" beside the "ATENÇÃO 10+"
        /// badge.
        /// </summary>
        public static string Build(
            string empresa,
            string cnpj,
            int faixaDias,
            IReadOnlyList<NfceNaoTransmitidaResumoPorCaixaQueryResult> itens)
        {
            empresa ??= string.Empty;
            cnpj ??= string.Empty;
            // With a null list the counts become 0 and the table gets the placeholder row instead
            // of throwing.
            itens ??= Array.Empty<NfceNaoTransmitidaResumoPorCaixaQueryResult>();

            // The total counts pending invoices across all rows, while QTD_CAIXAS is just the
            // number of rows, so two rows for the same register would count as two.
            var totalPendentes = itens.Sum(i => i.QtdPendentes);
            var tabelaLinhas = BuildTableRows(itens);

            var (badgeTexto, badgeCor) = ResolveBadge(faixaDias);
            var acaoRecomendada = ResolveAcaoRecomendada(faixaDias);

            // Each Replace is ordinal and replaces every occurrence; company and tax ID are
            // escaped before insertion, while the badge and action texts are fixed constants
            // inserted as markup.
            return BaseHtml()
                .Replace("@EMPRESA", HtmlEncode(empresa))
                .Replace("@CNPJ", HtmlEncode(FormatCnpj(cnpj)))
                .Replace("@FAIXA_DIAS", faixaDias.ToString(CultureInfo.InvariantCulture))
                .Replace("@BADGE_TEXTO", badgeTexto)
                .Replace("@BADGE_COR", badgeCor)
                .Replace("@DATA_GERACAO", DateTime.Now.ToString("dd/MM/yyyy HH:mm", new CultureInfo("pt-BR")))
                .Replace("@QTD_CAIXAS", itens.Count.ToString(CultureInfo.InvariantCulture))
                .Replace("@TOTAL_PENDENTES", totalPendentes.ToString("N0", new CultureInfo("pt-BR")))
                .Replace("@TABELA_LINHAS", tabelaLinhas)
                .Replace("@ACAO_RECOMENDADA", acaoRecomendada);
        }

        /// <summary>
        /// Emits one five-cell row per item, in list order, matching the five header columns of the
        /// summary table.
        /// </summary>
        private static string BuildTableRows(
            IReadOnlyList<NfceNaoTransmitidaResumoPorCaixaQueryResult> itens)
        {
            var sb = new StringBuilder();

            foreach (var i in itens)
            {
                sb.AppendLine("<tr>");
                sb.AppendLine($@"<td style=""padding:10px;border-bottom:1px solid #e5e7eb;font-size:13px;color:#111827;line-height:18px;"">{i.NCaixa}</td>");
                sb.AppendLine($@"<td align=""right"" style=""padding:10px;border-bottom:1px solid #e5e7eb;font-size:13px;color:#111827;line-height:18px;font-weight:700;"">{i.QtdPendentes}</td>");
                // This interpolation uses the current culture, so the "/" in the format is that
                // culture's date separator.
                sb.AppendLine($@"<td style=""padding:10px;border-bottom:1px solid #e5e7eb;font-size:13px;color:#111827;line-height:18px;"">{i.PrimeiraDataPendente:dd/MM/yyyy}</td>");
                sb.AppendLine($@"<td style=""padding:10px;border-bottom:1px solid #e5e7eb;font-size:13px;color:#111827;line-height:18px;"">{i.UltimaDataPendente:dd/MM/yyyy}</td>");
                sb.AppendLine($@"<td align=""right"" style=""padding:10px;border-bottom:1px solid #e5e7eb;font-size:13px;color:#111827;line-height:18px;"">{i.DiasAtrasoMaximo}</td>");
                sb.AppendLine("</tr>");
            }

            // The placeholder row spans all five columns so the empty table keeps its width and
            // borders.
            if (itens.Count == 0)
            {
                sb.AppendLine("<tr>");
                sb.AppendLine(
                    @"<td colspan=""5"" style=""padding:12px;font-size:13px;color:#6b7280;line-height:18px;""><i>Sem registros para exibição.</i></td>");
                sb.AppendLine("</tr>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Ranges are checked from highest down, so 15 or more is critical, 10 to 14 is attention,
        /// and anything below 10, including zero or negatives, falls to the lowest badge.
        /// </summary>
        private static (string badgeTexto, string badgeCor) ResolveBadge(int faixaDias)
        {
            if (faixaDias >= 15) return ("CRÍTICO 15+", "#fecaca");
            if (faixaDias >= 10) return ("ATENÇÃO 10+", "#fde68a");
            return ("AVISO 5+", "#bfdbfe");
        }

        /// <summary>
        /// Uses the same cut-offs as ResolveBadge, so badge and advice always describe the same
        /// severity.
        /// </summary>
        private static string ResolveAcaoRecomendada(int faixaDias)
        {
            if (faixaDias >= 15)
                return "Prioridade máxima: acionar o cliente e executar validação/reprocesso assistido. Verificar certificado, SEFAZ, contingência e fila de transmissão do PDV.";
            if (faixaDias >= 10)
                return "Priorizar validação: verificar rejeições, comunicação com SEFAZ, contingência e rotina de transmissão. Se persistir, acionar cliente.";
            return "Acompanhar e validar o processo de transmissão. Checar fila/rotina do PDV e eventuais rejeições.";
        }

        /// <summary>
        /// Strips everything but ASCII digits and only reformats when exactly 14 remain; any other
        /// length returns the input unchanged, not the stripped digits.
        /// </summary>
        private static string FormatCnpj(string cnpj)
        {
            if (string.IsNullOrWhiteSpace(cnpj)) return string.Empty;
            var digits = Regex.Replace(cnpj, "[^0-9]", "");
            if (digits.Length != 14) return cnpj;

            // The escaped dots, slash and hyphen are literals and the zero placeholders pad to 14
            // digits, so "01234567000189" parses to 1234567000189 and still prints as
            // "01.234.567/0001-89".
            if (ulong.TryParse(digits, out _))
                return Convert.ToUInt64(digits).ToString(@"00\.000\.000\/0000\-00", CultureInfo.InvariantCulture);

            return cnpj;
        }

        /// <summary>
        /// Ampersand is replaced first so the entities added afterwards are not escaped again;
        /// "&lt;" becomes "&amp;lt;" rather than "&amp;amp;lt;".
        /// </summary>
        private static string HtmlEncode(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return value
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&#39;");
        }

        /// <summary>
        /// These constants spell the same tokens found in BaseHtml, but Build uses its own string
        /// literals, so renaming a token means changing the template, Build and this list together.
        /// </summary>
        public static class Tags
        {
            public const string EMPRESA = "@EMPRESA";
            public const string CNPJ = "@CNPJ";
            public const string FAIXA_DIAS = "@FAIXA_DIAS";
            public const string BADGE_TEXTO = "@BADGE_TEXTO";
            public const string BADGE_COR = "@BADGE_COR";
            public const string DATA_GERACAO = "@DATA_GERACAO";
            public const string QTD_CAIXAS = "@QTD_CAIXAS";
            public const string TOTAL_PENDENTES = "@TOTAL_PENDENTES";
            public const string TABELA_LINHAS = "@TABELA_LINHAS";
            public const string ACAO_RECOMENDADA = "@ACAO_RECOMENDADA";
        }
    }
}
