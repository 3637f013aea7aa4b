/*
 * Holds the single row of ConfiguracoesEmail, one property per column alias, with the port as an
 * int and the authentication setting as AutenticacaoEmailEnum.
 */
using BrasaLia.Domain.Enums;

namespace BrasaLia.Domain.Queries.Result.Parametros;

public class ConfiguracoesEmailQueryResult
{
    public string SERVIDOR { get; set; }
    public int PORTA { get; set; }
    public string USUARIO { get; set; }
    public string SENHA { get; set; }
    public string EMAIL { get; set; }
    public AutenticacaoEmailEnum AUTENTICACAO { get; set; }
    public string EMAILREDIRECIONAMENTO { get; set; }
    public string EMAILRECEPCAO { get; set; }
}
