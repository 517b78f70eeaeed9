/*
 * Uploads queued local changes to the CRM. Statuses are reset first, then operations are dequeued
 * one at a time and sent as create, update, delete or action requests. A success deletes the
 * operation, and a failure is recorded on it through FailOperationAsync before the loop moves on.
 * When silent duplicate handling is on, a duplicate error deletes the operation instead if its
 * recorded exception type is a network error or its content is a sync error or sync log. Any
 * failures still listed are thrown together as one AggregateException once DequeueAsync returns
 * null.
 */
using Talnerex.SEM.Synchronization.Exceptions;
using Talnerex.SEM.Synchronization.OData;
using Talnerex.SEM.Synchronization.Operations;
using Talnerex.SEM.Synchronization.Resources;
using Talnerex.SEM.Synchronization.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Talnerex.SEM.Synchronization.Jobs
{
    public sealed partial class UpdateJob : Job
    {
        #region Overriden methods
        protected override async Task OnExecuteAsync(ISynchronizationContext context)
        {
            await context.OperationQueue.ResetOperationStatussesAsync();

            IList<Exception> exceptions = new List<Exception>();
            // Each pass handles one operation whatever the outcome, so one failure never stops the
            // rest of the queue.
            for (Operation operation = await context.OperationQueue.DequeueAsync(); operation != null; operation = await context.OperationQueue.DequeueAsync())
            {
                bool operationSucceeded = false;
                try
                {
                    await ProcessOperation(context, operation);
                    operationSucceeded = true;
                }
                catch (Exception exception)
                {
                    // Attaching the operation lets whoever catches the aggregate see which queued
                    // change each CRM error belongs to.
                    if (exception is CrmException)
                    {
                        ((CrmException)exception).FailedOperation = operation;
                    }

                    context.Platform.Logger.WriteError(exception);
                    exceptions.Add(exception);
                    operationSucceeded = false;
                }

                if (operationSucceeded)
                {
                    await context.OperationQueue.DeleteOperationAsync(operation);
                }
                else
                {
                    // This is the exception just added in the catch block, because every failure
                    // appends one before reaching here.
                    Exception lastException = exceptions.LastOrDefault();

                    if (context.SilentDuplicateExceptionHandling && lastException is CrmDuplicateException)
                    {
                        // The earlier attempt failed with a network error, so a duplicate now is
                        // taken to mean that attempt reached the server. The operation is removed,
                        // and its error is dropped from the aggregate.
                        if (operation.ExceptionType == typeof(NetworkException).ToString())
                        {
                            context.Platform.Logger.WriteInformation("Removing operation based on CRMDuplicate exception combined with previous NetworkException {0} {1}", lastException.Message, lastException.StackTrace);
                            context.Platform.Logger.WriteInformation("Operation content {0}", operation.Content);
                            await context.OperationQueue.DeleteOperationAsync(operation);
                            exceptions.Remove(lastException);
                        }
                        else if (operation.ContentType == typeof(SyncError).ToString() || operation.ContentType == typeof(SyncLog).ToString())
                        {
                            await context.OperationQueue.DeleteOperationAsync(operation);
                            exceptions.Remove(lastException);
                        }
                        else
                        {
                            // Any other duplicate is failed like a normal error.
                            await context.OperationQueue.FailOperationAsync(operation, lastException);
                        }
                    }
                    else
                    {
                        await context.OperationQueue.FailOperationAsync(operation, lastException);
                    }
                }
            }

            // Example: with three operations where only the second fails with a non-duplicate
            // error, the first and third are deleted and the second is failed. An
            // AggregateException holding that single error is then thrown.
            if (exceptions.Any())
            {
                throw new AggregateException(exceptions.ToArray());
            }
        }
        #endregion

        /// <summary>
        /// Dispatches on the operation type. Create and update send nothing when Entity is null,
        /// and an unlisted type does nothing. Both of these return normally, so the operation
        /// counts as a success and is deleted.
        /// </summary>
        private async Task ProcessOperation(ISynchronizationContext context, Operation operation)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (operation == null)
            {
                throw new ArgumentNullException("operation");
            }

            switch (operation.Type)
            {
                case OperationType.Create:
                    if (operation.Entity != null)
                    {
                        context.Platform.Logger.WriteInformation(Messages.CreatingRecord, operation.Entity.GetType().Name);
                        await ExecuteCreateAsync(operation, context);
                        context.Platform.Logger.WriteInformation(Messages.CreatedRecord, operation.Entity.GetType().Name);
                    }
                    break;
                case OperationType.Update:
                    if (operation.Entity != null)
                    {
                        context.Platform.Logger.WriteInformation(Messages.UpdatingRecord, operation.Entity.GetType().Name);
                        await ExecuteUpdateAsync(operation, context);
                        context.Platform.Logger.WriteInformation(Messages.UpdatedRecord, operation.Entity.GetType().Name);
                    }
                    break;
                case OperationType.Delete:
                    context.Platform.Logger.WriteInformation(Messages.DeletingRecord);
                    await ExecuteDeleteAsync(operation, context);
                    context.Platform.Logger.WriteInformation(Messages.DeletedRecord);
                    break;
                case OperationType.Action:
                    await ExecuteActionAsync(operation, context);
                    break;
            }
        }

        /// <summary>
        /// Each Execute method wraps the entity in the matching OData message and awaits the
        /// client, and request errors propagate to the loop's catch.
        /// </summary>
        private async Task ExecuteCreateAsync(Operation operation, ISynchronizationContext context)
        {
            ODataCreateEntity query = new ODataCreateEntity(operation.Entity);

            await context.ODataClient.ExecuteAsync(query);
        }

        private async Task ExecuteUpdateAsync(Operation operation, ISynchronizationContext context)
        {
            ODataUpdateEntity query = new ODataUpdateEntity(operation.Entity);

            await context.ODataClient.ExecuteAsync(query);
        }

        private async Task ExecuteDeleteAsync(Operation operation, ISynchronizationContext context)
        {
            ODataDeleteEntity query = new ODataDeleteEntity(operation.Entity);
            await context.ODataClient.ExecuteAsync(query);
        }
    }
}
