/*
 * Holds one log summary row per store and table: a status, record counts split into older, today
 * and total, and the first and last record dates with the days since each.
 */
namespace BrasaLia.Domain.Queries.Result.LojaVirtual;

public class LogLojaVirtualQueryResult
{
    public string NOME_LOJA { get; set; }
    public string NOME_TABELA { get; set; }
    public string STATUS { get; set; }
    public int QTD_REGISTROS_ANTIGOS { get; set; }
    public int QTD_REGISTROS_HOJE { get; set; }
    public int QTD_REGISTROS_TOTAL { get; set; }
    public DateTime DATA_PRIMEIRO_REGISTRO { get; set; }
    public int DIAS_DESDE_PRIMEIRO_REGISTRO { get; set; }
    public DateTime DATA_ULTIMO_REGISTRO { get; set; }
    public int DIAS_DESDE_ULTIMO_REGISTRO { get; set; }
    public DateTime DATA_HORA_PROCESSO { get; set; }
}
