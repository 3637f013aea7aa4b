/*
 * Sends HTML mail and returns whether it succeeded. Internal variants take no settings, while
 * external variants take the caller's e-mail configuration. Attachments are MimeKit parts and may
 * be null.
 */
using BrasaLia.Domain.Queries.Result.Parametros;
using MimeKit;

namespace BrasaLia.Domain.Interfaces.Infra
{
    public interface IEmailService
    {
        bool EnviarInternoComAnexosTipoTextoHtml(string assunto, string html, List<string> destinatarios, List<MimePart>? anexos);
        bool EnviarInternoTipoTextoHtml(string assunto, string html, List<string> destinatarios);
        bool EnviarExternoComAnexosTipoTextoHtml(string assunto, string body, List<string> emails, List<MimePart>? anexos, ConfiguracoesEmailQueryResult configuracoesEmail);
        bool EnviarExternoTipoTextoHtml(string titulo, string body, List<string> emails, ConfiguracoesEmailQueryResult configuracoesEmail);
    }
}
