/*
 * Holds one sales movement row: distributor and its CNPJ (both nullable), seller, customer,
 * product, quantity, item total, invoice date, number and CFOP.
 */
namespace BrasaLia.Domain.Queries.Result.External._4Sales;

public class MovimentoDeVendasQueryResult
{
    public string? DISTRIBUIDOR;
    public string? CNPJ;
    public int VENCOD;
    public string CLICGC;
    public string PROORI;
    public decimal PROQTD;
    public decimal VL_TOTAL_ITEM;
    public DateTime NOTADATA;
    public int A3_NNF;
    public string A4_CFOP_GOVERNO;
}
