/*
 * Empty interface for node transactions; it declares no members.
 */
namespace ralveria
{
	public interface NodeTransaction
	{
	}
}
