/*
 * Kinds of operation: create, update or delete of an entity, or an action.
 */
namespace Talnerex.SEM.Synchronization.Operations
{
	public enum OperationType
	{
		Create,
		Update,
		Delete,
		Action
	}
}
