/*
 * Runs its child jobs one after another for the current user, each awaited before the next starts,
 * but only when the user holds one of the listed roles and the optional predicate accepts the
 * user's profile.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.Users;

namespace Talnerex.SEM.Synchronization.Jobs
{
	public sealed class Batch : Job
	{
		#region Fields
		private readonly IList<IJob> jobs = new List<IJob>();
		#endregion

		#region Properties
		public IList<IJob> Jobs
		{
			get
			{
				return this.jobs;
			}
		}

		public string[] Roles { get; set; }

		public Func<UserProfile, bool> FeatureToggle { get; set; }
		#endregion

		#region Methods
		protected override async Task OnExecuteAsync(ISynchronizationContext context)
		{
			var userDetails = context.GetCurrentUser();
			if (userDetails == null)
			{
				throw new InvalidOperationException();
			}

			// A null Roles array skips this check, while an empty array leaves hasRole false and
			// returns without running any job.
			if (this.Roles != null)
			{
				var hasRole = false;

				foreach (var role in this.Roles)
				{
					hasRole = userDetails.HasRole(role);
					if (hasRole)
					{
						break;
					}
				}

				if (!hasRole)
				{
					return;
				}
			}

			if (this.FeatureToggle != null && !this.FeatureToggle(userDetails.Profile))
			{
				return;
			}

			foreach (var job in this.jobs)
			{
				await job.ExecuteAsync(context);
			}
		}
		#endregion
	}
}
