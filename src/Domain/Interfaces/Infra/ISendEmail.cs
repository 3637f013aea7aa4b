/*
 * Builds specific messages on top of the mail sending: a success notice with attachments,
 * payment-reminder notices with or without the slips attached, and an alert about untransmitted
 * NFC-e receipts summarised per cash register. Each returns whether the mail went out, and the
 * recipient list is optional where it defaults to null.
 */
using BrasaLia.Domain.Queries.Result.Parametros;
using BrasaLia.Domain.Queries.Result.Vend;
using MimeKit;

namespace BrasaLia.Domain.Interfaces.Infra
{
    public interface ISendEmail
    {
        bool NotificarSucessoComAnexo(string empresa, string complementoAssunto, string mensagem, List<MimePart> anexos, List<string>? emails = null);
        bool EnviarAvisoReguaDeCobrancaComAnexo(List<MimePart> anexos, List<string> destinatarios, ConfiguracoesEmailQueryResult configuracoesEmail,
            string razaoSocialCliente, decimal valorTotalTitulos, int diasVencimento, string tipoDeEnvio, string razaoSocialEmitente, string cnpjEmitente, DateTime dataVencimento);
        /// <summary>
        /// Unlike the variant with attachments, this one also takes the number of titles, since no
        /// slips accompany the message.
        /// </summary>
        bool EnviarAvisoReguaDeCobrancaSemAnexo(List<string> destinatarios, ConfiguracoesEmailQueryResult configuracoesEmail,
            string razaoSocialCliente, int quantidadeTitulos, decimal valorTotalTitulos, int diasVencimento, string tipoDeEnvio, string razaoSocialEmitente, string cnpjEmitente, DateTime dataVencimento);

        bool EnviarAlertaNfceNaoTransmitidas(string empresa, string cnpj, int faixaDias, IReadOnlyList<NfceNaoTransmitidaResumoPorCaixaQueryResult> resumoPorCaixa, List<string>? emails = null);
    }
}
