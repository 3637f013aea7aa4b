/*
 * Maps a counter row keyed by table and field name. Valor holds the current number, and
 * IncrementaValor advances it in memory and returns the new value.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BrasaLia.Domain.Entities
{
    public class Controle
    {
        [Column("CONTABELA")]
        public string Tabela { get; private set; }
        [Column("CONCAMPO")]
        public string Campo { get; private set; }
        [Column("CONVALOR")]
        public int Valor { get; private set; }
        [Column("CONMAXVALOR")]
        public int ValorMaximo { get; private set; }

        protected Controle()
        {
        }
        /// <summary>
        /// A new counter starts with Valor 1 and ValorMaximo 0.
        /// </summary>
        public Controle(string tabela, string campo)
        {
            Tabela = tabela;
            Campo = campo;
            Valor = 1;
            ValorMaximo = 0;
        }


        public int IncrementaValor()
        {
            Valor = Valor + 1;
            return Valor;
        }

    }
}
