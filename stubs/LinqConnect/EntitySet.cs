// Stand-in for Devart LinqConnect's association holders (Devart.Data.Linq.EntitySet<TEntity>,
// EntityRef<TEntity>, ForeignKeyReferenceAlreadyHasValueException): they keep what the entities
// assign to them; associations are not loaded from the database.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Devart.Data.Linq
{
    /// <summary>
    /// The many side of an association: onAdd and onRemove run for each entity added or removed.
    /// </summary>
    public sealed class EntitySet<TEntity> : Collection<TEntity> where TEntity : class
    {
        private readonly Action<TEntity> onAdd;

        private readonly Action<TEntity> onRemove;

        public EntitySet(Action<TEntity> onAdd, Action<TEntity> onRemove)
        {
            this.onAdd = onAdd;
            this.onRemove = onRemove;
        }

        /// <summary>
        /// Replaces the content by the entities of entitySource.
        /// </summary>
        public void Assign(IEnumerable<TEntity> entitySource)
        {
            List<TEntity> entities = (entitySource == null) ? new List<TEntity>() : entitySource.ToList();
            Clear();
            foreach (TEntity entity in entities)
            {
                Add(entity);
            }
        }

        // An entity already held is not added again, so onAdd may set the back reference, whose setter adds it.
        protected override void InsertItem(int index, TEntity item)
        {
            if (Contains(item))
            {
                return;
            }
            base.InsertItem(index, item);
            if (onAdd != null)
            {
                onAdd(item);
            }
        }

        protected override void RemoveItem(int index)
        {
            TEntity item = this[index];
            base.RemoveItem(index);
            if (onRemove != null)
            {
                onRemove(item);
            }
        }

        protected override void ClearItems()
        {
            while (Count > 0)
            {
                RemoveItem(Count - 1);
            }
        }
    }

    /// <summary>
    /// The one side of an association.
    /// </summary>
    public struct EntityRef<TEntity> where TEntity : class
    {
        private TEntity entity;

        private bool hasValue;

        public TEntity Entity
        {
            get { return entity; }
            set
            {
                entity = value;
                hasValue = true;
            }
        }

        public bool HasLoadedOrAssignedValue
        {
            get { return hasValue; }
        }
    }

    /// <summary>
    /// Thrown when a foreign key is changed while its association holds an entity.
    /// </summary>
    public class ForeignKeyReferenceAlreadyHasValueException : InvalidOperationException
    {
    }
}
