/*
 * Holds one row of RetornaRegistrosPendentesEnvioDeAviso, with property names equal to its column
 * aliases.
 */
namespace BrasaLia.Domain.Queries.Result.ReguaCobranca;

public class RegistrosPendenteEnvioEmailQueryResult
{
    public int REGUA_COBRANCA_ID { get; set; }
    public int DUPREC_ID { get; set; }
    public int CODIGO_CLIENTE { get; set; }
    public string RAZAO_SOCIAL_CLIENTE { get; set; }
    public string EMAIL_FINANCEIRO { get; set; }
    public DateTime DATA_EMISSAO_DUPLICATA { get; set; }
    public DateTime DATA_VENCIMENTO_DUPLICATA { get; set; }
    public string NUMERO_DUPLICATA { get; set; }
    public decimal VALOR_DUPLICATA { get; set; }
    public string NUMERO_NFE { get; set; }
    /// <summary>
    /// Nullable because the NFe join is a LEFT JOIN; NUMERO_NFE and CHNFE are null in the same
    /// case.
    /// </summary>
    public DateTime? DATA_EMISSAO_NFE { get; set; }
    public string CHNFE { get; set; }
}
