/*
 * Holds one version-control row: company, CNPJ, version number, optional version date and program
 * name.
 */
namespace BrasaLia.Domain.Queries.Result.ControleVersao;

public class ControleVersaoQueryResult
{
    public string EMPRESA { get; set; }
    public string CNPJ { get; set; }
    public string NUMERO_VERSAO { get; set; }
    public DateTime? DATA_VERSAO { get; set; }
    public string PROGRAMA { get; set; }
}
