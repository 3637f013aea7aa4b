/*
 * Holds a product's current, available and per-lot stock balances, typed double, with optional
 * reference and description.
 */
namespace BrasaLia.Domain.Queries.Result.Cadpro;

public class SaldoEstoquexLoteQueryResult
{
    public int CODIGO_PRODUTO { get; set; }
    public string? REFERENCIA_PRODUTO { get; set; }
    public string? DESCRICAO_PRODUTO { get; set; }
    public double SALDO_ATUAL { get; set; }
    public double SALDO_DISPONIVEL { get; set; }
    public double SALDO_ATUAL_LOTE { get; set; }
}
