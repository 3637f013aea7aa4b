/*
 * Runs the whole Galledor export as one asynchronous operation.
 */
using System.Threading.Tasks;

namespace BrasaLia.Domain.Interfaces.Services.External
{
    public interface I4SalesService
    {
        Task IntegracaoGalledorAsync();
    }
}
