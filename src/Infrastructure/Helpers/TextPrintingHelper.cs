/*
 * Writes the tool's console output: a two-colour startup banner with the version, titled status,
 * warning and help messages, and a success or failure closing line. Each method starts by
 * resetting the console colour, then writes the label in one colour and the text in white.
 */
namespace BrasaLia.Infrastructure.Helpers;

public class TextPrintingHelper
{
    /// <summary>
    /// The first three banner lines are green and the last two blue; the colour is reset after the
    /// version is written.
    /// </summary>
    public static void Inicio(string versao)
    {
        Console.ResetColor();

        Console.ForegroundColor = ConsoleColor.Green;
        Console.Write("   ___   _   _  ____  ___  ____  _____\n");
        Console.Write("  / _ \\ | \\ | |/ ___||_ _|/ ___||_   _|\n");
        Console.Write(" | | | ||  \\| |\\___ \\ | | \\___ \\  | |  \n");
        Console.ForegroundColor = ConsoleColor.Blue;
        Console.Write(" | |_| || |\\  | ___) || |  ___) | | |  \n");
        Console.Write("  \\___/ |_| \\_||____/|___||____/  |_|  \n");

        Console.ResetColor();
        Console.ForegroundColor = ConsoleColor.Blue;
        Console.WriteLine("");
        Console.WriteLine("");
        Console.Write("Sistema console: ");
        Console.ForegroundColor = ConsoleColor.White;
        Console.Write("BrasaLia");
        Console.WriteLine("");
        Console.WriteLine("");
        Console.ResetColor();
        Console.ForegroundColor = ConsoleColor.Blue;
        Console.Write("Versão: ");
        Console.ForegroundColor = ConsoleColor.White;
        Console.Write($"{versao}");
        Console.ResetColor();
        Console.WriteLine("");

    }

    /// <summary>
    /// The title is red when isSuccess is false and blue otherwise. The message ends with a newline,
    /// and the console colour stays white after return.
    /// </summary>
    public static void SimplesMensagem(string titulo, string mensagem, bool isSuccess = true)
    {
        Console.ResetColor();
        Console.WriteLine();

        if (!isSuccess)
        {
            Console.ForegroundColor = ConsoleColor.Red;
        }
        else
        {
            Console.ForegroundColor = ConsoleColor.Blue;
        }

        Console.Write($"{titulo}: ");
        Console.ResetColor();
        Console.ForegroundColor = ConsoleColor.White;
        Console.Write(mensagem);
        Console.WriteLine("");
    }
    

    /// <summary>
    /// No newline is written after the message, so the next output continues on the same line,
    /// still in white.
    /// </summary>
    public static void SimplesMensagemAtencao(string titulo, string mensagem)
    {
        Console.ResetColor();
        Console.WriteLine();
        Console.ForegroundColor = ConsoleColor.DarkYellow;

        Console.Write($"{titulo}: ");
        Console.ResetColor();
        Console.ForegroundColor = ConsoleColor.White;
        Console.Write(mensagem);
    }

    /// <summary>
    /// Writes the fixed label and the title on one line, then the message after a blank line,
    /// followed by one more blank line.
    /// </summary>
    public static void SimplesMensagemHelp(string titulo, string mensagem)
    {
        Console.ResetColor();
        Console.WriteLine();
        Console.ForegroundColor = ConsoleColor.DarkYellow;
        Console.Write("Atenção: ");
        Console.ForegroundColor = ConsoleColor.White;
        Console.Write(titulo);
        Console.ResetColor();
        Console.ForegroundColor = ConsoleColor.White;
        Console.WriteLine("");
        Console.WriteLine("");
        Console.WriteLine(mensagem);
        Console.WriteLine("");
    }

    /// <summary>
    /// A green success line or a red error line, followed by the fixed closing line in white.
    /// </summary>
    public static void Encerramento(bool sucesso = true)
    {
        Console.ResetColor();
        Console.WriteLine("");

        if (sucesso)
        {
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine($"Processo finalizado com sucesso.");
        }
        else
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine($"Identificamos alguns erros durante a execução do processo.");
        }

        Console.ResetColor();
        Console.ForegroundColor = ConsoleColor.White;
        Console.WriteLine($"Dravavan Tecnologia   -   Simplificando Processos");
    }
}
