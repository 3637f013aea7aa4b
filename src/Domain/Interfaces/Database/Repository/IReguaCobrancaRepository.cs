/*
 * Repository for payment-reminder records on top of the generic CRUD: pending titles by day count
 * and send type, pending notices, paid records, and deletion of old records by status.
 */
using BrasaLia.Domain.Entities;
using BrasaLia.Domain.Queries.Result.ReguaCobranca;
namespace BrasaLia.Domain.Interfaces.Database.Repository
{
    public interface IReguaCobrancaRepository : IBaseRepository<ReguaCobranca>
    {
        IEnumerable<int> RetornaTitulosPendentesAcompanhamento(int dias, string tipoDeEnvio);
        IEnumerable<RegistrosPendenteEnvioEmailQueryResult> RetornaRegistrosPendentesEnvioDeAviso(string tipoDeEnvio, string status);
        ReguaCobranca? GetPorId(int id);
        IEnumerable<ReguaCobranca> RetornaRegistrosPagos(string status);
        void RemovendoRegistrosAntigos(string status);
    }
}
