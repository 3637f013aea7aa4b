/*
 * Reads system settings from PARAMETRO, where each value sits in M6_VALOR under a fixed M6_ID, and
 * writes one of them back. Yes/no flags fall back to 'N' and text settings to an empty string when
 * the stored value is null. A missing row returns no row at all, because COALESCE only acts on
 * rows that are found. The e-mail settings come back as one row of named columns. The last send
 * date is stored as day/month/year text and turned into a DATE when read.
 */
namespace BrasaLia.Domain.Queries.SQL.Parametro;

public class ParametroQueries
{
    /// <summary>
    /// Each column is its own scalar subquery, so the outer FROM only decides how many rows come
    /// back. GROUP BY 1 folds every PARAMETRO row with M6_M5_ID = 62 into one row, and if that
    /// group is empty the query returns nothing.
    /// </summary>
    public static string ConfiguracoesEmail()
    {
        string vSQL = @"
                SELECT
                    (SELECT m6.M6_VALOR FROM PARAMETRO m6 WHERE m6.M6_ID = 371) AS SERVIDOR,
                    (SELECT m6.M6_VALOR FROM PARAMETRO m6 WHERE m6.M6_ID = 372) AS PORTA,
                    (SELECT m6.M6_VALOR FROM PARAMETRO m6 WHERE m6.M6_ID = 373) AS USUARIO,
                    (SELECT m6.M6_VALOR FROM PARAMETRO m6 WHERE m6.M6_ID = 374) AS SENHA,
                    (SELECT m6.M6_VALOR FROM PARAMETRO m6 WHERE m6.M6_ID = 375) AS EMAIL,
                    (SELECT m6.M6_VALOR FROM PARAMETRO m6 WHERE m6.M6_ID = 389) AS AUTENTICACAO,
                    (SELECT m6.M6_VALOR FROM PARAMETRO m6 WHERE m6.M6_ID = 390) AS EMAILREDIRECIONAMENTO,
                    (SELECT m6.M6_VALOR FROM PARAMETRO m6 WHERE m6.M6_ID = 391) AS EMAILRECEPCAO
                FROM PARAMETRO
                WHERE M6_M5_ID = 62
                GROUP BY 1
                ";

        return vSQL;
    }

    public static string CaminhoPastaBoletos()
    {
        string vSQL = @"SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(255)), '') FROM PARAMETRO WHERE M6_ID = 398";

        return vSQL;
    }

    /// <summary>
    /// With the 'N' fallback, a null flag reads the same as an explicit 'N'; the cast gives every
    /// flag query the same VARCHAR(15) type.
    /// </summary>
    public static string PermiteAnaliseSaldoEstoquexLote()
    {
        string vSQL = @"SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(15)), 'N') FROM PARAMETRO WHERE M6_ID = 409;";

        return vSQL;
    }

    public static string PermiteReguaCobranca()
    {
        string vSQL = @"SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(15)), 'N') FROM PARAMETRO WHERE M6_ID = 392;";

        return vSQL;
    }

    /// <summary>
    /// Unlike the flag queries, this day count and the one in the next method return M6_VALOR as
    /// stored, so a null value reaches the caller as null.
    /// </summary>
    public static string DiasParaAvisoReguaCobrancaPreVencimento()
    {
        string vSQL = @"SELECT M6_VALOR FROM PARAMETRO WHERE M6_ID = 401;";

        return vSQL;
    }

    public static string DiasParaAvisoReguaCobrancaPosVencimento()
    {
        string vSQL = @"SELECT M6_VALOR FROM PARAMETRO WHERE M6_ID = 393;";

        return vSQL;
    }

    public static string EnviarAvisoReguaCobrancaNoVencimento()
    {
        string vSQL = @"SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(15)), 'N') FROM PARAMETRO WHERE M6_ID = 436;";

        return vSQL;
    }

    public static string PermiteEnviarAvisoReguaCobrancaSemBoletoAnexo()
    {
        string vSQL = @"SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(15)), 'N') FROM PARAMETRO WHERE M6_ID = 499;";

        return vSQL;
    }

    public static string PermiteIntegracao4SalesGalledor()
    {
        string vSQL = @"SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(15)), 'N') FROM PARAMETRO WHERE M6_ID = 460;";

        return vSQL;
    }

    public static string UsuarioIntegracao4SalesGalledor()
    {
        string vSQL = @"SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(255)), '') FROM PARAMETRO WHERE M6_ID = 461;";

        return vSQL;
    }

