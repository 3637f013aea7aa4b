/*
 * Posts invoice JSON and stock-replenishment items to GoFind and returns whether each succeeded.
 * Each call has a default integration label, a 60-second timeout and a cancellation token.
 */
using static BrasaLia.Domain.Models.GoFind.StockGoFind;

namespace BrasaLia.Domain.Interfaces.Infrastructure.External
{
    public interface IGoFind
    {
        Task<bool> EnviarJsonInvoiceParaGoFindAsync(string jsonPayload, string module = "GoFind", int timeoutSeconds = 60, CancellationToken ct = default);
        Task<bool> EnviarJsonStockParaGoFindAsync(IEnumerable<ProductStockRepositionItem> products, string module = "GoFind-Stock", int timeoutSeconds = 60, CancellationToken ct = default);
        Task LogInfoAsync(string titulo, object conteudo, string module);
    }
}
