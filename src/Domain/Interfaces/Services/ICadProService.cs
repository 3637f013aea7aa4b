/*
 * Runs the stock-balance-by-batch analysis and returns a boolean result.
 */
namespace BrasaLia.Domain.Interfaces.Services
{
    public interface ICadproService
    {
        bool AnaliseSaldoEstoquexLote();
    }
}