    public static string SenhaIntegracao4SalesGalledor()
    {
        string vSQL = @"SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(255)), '') FROM PARAMETRO WHERE M6_ID = 462;";

        return vSQL;
    }

    public static string CaminhoLogIntegracao4SalesGalledor()
    {
        string vSQL = @"SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(255)), '') FROM PARAMETRO WHERE M6_ID = 464;";

        return vSQL;
    }

    /// <summary>
    /// This setting and the environment type below fall back to 0 instead of text.
    /// </summary>
    public static string NumeroDeDiasParaEnvio4SalesGalledor()
    {
        string vSQL = @"SELECT COALESCE(M6_VALOR,0) FROM PARAMETRO WHERE M6_ID = 465;";

        return vSQL;
    }

    public static string TipoDeAmbienteIntegracao4SalesGalledor()
    {
        string vSQL = @"SELECT COALESCE(M6_VALOR,0) FROM PARAMETRO WHERE M6_ID = 498;";

        return vSQL;
    }

    /// <summary>
    /// Returns the list text as stored; nothing here splits or checks it.
    /// </summary>
    public static string CfopsDevolucaoTerceirosIntegracao4SalesGalledor()
    {
        string vSQL = """
        SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(255)), '') 
               FROM PARAMETRO 
              WHERE M6_ID = 505;
        """;

        return vSQL;
    }

    public static string PermiteIntegracaoGoFind()
    {
        string vSQL = """
        SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(15)), 'N')
               FROM PARAMETRO
              WHERE M6_ID = 324;
        """;

        return vSQL;
    }

    public static string APIKeyIntegracaoGoFind()
    {
        string vSQL = """
        SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(255)), '')
               FROM PARAMETRO
              WHERE M6_ID = 322;
        """;

        return vSQL;
    }

    public static string CaminhoLogIntegracaoGoFind()
    {
        string vSQL = """
        SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(255)), '')
               FROM PARAMETRO
              WHERE M6_ID = 326;
        """;

        return vSQL;
    }

    /// <summary>
    /// NULLIF over TRIM makes blank text act like null, so the fallback applies. Characters 7 to
    /// 10, 4 to 5 and 1 to 2 of a dd/mm/yyyy value are joined as yyyy-mm-dd before the cast. Text
    /// in any other layout is cut at the wrong places.
    /// </summary>
    public static string DataUltimoEnvioIntegracaoGoFind()
    {
        string vSQL = """
            SELECT
              CAST(
                SUBSTRING(COALESCE(NULLIF(TRIM(M6_VALOR), ''), '01/01/2000') FROM 7 FOR 4) || '-' ||
                SUBSTRING(COALESCE(NULLIF(TRIM(M6_VALOR), ''), '01/01/2000') FROM 4 FOR 2) || '-' ||
                SUBSTRING(COALESCE(NULLIF(TRIM(M6_VALOR), ''), '01/01/2000') FROM 1 FOR 2)
                AS DATE
              ) AS DATA_ULT_ENVIO
            FROM PARAMETRO
            WHERE M6_ID = 325;
        """;

        return vSQL;
    }

    public static string AtualizaDataUltimoEnvioIntegracaoGoFind()
    {
        return "UPDATE PARAMETRO SET M6_VALOR = @DataUltimoEnvio WHERE M6_ID = 325";
    }

    public static string FabricantesParaEnvioIntegracaoGoFind()
    {
        string vSQL = """
        SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(255)), '')
               FROM PARAMETRO
              WHERE M6_ID = 323;
        """;

        return vSQL;
    }

    public static string PermiteEnvioValoresReferenteItemNotaFiscalGoFind()
    {
        string vSQL = """
        SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(15)), 'N')
               FROM PARAMETRO
              WHERE M6_ID = 476;
        """;

        return vSQL;
    }

    public static string PermiteEnvioDeDadosDePessoaFisicaParaEnvioIntegracaoGoFind()
    {
        string vSQL = """
        SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(15)), 'N')
               FROM PARAMETRO
              WHERE M6_ID = 497;
        """;

        return vSQL;
    }

    public static string PermiteEnvioIdNFeParaGoFind()
    {
        string vSQL = """
        SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(15)), 'N')
               FROM PARAMETRO
              WHERE M6_ID = 501;
        """;

        return vSQL;
    }

    public static string PermiteEnvioReposicaoEstoqueGoFind()
    {
        string vSQL = """
        SELECT COALESCE(CAST(M6_VALOR AS VARCHAR(15)), 'N')
               FROM PARAMETRO
              WHERE M6_ID = 504;
        """;

        return vSQL;
    }
}
