/*
 * Holds one receivable due for collection: customer, the receivable's issue and due dates, number
 * and amount, and the linked invoice's number, issue date and access key.
 */
namespace BrasaLia.Domain.Queries.Result.Duprec;

public class ReguaCobrancaQueryResult
{
    public int CODIGO_CLIENTE { get; set; }
    public string RAZAO_CLIENTE { get; set; }
    public DateTime DATA_EMISSAO_DUPLICATA { get; set; }
    public DateTime DATA_VENCIMENTO_DUPLICATA { get; set; }
    public string NUMERO_DUPLICATA { get; set; }
    public decimal VALOR_DUPLICATA { get; set; }
    public string NUMERO_NFE { get; set; }
    public DateTime? DATA_EMISSAO_NFE { get; set; }
    public string CHNFE { get; set; }
}
