/*
 * Holds one restocking row: product barcode, description, quantity and issuer CNPJ.
 */
namespace BrasaLia.Domain.Queries.Result.External.GoFind;

public class ReposicaoEstoqueQueryResult
{
    public string CEAN;
    public string DESCPROD;
    public decimal QTD;
    public string EMIT_CNPJ;
}
