/*
 * HTML of the payment reminders, one per send type (before, on and after the due date), each with
 * and without slips attached. The bracketed placeholders are filled by ApplyPlaceholders.
 */
using System.Text;

namespace BrasaLia.Infrastructure.Templates.Emails
{
    public static class TemplatesReguaCobranca
    {
        public static string PreVencimentoComAnexo() => Montar(
            "Lembrete de vencimento",
            "Lembramos que [QUANTIDADE_TITULOS] título(s) no valor total de R$ [VALOR_TITULO] vencem em [DIAS_VENCIMENTO] dia(s), em [DATA_VENCIMENTO].",
            "Os boletos seguem em anexo.");

        public static string PreVencimentoSemAnexo() => Montar(
            "Lembrete de vencimento",
            "Lembramos que [QUANTIDADE_TITULOS] título(s) no valor total de R$ [VALOR_TITULO] vencem em [DIAS_VENCIMENTO] dia(s), em [DATA_VENCIMENTO].",
            "Caso precise da segunda via dos boletos, entre em contato conosco.");

        public static string VencimentoComAnexo() => Montar(
            "Título(s) vencendo hoje",
            "Lembramos que [QUANTIDADE_TITULOS] título(s) no valor total de R$ [VALOR_TITULO] vencem hoje, [DATA_VENCIMENTO].",
            "Os boletos seguem em anexo.");

        public static string VencimentoSemAnexo() => Montar(
            "Título(s) vencendo hoje",
            "Lembramos que [QUANTIDADE_TITULOS] título(s) no valor total de R$ [VALOR_TITULO] vencem hoje, [DATA_VENCIMENTO].",
            "Caso precise da segunda via dos boletos, entre em contato conosco.");

        public static string PosVencimentoComAnexo() => Montar(
            "Aviso de títulos em atraso",
            "Identificamos [QUANTIDADE_TITULOS] título(s) no valor total de R$ [VALOR_TITULO], vencido(s) em [DATA_VENCIMENTO], há [DIAS_VENCIMENTO] dia(s).",
            "Os boletos seguem em anexo. Se o pagamento já foi feito, desconsidere este aviso.");

        public static string PosVencimentoSemAnexo() => Montar(
            "Aviso de títulos em atraso",
            "Identificamos [QUANTIDADE_TITULOS] título(s) no valor total de R$ [VALOR_TITULO], vencido(s) em [DATA_VENCIMENTO], há [DIAS_VENCIMENTO] dia(s).",
            "Se o pagamento já foi feito, desconsidere este aviso.");

        /// <summary>
        /// Replaces every occurrence of each key with its value; a null value leaves an empty text.
        /// </summary>
        public static string ApplyPlaceholders(string template, Dictionary<string, string> placeholders)
        {
            var sb = new StringBuilder(template);
            foreach (var item in placeholders)
                sb.Replace(item.Key, item.Value ?? string.Empty);
            return sb.ToString();
        }

        private static string Montar(string titulo, string aviso, string complemento)
        {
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
