/*
 * Queries invoices since a date, their items, and stock replenishment rows, each filtered by a
 * manufacturer string; flags decide whether individual-customer data and item values are included.
 */
using BrasaLia.Domain.Queries.Result.External.GoFind;
namespace BrasaLia.Domain.Interfaces.Database.Repository.External
{
    public interface IGoFindRepository
    {
        IEnumerable<NotasFiscaisQueryGoFindResult>? NotasFiscaisGoFind(DateTime dataInicio, string fabricantes, bool permiteEnvioDeDadosDePessoaFisicaParaEnvioIntegracaoGoFind);
        IEnumerable<ProdutosNotaFiscalGoFindQueryResult>? ProdutosNotaFiscalGoFind(string numeroNotaFiscal, string fabricantes, bool permiteEnvioValorItemNotaFiscalGoFind);
        IEnumerable<ReposicaoEstoqueQueryResult>? ReposicaoEstoqueGoFind(string fabricantes);
    }

}
