/*
 * Asynchronous GoFind exports: invoices and stock replenishment, run separately.
 */
namespace BrasaLia.Domain.Interfaces.Services.External
{
    interface IGoFindService
    {
        Task IntegracaoNotaFiscalGoFind();
        Task IntegracaoReposicaoEstoqueGoFind();
    }
}
