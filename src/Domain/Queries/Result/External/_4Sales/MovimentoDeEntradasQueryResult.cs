/*
 * Holds one purchase movement row: distributor, seller code, supplier CNPJ, product, quantity,
 * accounting value, purchase date, invoice number and CFOP.
 */
namespace BrasaLia.Domain.Queries.Result.External._4Sales;

public class MovimentoDeEntradasQueryResult
{
    public string DISTRIBUIDOR;
    public string CNPJ;
    public int VENCOD;
    public string FORCGC;
    public string PROORI;
    public decimal CQTD;
    public decimal A7_VL_CONTABIL;
    public DateTime COMDATA;
    public int COMNOTA;
    public string C4_CFOP_GOVERNO;
}
