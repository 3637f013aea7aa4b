/*
 * Queries the sellers, products, stock, customers and movements exported to Galledor; movements look
 * back a number of days, and inbound ones take a list of return CFOPs. Results may be null.
 */
using BrasaLia.Domain.Queries.Result.External._4Sales;

namespace BrasaLia.Domain.Interfaces.Database.Repository.External
{
    public interface I4SalesRepository
    {
        IEnumerable<VendedoresGalledorQueryResult>? VendedoresGalledor();
        IEnumerable<ProdutosGalledorQueryResult>? ProdutosGalledor();
        IEnumerable<EstoqueGalledorQueryResult>? EstoqueGalledor();
        IEnumerable<ClientesGalledorQueryResult>? ClientesGalledor();
        IEnumerable<MovimentoDeVendasQueryResult>? MovimentoDeVendasGalledor(int diasParaEnvio);
        IEnumerable<MovimentoDeEntradasQueryResult>? MovimentoDeEntradasGalledor(int diasParaEnvio, string listaCfopDevolucao);
    }
}
