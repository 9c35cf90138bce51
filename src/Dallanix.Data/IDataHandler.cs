using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Data
{
    /// <summary>
    /// Reads and writes one entity type of the SQL database.
    /// </summary>
    public interface IDataHandler<T> where T : class
    {
        InvoicingEntities Context();

        /// <summary>
        /// The first tracked row that matches, with the given navigation properties loaded, or null.
        /// </summary>
        T Find(Expression<Func<T, bool>> predicate, params Expression<Func<T, object>>[] navigationProperties);

        IList<T> FindList();

        IList<T> FindList(Expression<Func<T, bool>> predicate, params Expression<Func<T, object>>[] navigationProperties);

        IQueryable<T> GetQuery(Expression<Func<T, bool>> predicate, params Expression<Func<T, object>>[] navigationProperties);

        IQueryable<TEntity> GetQuery<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : class;

        /// <summary>
        /// Adds, updates or removes the entities as the mode says and saves; returns the number
        /// of rows written.
        /// </summary>
        int Save(CreateUpdateMode mode, params T[] entities);

        int Save(CreateUpdateMode mode, IEnumerable<T> entities);

        /// <summary>
        /// Saves inside the given transaction of this handler's connection.
        /// </summary>
        int Save(CreateUpdateMode mode, DbTransaction transaction, params T[] entities);

        int Delete(params T[] entities);

        int Delete(IEnumerable<T> entities);

        /// <summary>
        /// Stops tracking the entities, so that the same objects can be saved again later.
        /// </summary>
        void Detached(params T[] entities);

        void Detached(IEnumerable<T> entities);

        int SaveChanges();
    }
}
