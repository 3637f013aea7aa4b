/*
 * Holds one row of ResumoNfceNaoTransmitidasPorCaixa; Dapper matches columns such as NCAIXA to
 * these properties regardless of case.
 */
namespace BrasaLia.Domain.Queries.Result.Vend;

public sealed class NfceNaoTransmitidaResumoPorCaixaQueryResult
{
    public int NCaixa { get; set; }
    public int QtdPendentes { get; set; }
    public DateTime PrimeiraDataPendente { get; set; }
    public DateTime UltimaDataPendente { get; set; }
    public int DiasAtrasoMaximo { get; set; }
}
