/*
 * Marks the outcome object that a command returns.
 */
namespace BrasaLia.Domain.Interfaces.Commands
{
    public interface ICommandResult
    {
    }
}
