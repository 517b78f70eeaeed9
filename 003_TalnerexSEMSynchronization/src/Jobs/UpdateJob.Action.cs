using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.OData;
using Talnerex.SEM.Synchronization.Operations;

namespace Talnerex.SEM.Synchronization.Jobs
{
    public sealed partial class UpdateJob
    {
        /// <summary>
        /// An action is posted like a create: the mapping of its type names the action as its
        /// Collection, and the mapped properties are its parameters.
        /// </summary>
        private async Task ExecuteActionAsync(Operation operation, ISynchronizationContext context)
        {
            ODataCreateEntity query = new ODataCreateEntity(operation.Entity);

            await context.ODataClient.ExecuteAsync(query);
        }
    }
}
