/*
 * Holds one customer row from the sales system: code, CNPJ, name, address parts, city, state,
 * brand, establishment type, category and postal code.
 */
namespace BrasaLia.Domain.Queries.Result.External._4Sales;

public class ClientesGalledorQueryResult
{
    public int CLICOD;
    public string CLICGC;
    public string CLINOME;
    public string CLIEND;
    public string CLINR;
    public string CLIBAIRRO;
    public string CIDNOME;
    public string UF;
    public string CLIMARCA;
    public string TIPO_ESTABELECIMENTO;
    public string CATEGORIA;
    public string CLICEP;
}
