/*
 * Sends HTML mail over SMTP with MailKit. External variants use the settings they are given,
 * internal variants read them from PARAMETRO. SSL connects over TLS, TLS upgrades with STARTTLS,
 * and both log in; no authentication connects in the clear without login. Any failure is shown on
 * the console and returns false.
 */
using BrasaLia.Domain.Enums;
using BrasaLia.Domain.Interfaces.Database.Repository;
using BrasaLia.Domain.Interfaces.Infra;
using BrasaLia.Domain.Queries.Result.Parametros;
using BrasaLia.Infrastructure.Helpers;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace BrasaLia.Infrastructure.Services
{
    /// <summary>
    /// The four public methods all funnel into Enviar. The internal pair passes null settings, so
    /// Enviar loads them from the repository, and the external pair passes the caller's settings
    /// through unchanged.
    /// </summary>
    public sealed class EmailService : IEmailService
    {
        private readonly IParametroRepository _parametroRepository;

        public EmailService(IParametroRepository parametroRepository)
        {
            _parametroRepository = parametroRepository;
        }

        public bool EnviarInternoComAnexosTipoTextoHtml(string assunto, string html, List<string> destinatarios, List<MimePart>? anexos)
            => Enviar(assunto, html, destinatarios, anexos, null);

        public bool EnviarInternoTipoTextoHtml(string assunto, string html, List<string> destinatarios)
            => Enviar(assunto, html, destinatarios, null, null);

        public bool EnviarExternoComAnexosTipoTextoHtml(string assunto, string body, List<string> emails, List<MimePart>? anexos, ConfiguracoesEmailQueryResult configuracoesEmail)
            => Enviar(assunto, body, emails, anexos, configuracoesEmail);

        public bool EnviarExternoTipoTextoHtml(string titulo, string body, List<string> emails, ConfiguracoesEmailQueryResult configuracoesEmail)
            => Enviar(titulo, body, emails, null, configuracoesEmail);

        private bool Enviar(string assunto, string html, List<string> destinatarios, List<MimePart>? anexos, ConfiguracoesEmailQueryResult? configuracoes)
        {
            try
            {
                // ??= queries the repository only when no settings were passed. A null from the
                // repository becomes an exception, which the catch below turns into false like any
                // other failure.
                configuracoes ??= _parametroRepository.RetornaConfiguracoesEmail()
                    ?? throw new InvalidOperationException("Configurações de e-mail não cadastradas.");

                var mensagem = new MimeMessage();
                // MailboxAddress.Parse throws on a malformed address, so a bad sender or any
                // single bad recipient aborts the whole send and no message goes out.
                mensagem.From.Add(MailboxAddress.Parse(configuracoes.EMAIL));
                foreach (var destinatario in destinatarios)
                    mensagem.To.Add(MailboxAddress.Parse(destinatario));
                mensagem.Subject = assunto;

                var corpo = new BodyBuilder { HtmlBody = html };
                // A null attachment list is treated as empty, so the body is built the same way
                // with or without attachments.
                foreach (var anexo in anexos ?? new List<MimePart>())
                    corpo.Attachments.Add(anexo);
                mensagem.Body = corpo.ToMessageBody();

                // Every enum value other than SSL and TLS falls to None, and None also skips
                // Authenticate below.
                var seguranca = configuracoes.AUTENTICACAO switch
                {
                    AutenticacaoEmailEnum.SSL => SecureSocketOptions.SslOnConnect,
                    AutenticacaoEmailEnum.TLS => SecureSocketOptions.StartTls,
                    _ => SecureSocketOptions.None
                };

                // The using declaration disposes the client even when Connect, Authenticate or
                // Send throws before the exception reaches the catch.
                using var cliente = new SmtpClient();
                cliente.Connect(configuracoes.SERVIDOR, configuracoes.PORTA, seguranca);
                if (seguranca != SecureSocketOptions.None)
                    cliente.Authenticate(configuracoes.USUARIO, configuracoes.SENHA);
                cliente.Send(mensagem);
                // Disconnect(true) closes the session politely, and it runs only after Send has
                // succeeded.
                cliente.Disconnect(true);
                return true;
            }
            catch (Exception ex)
            {
                // Callers learn of the failure only through the false result, because the
                // exception is not rethrown or logged elsewhere.
                TextPrintingHelper.SimplesMensagem("Erro", $"Falha ao enviar o e-mail '{assunto}'. Detalhes: {ex.Message}", false);
                return false;
            }
        }
    }
}
