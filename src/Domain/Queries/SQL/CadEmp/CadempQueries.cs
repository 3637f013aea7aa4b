/*
 * Each method returns a one-column select of a single company field over every CADEMP row, so one
 * value comes back per company row.
 */
namespace BrasaLia.Domain.Queries.SQL.CadEmp;

public class CadempQueries
{
    public static string ApelidoEmpresa()
    {
        string vSQL = @"SELECT E4_BI_APELIDO_EMPRESA FROM CADEMP";

        return vSQL;
    }

    public static string RazaoSocialEmpresa()
    {
        string vSQL = @"SELECT EMPNOME FROM CADEMP";

        return vSQL;
    }

    public static string CNPJEmpresa()
    {
        string vSQL = @"SELECT EMPCGC FROM CADEMP";

        return vSQL;
    }

    public static string EmpCodEmpresa()
    {
        string vSQL = @"SELECT EMPCOD FROM CADEMP";

        return vSQL;
    }
}
