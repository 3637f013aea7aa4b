/*
 * Holds one product row: the PROORI code and its name.
 */
namespace BrasaLia.Domain.Queries.Result.External._4Sales;

public class ProdutosGalledorQueryResult
{
    public string PROORI;
    public string PRONOME;
}
