/*
 * Marks a property that GenerateFieldsEntity leaves out of generated INSERT and UPDATE statements.
 */
namespace BrasaLia.Domain.Atributes
{
	public class IgnoreCreateOrUpdate : Attribute
	{
		public IgnoreCreateOrUpdate() { }
	}
}
