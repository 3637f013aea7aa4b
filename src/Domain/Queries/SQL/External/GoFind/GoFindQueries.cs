/*
 * Builds the SQL that gathers invoice headers, their items and positive stock for a chosen set of
 * manufacturers, for a partner export. Header and item queries are put together with
 * StringBuilder, so settings flags can add a filter or swap value columns before the text is
 * returned. Every query binds the manufacturer list as @Fabricantes. The item query's
 * @NumeroNotaFiscal matches the NOTANUM column that the header query returns. Company data comes
 * from a join to CADEMP that has no condition.
 */
using System.Text;

namespace BrasaLia.Domain.Queries.SQL.External.GoFind;

public static class GoFindQueries
{
    /// <summary>
    /// Returns one row per invoice that has at least one item from the listed manufacturers; the
    /// item joins repeat each header once per item, and DISTINCT folds those copies back into one.
    /// </summary>
    public static string MovimentoDeNotasFiscaisParaEnvioGoFind(bool permiteEnvioDeDadosDePessoaFisicaParaEnvioIntegracaoGoFind)
    {
        var vSQL = new StringBuilder();

        vSQL.AppendLine("SELECT DISTINCT");
        vSQL.AppendLine("  A3.NOTANUM,");
        vSQL.AppendLine("  A3.NOTANUM_DISPLAY AS ID,");
        vSQL.AppendLine("  A3.NOTADATA        AS IDE_DHEMI,");
        vSQL.AppendLine("  A3.NOTADATA        AS IDE_DHSAIENT,");
        vSQL.AppendLine("  A3.NOTANUM_DISPLAY AS IDE_NNF,");
        vSQL.AppendLine("  A3.B_SERIE         AS IDE_SERIE,");
        vSQL.AppendLine("  A3.CHNFE           AS IDE_CHNFE,");
        vSQL.AppendLine("  E4.EMPCGC          AS EMIT_CNPJ,");
        vSQL.AppendLine("  E4.EMPCEP          AS EMIT_CEP,");
        // Phone columns take NUMERO from SP_NUMEROS applied to the raw phone text.
        vSQL.AppendLine("  (SELECT NUMERO FROM SP_NUMEROS(E4.EMPFONE)) AS EMIT_FONE,");
        vSQL.AppendLine("  E4.EMPENDNR        AS EMIT_NRO,");
        vSQL.AppendLine("  E4.EMPUF           AS EMIT_UF,");
        vSQL.AppendLine("  E4.EMPBAIRRO       AS EMIT_XBAIRRO,");
        vSQL.AppendLine("  E4.EMPENDCOMPL     AS EMIT_XCPL,");
        vSQL.AppendLine("  E4.EMPEND          AS EMIT_XLGR,");
        vSQL.AppendLine("  CE4.CIDNOME        AS EMIT_XMUN,");
        vSQL.AppendLine("  CAST('BR' AS VARCHAR(2)) AS EMIT_XPAIS,");
        vSQL.AppendLine("  E4.EMPIE           AS EMIT_IE,");
        vSQL.AppendLine("  E4.EMPNOME         AS EMIT_XNOME,");
        vSQL.AppendLine("  E4.NOMEABREVIADO   AS EMIT_XFANT,");
        vSQL.AppendLine("  A3.CLICGC          AS DEST_CNPJ_CPF,");
        vSQL.AppendLine("  CAST('' AS VARCHAR(20)) AS DEST_RUC,");
        vSQL.AppendLine("  A5.CLIEMAILNFE     AS DEST_EMAIL,");
        vSQL.AppendLine("  A3.CLICEP          AS DEST_CEP,");
        vSQL.AppendLine("  (SELECT NUMERO FROM SP_NUMEROS(A3.CLIFONE)) AS DEST_FONE,");
        vSQL.AppendLine("  A3.CLINR           AS DEST_NRO,");
        vSQL.AppendLine("  A3.CLIUF           AS DEST_UF,");
        vSQL.AppendLine("  A3.CLIBAIRRO       AS DEST_XBAIRRO,");
        vSQL.AppendLine("  A3.CLICOMPL        AS DEST_XCPL,");
        vSQL.AppendLine("  A3.CLIEND          AS DEST_XLGR,");
        vSQL.AppendLine("  A3.CLICID          AS DEST_XMUN,");
        vSQL.AppendLine("  CAST('BR' AS VARCHAR(2)) AS DEST_XPAIS,");
        vSQL.AppendLine("  A3.CLIINS          AS DEST_IE,");
        vSQL.AppendLine("  A3.CLINOME         AS DEST_XNOME,");
        vSQL.AppendLine("  A5.CLIMARCA        AS DEST_XFANT");
        vSQL.AppendLine("FROM NOTAFI  A3");
        // With no join condition, every invoice row is paired with each CADEMP row, so more than
        // one company row gives one row per differing company.
        vSQL.AppendLine("JOIN CADEMP  E4  ON 1=1");
        vSQL.AppendLine("JOIN CADCID  CE4 ON CE4.CIDCOD = E4.CIDCOD");
        vSQL.AppendLine("JOIN CADCLI  A5  ON A3.CLICOD  = A5.CLICOD");
        vSQL.AppendLine("JOIN NOTAPRO A4  ON A3.NOTANUM = A4.NOTANUM");
        vSQL.AppendLine("JOIN CADPRO  B8  ON A4.PROCOD  = B8.PROCOD");

        // The window runs from @DataInicio through yesterday, so invoices dated today wait for a
        // later run.
        vSQL.AppendLine("WHERE A3.NOTADATA BETWEEN @DataInicio AND CURRENT_DATE - 1");

        // When personal data may not be sent, only customer documents longer than 11 characters
        // stay, which leaves out 11-digit CPF numbers.
        if (!permiteEnvioDeDadosDePessoaFisicaParaEnvioIntegracaoGoFind)
        {
            vSQL.AppendLine("  AND CHAR_LENGTH(A3.CLICGC) > 11 -- SOMENTE PARA CNPJ");
        }

        vSQL.AppendLine("  AND A3.NOTANUM NOT LIKE 'P%'");
        vSQL.AppendLine("  AND A3.CHNFE IS NOT NULL");
        // Dapper expands a list bound to @Fabricantes into the IN list.
        vSQL.AppendLine("  AND B8.PROFAB IN @Fabricantes");
        vSQL.AppendLine("ORDER BY A3.NOTANUM;");

        return vSQL.ToString();
    }

