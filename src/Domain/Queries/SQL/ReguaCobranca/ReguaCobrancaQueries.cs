/*
 * Builds the SQL for the payment reminder schedule kept in REGUACOBRANCA. Unpaid invoices with a
 * digitable line that fall due a set number of days from today, and have no schedule row yet for a
 * send type, are found first. Pending rows are then read with invoice, customer and NFe data for
 * sending. Rows whose invoice was paid in the meantime can be listed, and rows of a given status
 * are purged after three months.
 */
namespace BrasaLia.Domain.Queries.SQL.ReguaCobranca;

public class ReguaCobrancaQueries
{
    public static string DuplicatasPendentesAcompanhamento()
    {
        const string vSQL = $$"""
                    SELECT
                         DUPRID
                    FROM DUPREC E9
                    LEFT JOIN REGUACOBRANCA FD ON FD.FD_DUPRID = E9.DUPRID
                    WHERE 1=1
                    AND E9.DUPRPAG IS NULL
                    AND E9.DUPRVENC = DATEADD(DAY, @Dias, CURRENT_DATE)
                    AND E9.E9_LINHA_DIGITAVEL IS NOT NULL
                    AND NOT EXISTS (
                        SELECT 1
                        FROM REGUACOBRANCA FD
                        WHERE FD.FD_DUPRID = E9.DUPRID
                          AND FD.FD_TIPO_DE_ENVIO = @TipoDeEnvio
                    )
        """;

        return vSQL;
    }

    /// <summary>
    /// A row stays eligible until FD_DATA_ENVIO is set or its attempts pass 3; the NFe is matched
    /// on the first six characters of DUPRNUM, and the LEFT JOIN leaves the NFe columns null when
    /// none matches.
    /// </summary>
    public static string RetornaRegistrosPendentesEnvioDeAviso()
    {
        const string vSQL = $$"""
                    SELECT
                      FD.FD_ID AS REGUA_COBRANCA_ID,
                      E9.DUPRID AS DUPREC_ID,
                      A5.CLICOD AS CODIGO_CLIENTE,
                      A5.CLINOME AS RAZAO_SOCIAL_CLIENTE,
                      A5.CLIEMAILFINANCEIRO AS EMAIL_FINANCEIRO,
                      E9.DUPREMI AS DATA_EMISSAO_DUPLICATA,
                      E9.DUPRVENC AS DATA_VENCIMENTO_DUPLICATA,
                      E9.DUPRNUM_DISPLAY AS NUMERO_DUPLICATA,
                      E9.DUPRVAL AS VALOR_DUPLICATA,
                      A3.NOTANUM AS NUMERO_NFE,
                      A3.NOTADATA AS DATA_EMISSAO_NFE,
                      A3.CHNFE
                    FROM REGUACOBRANCA FD
                    JOIN DUPREC E9 ON E9.DUPRID = FD.FD_DUPRID
                    JOIN CADCLI A5 ON A5.CLICOD = E9.CLICOD
                    LEFT JOIN NOTAFI A3 ON A3.NOTANUM = SUBSTRING(E9.DUPRNUM FROM 1 FOR 6)
                    WHERE 1=1
                    AND E9.DUPRPAG IS NULL
                    AND FD.FD_TIPO_DE_ENVIO = @TipoDeEnvio
                    AND FD.FD_STATUS = @Status
                    AND FD.FD_QTD_DE_TENTATIVAS <= 3
                    AND FD_DATA_ENVIO IS NULL
        """;

        return vSQL;
    }

    public static string GetPorId()
    {
        const string vSQL = $$"""SELECT * FROM REGUACOBRANCA WHERE FD_ID = @Id""";

        return vSQL;
    }

    /// <summary>
    /// Uses the same joins but keeps invoices that now have a payment date, across every send type.
    /// </summary>
    public static string RetornaRegistrosPagos()
    {
        const string vSQL = $$"""
                    SELECT
                      FD.*
                    FROM REGUACOBRANCA FD
                    JOIN DUPREC E9 ON E9.DUPRID = FD.FD_DUPRID
                    JOIN CADCLI A5 ON A5.CLICOD = E9.CLICOD
                    LEFT JOIN NOTAFI A3 ON A3.NOTANUM = SUBSTRING(E9.DUPRNUM FROM 1 FOR 6)
                    WHERE 1=1
                    AND E9.DUPRPAG IS NOT NULL
                    AND FD.FD_STATUS = @Status
                    AND FD.FD_QTD_DE_TENTATIVAS <= 3
                    AND FD_DATA_ENVIO IS NULL
        """;

        return vSQL;
    }

    public static string RemovendoRegistrosAntigos()
    {
        const string vSQL = $$"""
                     DELETE FROM REGUACOBRANCA
                     WHERE 1=1
                     AND FD_DATA_INCLUSAO < DATEADD(-3 MONTH TO CURRENT_DATE)
                     AND FD_STATUS = @Status
        """;

        return vSQL;
    }
}
