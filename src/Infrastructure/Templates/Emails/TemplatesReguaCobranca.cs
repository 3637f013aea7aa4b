/*
 * HTML of the payment reminders, one per send type (before, on and after the due date), each with
 * and without slips attached. The bracketed placeholders are filled by ApplyPlaceholders.
 */
using System.Text;

namespace BrasaLia.Infrastructure.Templates.Emails
{
    public static class TemplatesReguaCobranca
    {
        /// <summary>
        /// All three notices share [QUANTIDADE_TITULOS], [VALOR_TITULO] and [DATA_VENCIMENTO]. Only
        /// the before and after texts contain [DIAS_VENCIMENTO], so in the due-today templates that
        /// key finds nothing to replace.
        /// </summary>
        private const string AvisoPreVencimento = "Lembramos que [QUANTIDADE_TITULOS] título(s) no valor total de R$ [VALOR_TITULO] vencem em [DIAS_VENCIMENTO] dia(s), em [DATA_VENCIMENTO].";
        private const string AvisoVencimento = "Lembramos que [QUANTIDADE_TITULOS] título(s) no valor total de R$ [VALOR_TITULO] vencem hoje, [DATA_VENCIMENTO].";
        private const string AvisoPosVencimento = "Identificamos [QUANTIDADE_TITULOS] título(s) no valor total de R$ [VALOR_TITULO], vencido(s) em [DATA_VENCIMENTO], há [DIAS_VENCIMENTO] dia(s).";
        private const string BoletosAnexos = "Os boletos seguem em anexo.";
        private const string SegundaVia = "Caso precise da segunda via dos boletos, entre em contato conosco.";
        private const string JaPago = "Se o pagamento já foi feito, desconsidere este aviso.";

        public static string PreVencimentoComAnexo() => Montar("Lembrete de vencimento", AvisoPreVencimento, BoletosAnexos);

        public static string PreVencimentoSemAnexo() => Montar("Lembrete de vencimento", AvisoPreVencimento, SegundaVia);

        public static string VencimentoComAnexo() => Montar("Título(s) vencendo hoje", AvisoVencimento, BoletosAnexos);

        public static string VencimentoSemAnexo() => Montar("Título(s) vencendo hoje", AvisoVencimento, SegundaVia);

        /// <summary>
        /// With slips attached, the overdue notice joins two sentences with one space: the
        /// attachment line, then the already-paid line. Without slips only the already-paid line
        /// remains, and the second-copy hint is never used here.
        /// </summary>
        public static string PosVencimentoComAnexo() => Montar("Aviso de títulos em atraso", AvisoPosVencimento, BoletosAnexos + " " + JaPago);

        public static string PosVencimentoSemAnexo() => Montar("Aviso de títulos em atraso", AvisoPosVencimento, JaPago);

        /// <summary>
        /// Replaces every occurrence of each key with its value; a null value leaves an empty text.
        /// </summary>
        public static string ApplyPlaceholders(string template, Dictionary<string, string> placeholders)
        {
            var sb = new StringBuilder(template);
            // Keys are applied one after another in dictionary order, and StringBuilder.Replace
            // rewrites every match. If a value contains a later key, that later pass replaces it
            // too. An empty dictionary returns the template unchanged.
            foreach (var item in placeholders)
                sb.Replace(item.Key, item.Value ?? string.Empty);
            return sb.ToString();
        }

        private static string Montar(string titulo, string aviso, string complemento)
        {
            // The interpolation uses braces only, so the bracketed names pass through as plain
            // text. titulo appears twice (page title and header), and every template gets the
            // recipient, issuer and CNPJ placeholders.
            return $@"
<!DOCTYPE html>
<html lang=""pt-BR"">
<head>
  <meta charset=""UTF-8"">
  <title>{titulo}</title>
</head>
<body style=""margin:0;padding:24px;background:#f3f4f6;font-family:Arial,Helvetica,sans-serif;font-size:14px;line-height:20px;"">
  <div style=""max-width:640px;margin:0 auto;background:#ffffff;border-radius:10px;overflow:hidden;"">
    <div style=""padding:18px 22px;background:#111827;color:#ffffff;font-size:18px;font-weight:700;"">{titulo}</div>
    <div style=""padding:18px 22px;color:#374151;"">
      <p>Prezado(a) [RAZAO_SOCIAL_DESTINATARIO],</p>
      <p>{aviso}</p>
      <p>{complemento}</p>
      <p>Atenciosamente,<br>[RAZAO_SOCIAL_EMITENTE]<br>CNPJ: [CNPJ_EMITENTE]</p>
    </div>
  </div>
</body>
</html>";
        }
    }
}