    /// <summary>
    /// Items are matched by invoice number and the same manufacturer filter, and returned in item
    /// order.
    /// </summary>
    public static string ProdutosNotaFiscalParaEnvioGoFind(bool permiteEnvioValoresReferenteItemNotaFiscalGoFind)
    {
        var vSQL = new StringBuilder();

        vSQL.AppendLine("SELECT");
        vSQL.AppendLine("   A.NOTASEQ      AS NITEM,");
        vSQL.AppendLine("   B.PROORI       AS CEAN,");
        vSQL.AppendLine("   B.PROORI       AS CEANTRIB,");
        vSQL.AppendLine("   A.NATOPE       AS CFOP,");
        vSQL.AppendLine("   A.PROREF       AS CPROD,");
        vSQL.AppendLine("   A.PROCLASS     AS NCM,");
        vSQL.AppendLine("   A.PROQTD       AS QCOM,");
        vSQL.AppendLine("   A.PROQTD       AS QTRIB,");
        vSQL.AppendLine("   A.PROUNID      AS UCOM,");
        vSQL.AppendLine("   A.PROUNID      AS UTRIB,");
        // When values may not be sent, the three value columns become nulls cast to NUMERIC(15,4),
        // so the result keeps the same columns and types either way.
        vSQL.AppendLine(permiteEnvioValoresReferenteItemNotaFiscalGoFind ? "   A.PROVALOR     AS VUNCOM," : "   CAST(NULL AS NUMERIC(15,4)) AS VUNCOM,");
        vSQL.AppendLine(permiteEnvioValoresReferenteItemNotaFiscalGoFind ? "   A.PROVALOR     AS VUNTRIB," : "   CAST(NULL AS NUMERIC(15,4)) AS VUNTRIB,");
        vSQL.AppendLine(permiteEnvioValoresReferenteItemNotaFiscalGoFind ? "   A.VL_TOTAL_ITEM AS VPROD," : "   CAST(NULL AS NUMERIC(15,4)) AS VPROD,");
        vSQL.AppendLine("   A.PRONOME      AS XPROD");

        vSQL.AppendLine("FROM NOTAPRO A");
        vSQL.AppendLine("JOIN CADPRO B ON B.PROCOD = A.PROCOD");
        vSQL.AppendLine("WHERE A.NOTANUM = @NumeroNotaFiscal");
        vSQL.AppendLine("  AND B.PROFAB IN @Fabricantes");
        vSQL.AppendLine("ORDER BY A.NOTASEQ;");

        return vSQL.ToString();
    }

    /// <summary>
    /// Lists every product with positive current stock from the listed manufacturers, each row
    /// carrying the company CNPJ from the unconditioned CADEMP join.
    /// </summary>
    public static string ReposicaoEstoqueParaEnvioGoFind()
    {
        string vSQL = $@"
                SELECT
                      B8.PROORI   AS CEAN,
                      B8.PRONOME  AS DESCPROD,
                      E4.EMPCGC   AS EMIT_CNPJ,
                      B8.PROATU  AS QTD
                FROM CADPRO B8
                JOIN CADEMP E4 ON 1 = 1
                WHERE B8.PROATU > 0
                  AND B8.PROFAB IN @Fabricantes
            ";

        return vSQL;
    }
}
