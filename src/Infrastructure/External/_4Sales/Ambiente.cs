/*
 * Environment codes for 4Sales; the values start at 1, so default(Ambiente), which is 0, matches
 * no member.
 */
namespace BrasaLia.Infrastructure.External._4Sales
{
    public enum Ambiente
    {
        Homologacao = 1,
        Producao = 2
    }
}
