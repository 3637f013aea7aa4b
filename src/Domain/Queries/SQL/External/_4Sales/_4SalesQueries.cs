/*
 * Builds the SQL for a partner export covering sellers, products, stock and customers, plus sales
 * and inbound movement over the last N days. Manufacturers flagged FAB_GALLEDOR = 'S' and products
 * flagged GERAR_DEMANDA = 'S' bound every product-based query. Customers come from CADCLI_DEMANDA
 * rows whose Y7_PARCEIRO matches the partner literal. Sales and inbound rows share one column
 * layout. The day count and the CFOP list are written into the SQL text rather than bound as
 * parameters.
 */
using System.Text.RegularExpressions;

namespace BrasaLia.Domain.Queries.SQL.External._4Sales;

internal class _4SalesQueries
{
    public static string VendedoresGalledor()
    {
        string vSQL = $@"SELECT
                      B7.VENCOD, 
                      B7.VENNOME
                    FROM VENFAB VF
                    JOIN CADFAB C1 ON VF.FABCOD = C1.FABCOD
                    JOIN CADVEN B7 ON VF.VENCOD = B7.VENCOD
                    WHERE C1.FAB_GALLEDOR = 'S'";

        return vSQL;
    }

    public static string ProdutoGalledor()
    {
        string vSQL = $@"SELECT
                          B8.PROORI,
                          B8.PRONOME
                        FROM CADPRO B8
                        JOIN CADFAB C1 ON C1.FABCOD = B8.PROFAB
                        WHERE C1.FAB_GALLEDOR = 'S'
                        AND   B8.GERAR_DEMANDA= 'S'";

        return vSQL;
    }

    public static string EstoqueGalledor()
    {
        // EMPNOME comes from a scalar subquery, so CADEMP must hold exactly one row or the query
        // raises an error.
        string vSQL = $@"SELECT
                      (SELECT EMPNOME FROM CADEMP) AS DISTRIBUIDOR,
                      B8.PROORI,
                      B8.PROATU,
                      CURRENT_DATE AS DATA
                    FROM CADPRO B8
                    JOIN CADFAB C1 ON C1.FABCOD = B8.PROFAB
                    WHERE C1.FAB_GALLEDOR = 'S'
                    AND  B8.GERAR_DEMANDA = 'S'";

        return vSQL;
    }

    public static string ClientesGalledor()
    {
        string vSQL = $@"SELECT
                      A5.CLICOD,
                      A5.CLICGC,
                      A5.CLINOME,
                      A5.CLIEND,
                      A5.CLINR,
                      A5.CLIBAIRRO,
                      CI.CIDNOME,
                      CI.UF,
                      A5.CLIMARCA,
                      CAST(NULL AS VARCHAR(20)) AS TIPO_ESTABELECIMENTO,
                      CAST(NULL AS VARCHAR(20)) AS CATEGORIA,
                      A5.CLICEP
                    FROM CADCLI_DEMANDA Y7
                    JOIN CADCLI A5 ON Y7.Y7_CLICOD = A5.CLICOD
                    JOIN CADCID CI ON CI.CIDCOD = A5.CIDCOD
                    WHERE Y7.Y7_PARCEIRO = 'GALLEDOR'";

        return vSQL;
    }

    /// <summary>
    /// The window is inclusive at both ends, so diasParaEnvio = 7 covers today and the seven days
    /// before it, eight dates in all. The seller comes through the PEDRES order, so an invoice with
    /// no matching order drops out. The two CFOP codes in NOT IN are excluded.
    /// </summary>
    public static string MovimentoDeVendasGalledor(int diasParaEnvio)
    {
        string vSQL = $@"SELECT
                      (SELECT EMPCGC FROM CADEMP) AS CNPJ,
                      (SELECT EMPNOME FROM CADEMP) AS DISTRIBUIDOR,
                      B5.VENCOD,
                      A3.CLICGC,
                      B8.PROORI,
                      A4.PROQTD,
                      A4.VL_TOTAL_ITEM,
                      A3.NOTADATA,
                      A3.A3_NNF,
                      A4.A4_CFOP_GOVERNO
                    FROM NOTAFI  A3
                    JOIN PEDRES  B5 ON B5.PEDNUM  = A3.PEDNUM
                    JOIN CADVEN  B7 ON B5.VENCOD = B7.VENCOD
                    JOIN NOTAPRO A4 ON A3.NOTANUM = A4.NOTANUM
                    JOIN CADPRO  B8 ON A4.PROCOD  = B8.PROCOD
                    JOIN CADFAB  C1 ON B8.PROFAB = C1.FABCOD
                    JOIN NATOPE  C4 ON C4.NATCOD = A4.NATOPE
                    WHERE A3.NOTADATA BETWEEN CURRENT_DATE - {diasParaEnvio} AND CURRENT_DATE
                    AND   C1.FAB_GALLEDOR = 'S'
                    AND   B8.GERAR_DEMANDA= 'S'
                    AND   A3.CHNFE IS NOT NULL
                    AND   C4.C4_CFOP_GOVERNO NOT IN (6152, 2949)";

        return vSQL;
    }

    public static string MovimentoDeEntradasGalledor(int diasParaEnvio, string listaCfopDevolucao)
    {
        // Null becomes empty text, and then everything except digits, commas, periods and spaces
        // is removed, so '2202, 1202;x' becomes '2202, 1202' before it is placed inside IN (). A
        // list left with no code becomes NULL, which matches no row.
        listaCfopDevolucao = Regex.Replace(listaCfopDevolucao ?? string.Empty, "[^0-9,. ]", string.Empty);
        if (string.IsNullOrWhiteSpace(listaCfopDevolucao)) listaCfopDevolucao = "NULL";

        // VENCOD is a constant 0 so the rows line up column for column with
        // MovimentoDeVendasGalledor. A null COMOBS is treated as 'BS' and so left out, because only
        // 'NF' passes. The list is compared with SC4.NATCOD.
        string vSQL = $@"SELECT
                        (SELECT EMPCGC  FROM CADEMP) AS CNPJ,
                        (SELECT EMPNOME FROM CADEMP) AS DISTRIBUIDOR,
                        0 AS VENCOD,
                        SA8.FORCGC,
                        SB8.PROORI,
                        SA7.CQTD,
                        SA7.A7_VL_CONTABIL,
                        SA6.COMDATA,
                        SA6.COMNOTA,
                        SC4.C4_CFOP_GOVERNO
                    FROM ESTRES SA6
                    JOIN ESTPRO SA7 ON SA7.CNUM   = SA6.COMNUM
                    JOIN CADPRO SB8 ON SA7.CPRO   = SB8.PROCOD
                    JOIN CADFAB SC1 ON SC1.FABCOD = SB8.PROFAB
                    JOIN NATOPE SC4 ON SC4.NATCOD = SA7.NATCOD
                    JOIN CADFOR SA8 ON SA8.FORCOD = SA6.COMFOR
                    WHERE SA6.COMDATA BETWEEN CURRENT_DATE - {diasParaEnvio} AND CURRENT_DATE
                      AND SC1.FAB_GALLEDOR      = 'S'
                      AND SB8.GERAR_DEMANDA   = 'S'
                      AND COALESCE(SA6.COMOBS, 'BS') = 'NF'
                      AND SC4.RELAT_COMPR_VEND = 'S'
                      -- Lista de CFOPs de devolução vinda do parâmetro (ex.: 2202, 1202, 1411, ...)
                      AND SC4.NATCOD IN ({listaCfopDevolucao})
                    ORDER BY
                        SA6.COMNOTA,
                        SA6.COMDATA;";

        return vSQL;
    }
}
