/*
 * Base classes for records bound to the WPF interface, each raising Prism change notices through
 * BindableBase. Entity holds the id. Creation, modification and deletion fields are layered on top
 * of it in two parallel chains, one for entities and one for aggregate roots. Setters store a
 * value and raise a notice only when it differs from the current one. ListResult and PagedResult
 * wrap lists of items.
 */
using System;
using System.Collections.Generic;
using Prism.Mvvm;

namespace Lantatro.App.AbpModels
{
    /// <summary>
    /// The modification fields are get-only and virtual, so outside code can read them but not
    /// assign them, unlike the settable ones on AuditedEntity.
    /// </summary>
    public class AuditedAggregateRoot<TPrimaryKey> : CreationAuditedAggregateRoot<TPrimaryKey>
    {
		private DateTime? _lastModificationTime;
		private Guid? _lastModifierId;

		public virtual DateTime? LastModificationTime => _lastModificationTime;

		public virtual Guid? LastModifierId => _lastModifierId;
	}

    public class AuditedEntity<TPrimaryKey> : CreationAuditedEntity<TPrimaryKey>
    {
		private DateTime? _lastModificationTime;
		private Guid? _lastModifierId;

		public DateTime? LastModificationTime
		{
			get => _lastModificationTime;
			set
			{
				// Equals(object, object) treats two nulls as equal, so clearing a time that is
				// already empty raises no notice.
				if (Equals(LastModificationTime, value))
					return;
				_lastModificationTime = value;
				OnPropertyChanged(nameof(LastModificationTime));
			}
		}

		public Guid? LastModifierId
		{
			get => _lastModifierId;
			set
			{
				if (Equals(LastModifierId, value))
					return;
				_lastModifierId = value;
				OnPropertyChanged(nameof(LastModifierId));
			}
		}
	}

    public class CreationAuditedAggregateRoot<TPrimaryKey> : Entity<TPrimaryKey>
    {
		private DateTime _creationTime;
		private Guid? _creatorId;

		/// <summary>
		/// The setter is public here, while CreationAuditedEntity keeps its setter protected so
		/// that only derived classes can change it.
		/// </summary>
		public virtual DateTime CreationTime
		{
			get => _creationTime;
			set
			{
				if (Equals(_creationTime, value))
					return;
				_creationTime = value;
				OnPropertyChanged(nameof(CreationTime));
			}
		}

		public virtual Guid? CreatorId => _creatorId;
	}

    public class CreationAuditedEntity<TPrimaryKey> : Entity<TPrimaryKey>
    {
		private DateTime _creationTime;
		private Guid? _creatorId;

		public virtual DateTime CreationTime
		{
			get => _creationTime;
			protected set
			{
				if (Equals(_creationTime, value))
					return;
				_creationTime = value;
				OnPropertyChanged(nameof(CreationTime));
			}
		}

		public virtual Guid? CreatorId => _creatorId;
	}

	/// <summary>
	/// Defines a standard entity.
	/// </summary>
	public abstract class Entity<TKey> : BindableBase
	{
		private TKey _id;

		/// <summary>
		/// Unique identifier for this entity.
		/// </summary>
		public TKey Id
		{
			get => _id;
			set
			{
				// Equals boxes both ids, so it works for any TKey, including null references.
				// Setting the same id again raises no notice.
				if (Equals(_id, value)) return;
				_id = value;
				OnPropertyChanged(nameof(Id));
			}
		}
	}

    public class FullAuditedAggregateRoot<TPrimaryKey> : AuditedAggregateRoot<TPrimaryKey>
    {
        private bool _isDeleted;
		private Guid? _deleterId;
		private DateTime? _deletionTime;

		public virtual bool IsDeleted
		{
			get => _isDeleted;
			set
			{
				if (_isDeleted == value) return;
				_isDeleted = value;
				OnPropertyChanged(nameof(IsDeleted));
			}
		}

		public virtual Guid? DeleterId => _deleterId;

		public virtual DateTime? DeletionTime => _deletionTime;
	}
    /// <summary>
    /// Abstract, so only subclasses can be created. Unlike the aggregate root's deletion fields,
    /// all of these are settable.
    /// </summary>
    public abstract class FullAuditedEntity<TPrimaryKey> : AuditedEntity<TPrimaryKey>
    {
        private bool _isDeleted;
		private Guid? _deleterId;
		private DateTime? _deletionTime;

		public bool IsDeleted
		{
			get => _isDeleted;
			set
			{
				if (_isDeleted == value) return;
				_isDeleted = value;
				OnPropertyChanged(nameof(IsDeleted));
			}
		}

		public Guid? DeleterId
		{
			get => _deleterId;
			set
			{
				if (Equals(DeleterId, value)) return;
				_deleterId = value;
				OnPropertyChanged(nameof(DeleterId));
			}
		}

		public DateTime? DeletionTime
		{
			get => _deletionTime;
			set
			{
				if (Equals(DeletionTime, value)) return;
				_deletionTime = value;
				OnPropertyChanged(nameof(DeletionTime));
			}
		}
	}

	public class ListResult<T> : BindableBase
	{
		/// <summary>
		/// List of requested items.
		/// </summary>
		private List<T> _items;
		
		public List<T> Items
		{
			get => _items;
			set
			{
				// List<T> compares by reference. Assigning a new list raises a notice, but adding
				// items to or removing items from the current list does not.
				if (Equals(Items, value)) return;
				_items = value;
				OnPropertyChanged(nameof(Items));
			}
		}
	}

	/// <summary>
	/// Plain properties without BindableBase, so changes raise no notices, and nothing ties
	/// TotalCount to Items.Count.
	/// </summary>
	public class PagedResult<T>
	{
		public int TotalCount { get; set; }

		public List<T> Items { get; set; }
	}
}
