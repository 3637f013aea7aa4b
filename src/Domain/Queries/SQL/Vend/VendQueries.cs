/*
 * Counts, for each cash register, the model '65' sales that carry an access key but are not
 * flagged as transmitted, with the oldest and newest sale dates and the whole days since the
 * oldest. A null flag counts as pending, and the register with the most pending sales comes first.
 */
namespace BrasaLia.Domain.Queries.SQL.Vend;

public static class VendQueries
{
    public static string ResumoNfceNaoTransmitidasPorCaixa()
    {
        const string vSQL = """
                    SELECT
                        V.NCAIXA,
                        COUNT(*) AS QTDPENDENTES,
                        MIN(V.DTVENDA) AS PRIMEIRADATAPENDENTE,
                        MAX(V.DTVENDA) AS ULTIMADATAPENDENTE,
                        CAST(CURRENT_DATE - MIN(V.DTVENDA) AS INTEGER) AS DIASATRASOMAXIMO
                    FROM VEND V
                    WHERE 1=1
                      AND V.MODELO_DOC = '65'
                      AND V.CHAVE_ACESSO IS NOT NULL
                      AND COALESCE(V.C2_NFCE_TRANSMITIDO, 'N') = 'N'
                    GROUP BY V.NCAIXA
                    ORDER BY QTDPENDENTES DESC;
        """;

        return vSQL;
    }
}
