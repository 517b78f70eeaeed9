namespace Talnerex.SEM.Synchronization.Jobs
{
    using System;
    using System.Threading.Tasks;
    using Talnerex.SEM.Synchronization.Users;

    /// <summary>
    /// Provides a mechanism for defining tasks that are executed in the background
    /// for synchronizing data.
    /// </summary>
    public abstract class Job : IJob
    {
        /// <inheritdoc/>
        public Task<bool> Prerequisite { get; set; }

        /// <inheritdoc/>
        public SynchronizationType? RequiredSynchronizationType { get; set; }

        /// <inheritdoc/>
        public async Task ExecuteAsync(ISynchronizationContext context)
        {
            // validate
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // Only the platform and its database connection are checked here; the subclasses
            // depend on both.
            if (context.Platform == null || context.Platform.DatabaseConnection == null)
            {
                throw new InvalidOperationException();
            }

            // should execute this job?
            if (this.RequiredSynchronizationType != null)
            {
                // A user or profile is needed only when the job is limited to one synchronization
                // type; without it, running the job or skipping it cannot be decided, so this
                // throws.
                var user = context.GetCurrentUser();

                if (user == null || user.Profile == null)
                {
                    throw new InvalidOperationException();
                }

                // A profile with another synchronization type skips the job quietly; it is not
                // treated as an error.
                if (this.RequiredSynchronizationType.Value != user.Profile.SynchronizationType)
                {
                    return;
                }
            }

            // The prerequisite is a task that has already been created, so it is awaited rather
            // than started here. A false result skips the job.
            if (this.Prerequisite != null && !await this.Prerequisite)
            {
                return;
            }

            // execute
            await this.OnExecuteAsync(context);
        }

        /// <summary>
        /// Executes the job.
        /// </summary>
        /// <param name="context">The execution context.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        protected abstract Task OnExecuteAsync(ISynchronizationContext context);
    }
}
