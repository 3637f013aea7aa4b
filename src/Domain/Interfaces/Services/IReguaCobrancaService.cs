/*
 * Runs the payment-reminder flow before, on and after the due date.
 */
namespace BrasaLia.Domain.Interfaces.Services
{
    public interface IReguaCobrancaService
    {
        Task ExecutarReguaCobrancaPreVencimento();
        Task ExecutarReguaCobrancaPosVencimento();
        Task ExecutarReguaCobrancaNoVencimento();
    }
}
