/*
 * HTML of the internal notices. Sucess carries the tokens @Empresa and @Mensagem, which the
 * caller fills with string replacement.
 */
namespace BrasaLia.Infrastructure.Templates.Emails
{
    public static class TemplatesInternos
    {
        public static string Sucess()
        {
            // In the verbatim literal each attribute quote is doubled, and the layout uses only
            // inline styles on a dark header, a white card and a dark footer.
            return @"
<!DOCTYPE html>
<html lang=""pt-BR"">
<head>
  <meta charset=""UTF-8"">
  <title>BrasaLia</title>
</head>
<body style=""margin:0;padding:24px;background:#f3f4f6;font-family:Arial,Helvetica,sans-serif;font-size:14px;line-height:20px;"">
  <div style=""max-width:640px;margin:0 auto;background:#ffffff;border-radius:10px;overflow:hidden;"">
    <div style=""padding:18px 22px;background:#111827;color:#ffffff;font-size:18px;font-weight:700;"">BrasaLia • Notificação Interna</div>
    <div style=""padding:18px 22px;"">
      <div style=""font-size:20px;font-weight:700;color:#111827;"">@Empresa</div>
      <p style=""color:#374151;"">@Mensagem</p>
    </div>
    <div style=""padding:14px 22px;background:#111827;color:#9ca3af;font-size:12px;"">Este e-mail é interno (DRAVAVAN). Não responder.</div>
  </div>
</body>
</html>";
        }
    }
}
