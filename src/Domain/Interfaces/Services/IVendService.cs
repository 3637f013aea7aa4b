/*
 * Gets the per-register summary of untransmitted NFC-e receipts and sends the alert to optional
 * recipients.
 */
using BrasaLia.Domain.Queries.Result.Vend;

namespace BrasaLia.Domain.Interfaces.Services
{
    public interface IVendService
    {
        IEnumerable<NfceNaoTransmitidaResumoPorCaixaQueryResult> ObterResumoNfceNaoTransmitidasPorCaixa();
        bool ProcessarAlertaNfceNaoTransmitidas(List<string>? emailsDestino = null);
    }
}
