/*
 * Summarises, per cash register, the NFC-e receipts that were not transmitted.
 */
using BrasaLia.Domain.Queries.Result.Vend;

namespace BrasaLia.Domain.Interfaces.Database.Repository
{
    public interface IVendRepository
    {
        IEnumerable<NfceNaoTransmitidaResumoPorCaixaQueryResult> ObterResumoNfceNaoTransmitidasPorCaixa();
    }
}
