/*
 * Reads the current company's nickname, legal name, CNPJ and company code.
 */
namespace BrasaLia.Domain.Interfaces.Database.Repository
{
    public interface ICadEmpRepository
    {
        string ApelidoEmpresa();
        string RazaoSocialEmpresa();
        string CNPJEmpresa();
        int EmpCodEmpresa();
    }
}
