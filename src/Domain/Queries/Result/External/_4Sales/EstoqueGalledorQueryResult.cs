/*
 * Holds one stock row: product code, current quantity, date, and an optional DISTRIBUIDOR.
 */
namespace BrasaLia.Domain.Queries.Result.External._4Sales;

public class EstoqueGalledorQueryResult
{
    public string? DISTRIBUIDOR;
    public string PROORI;
    public decimal PROATU;
    public DateTime DATA;
}
