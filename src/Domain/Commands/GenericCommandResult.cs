/*
 * Carries the outcome of a command as an ICommandResult: a success flag, an optional message and
 * an optional data object. Each constructor fills more fields than the one before it, and fields
 * not passed keep their defaults, false or null.
 */
using BrasaLia.Domain.Interfaces.Commands;

namespace BrasaLia.Domain.Commands
{
    public class GenericCommandResult : ICommandResult
    {
        public GenericCommandResult()
        {
        }

        public GenericCommandResult(bool success)
        {
            Success = success;
        }

        public GenericCommandResult(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public GenericCommandResult(bool success, string message, object data)
        {
            Success = success;
            Message = message;
            Data = data;
        }

        public bool Success { get; set; }

        public string Message { get; set; }

        public object Data { get; set; }
    }
}
