/*
 * Fetches the stock-balance-by-batch report rows; the result may be null.
 */
using BrasaLia.Domain.Queries.Result.Cadpro;

namespace BrasaLia.Domain.Interfaces.Database.Repository
{
    public interface ICadProRepository
    {
        IEnumerable<SaldoEstoquexLoteQueryResult>? RelatorioSaldoEstoquexLote();
    }
}
