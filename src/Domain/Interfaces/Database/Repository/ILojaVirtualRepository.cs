/*
 * Returns pending virtual-store log entries; the result may be null.
 */
using BrasaLia.Domain.Queries.Result.LojaVirtual;

namespace BrasaLia.Domain.Interfaces.Database.Repository
{
    public interface ILojaVirtualRepository
    {
        IEnumerable<LogLojaVirtualQueryResult>? RetornaPendenciasLojaVirtual();
    }
}
