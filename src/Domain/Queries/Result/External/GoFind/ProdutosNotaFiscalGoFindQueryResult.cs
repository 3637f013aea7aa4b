/*
 * Holds one invoice line item as plain public fields: item number, product codes, commercial and
 * tax units, quantities, unit prices and line total.
 */
namespace BrasaLia.Domain.Queries.Result.External.GoFind;

public class ProdutosNotaFiscalGoFindQueryResult
{
    public int NITEM;
    public string CEAN;
    public string CEANTRIB;
    public string CFOP;
    public string CPROD;
    public string NCM;
    public decimal QCOM;
    public decimal QTRIB;
    public string UCOM;
    public string UTRIB;
    public decimal VUNCOM;
    public decimal VUNTRIB;
    public decimal VPROD;
    public string XPROD;
}
