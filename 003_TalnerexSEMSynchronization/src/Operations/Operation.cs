using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;

namespace Talnerex.SEM.Synchronization.Operations
{
	/// <summary>
	/// A queued change, stored in the table Operation. Content holds the whole object as plain
	/// JSON, ContentType its full type name; Entity is the object itself and is not a column.
	/// </summary>
	[Table("Operation")]
	public class Operation
	{
		#region Constructors
		public Operation()
		{
		}

		/// <summary>
		/// Content that is not an IEntity (an action) gets Guid.Empty as ContentId.
		/// </summary>
		public Operation(object content, OperationType type)
		{
			this.Id = Guid.NewGuid();
			this.Type = type;
			this.Entity = content;
			this.ContentType = content.GetType().FullName;
			this.ContentId = content is IEntity entity ? entity.Id : Guid.Empty;
			this.Content = JsonConvert.SerializeObject(content);
		}
		#endregion

		#region Properties
		[PrimaryKey]
		public Guid Id { get; set; }

		public OperationType Type { get; set; }

		public OperationStatus Status { get; set; }

		public string ContentType { get; set; }

		public Guid ContentId { get; set; }

		public string Content { get; set; }

		public string ExceptionType { get; set; }

		/// <summary>
		/// Position in the queue; operations are handed out in ascending order.
		/// </summary>
		public long Sequence { get; set; }

		[Ignore]
		public object Entity { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Fills Entity from Content. The type is looked up by its full name in the loaded
		/// assemblies; an unknown type leaves Entity null.
		/// </summary>
		public Task DeserializeEntityAsync()
		{
			return Task.Factory.StartNew(
				() =>
				{
					var type = AppDomain.CurrentDomain.GetAssemblies()
						.Select(a => a.GetType(this.ContentType))
						.FirstOrDefault(t => t != null);

					this.Entity = type != null && this.Content != null ? JsonConvert.DeserializeObject(this.Content, type) : null;
				});
		}
		#endregion
	}
}
