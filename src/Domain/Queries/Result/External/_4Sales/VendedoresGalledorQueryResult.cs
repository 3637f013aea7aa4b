/*
 * Holds one seller row: the numeric VENCOD and the seller's name.
 */
namespace BrasaLia.Domain.Queries.Result.External._4Sales;

public class VendedoresGalledorQueryResult
{
    public int VENCOD;
    public string VENNOME;
}
