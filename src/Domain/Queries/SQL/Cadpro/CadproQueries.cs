/*
 * Builds updates that raise or clear the forced stock resend counter on active web products, and a
 * report of products whose stock differs from the sum of their batches.
 */
namespace BrasaLia.Domain.Queries.SQL.Cadpro;

internal class CadproQueries
{
    /// <summary>
    /// COALESCE turns a null counter into 1 on the first increment; RedefinirContador sets the same
    /// rows back to 0.
    /// </summary>
    public static string ReenvioEstoque()
    {
        const string vSQL = """
                  UPDATE CADPRO SET E9_QTD_ENVIOS_EST_FORCADO_WEB = COALESCE(E9_QTD_ENVIOS_EST_FORCADO_WEB,0) + 1
                  WHERE 
                  B8_PROWEB = 1
                  AND INATIVO = 'N' 
        """;

        return vSQL;
    }

    public static string RedefinirContador()
    {
        const string vSQL = """
                  UPDATE CADPRO SET E9_QTD_ENVIOS_EST_FORCADO_WEB = 0
                  WHERE
                  B8_PROWEB = 1
                  AND INATIVO = 'N' 
        """;

        return vSQL;
    }

    /// <summary>
    /// The positive-quantity test sits in the ON clause, so a product with no such batch still
    /// appears with a batch total of 0. Both sides are cast to NUMERIC(15,3) before they are
    /// compared. For example, stock 10 with batches 4 and 5 sums to 9 and is listed.
    /// </summary>
    public static string RelatorioSaldoEstoquexLote()
    {
        const string vSQL = """
                SELECT 
                    A.PROCOD AS CODIGO_PRODUTO, 
                    A.PROREF AS REFERENCIA_PRODUTO,                     
                    A.PRONOME AS DESCRICAO_PRODUTO, 
                    A.PROATU AS SALDO_ATUAL, 
                    A.PRODISP AS SALDO_DISPONIVEL, 
                    SUM(COALESCE(B.QTDE,0)) AS SALDO_ATUAL_LOTE 
                FROM CADPRO A
                LEFT JOIN PROLOTE B ON A.PROCOD=B.PROCOD AND B.QTDE > 0
                GROUP BY 1, 2, 3, 4, 5
                HAVING SUM(COALESCE(CAST(B.QTDE AS NUMERIC(15,3)),0)) <> CAST(A.PROATU AS NUMERIC (15,3))
                ORDER BY A.PRONOME
        """;

        return vSQL;
    }
}
