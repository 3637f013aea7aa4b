/*
 * Marks a property that GenerateFieldsEntity leaves out of generated INSERT and UPDATE statements.
 */
namespace BrasaLia.Domain.Attributes
{
	public class IgnoreCreateOrUpdate : Attribute
	{
		public IgnoreCreateOrUpdate() { }
	}
}
