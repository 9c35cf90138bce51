using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;

namespace Dallanix.Data.Handlers
{
    /// <summary>
    /// Entity Framework handler of one entity type on an InvoicingEntities context. Every Save
    /// and Delete writes at once.
    /// </summary>
    public class DataHandler<T> : IDataHandler<T> where T : class
    {
        protected readonly InvoicingEntities _context;

        public DataHandler(InvoicingEntities context)
        {
            _context = context;
        }

        public InvoicingEntities Context()
        {
            return _context;
        }

        public T Find(Expression<Func<T, bool>> predicate, params Expression<Func<T, object>>[] navigationProperties)
        {
            return Include(_context.Set<T>(), navigationProperties).FirstOrDefault(predicate);
        }

        public IList<T> FindList()
        {
            return _context.Set<T>().ToList();
        }

        public IList<T> FindList(Expression<Func<T, bool>> predicate, params Expression<Func<T, object>>[] navigationProperties)
        {
            return Include(_context.Set<T>(), navigationProperties).Where(predicate).ToList();
        }

        public IQueryable<T> GetQuery(Expression<Func<T, bool>> predicate, params Expression<Func<T, object>>[] navigationProperties)
        {
            return Include(_context.Set<T>(), navigationProperties).Where(predicate);
        }

        public IQueryable<TEntity> GetQuery<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : class
        {
            return _context.Set<TEntity>().Where(predicate);
        }

        public int Save(CreateUpdateMode mode, params T[] entities)
        {
            return Save(mode, (IEnumerable<T>)entities);
        }

        public int Save(CreateUpdateMode mode, IEnumerable<T> entities)
        {
            foreach (var entity in entities)
            {
                SetState(mode, entity);
            }
            return _context.SaveChanges();
        }

        public int Save(CreateUpdateMode mode, DbTransaction transaction, params T[] entities)
        {
            var current = _context.Database.CurrentTransaction;
            if (current == null || current.UnderlyingTransaction != transaction)
            {
                _context.Database.UseTransaction(transaction);
            }
            return Save(mode, entities);
        }

        public int Delete(params T[] entities)
        {
            return Delete((IEnumerable<T>)entities);
        }

        public int Delete(IEnumerable<T> entities)
        {
            return Save(CreateUpdateMode.Delete, entities);
        }

        public void Detached(params T[] entities)
        {
            Detached((IEnumerable<T>)entities);
        }

        public void Detached(IEnumerable<T> entities)
        {
            foreach (var entity in entities)
            {
                _context.Entry(entity).State = EntityState.Detached;
            }
        }

        public int SaveChanges()
        {
            return _context.SaveChanges();
        }

        /// <summary>
        /// Delete modes remove the row; add modes insert it; AddOrUpdate, CreateOrUpdate and Auto
        /// also insert a row whose key is given but not stored; every other mode inserts an entity
        /// whose key is not set yet and updates any other.
        /// </summary>
        protected void SetState(CreateUpdateMode mode, T entity)
        {
            switch (mode)
            {
                case CreateUpdateMode.Delete:
                    var entry = _context.Entry(entity);
                    if (entry.State == EntityState.Detached)
                    {
                        _context.Set<T>().Attach(entity);
                    }
                    _context.Set<T>().Remove(entity);
                    break;
                case CreateUpdateMode.Added:
                case CreateUpdateMode.AddOnly:
                case CreateUpdateMode.Create:
                case CreateUpdateMode.Insert:
                case CreateUpdateMode.insert:
                case CreateUpdateMode.InsertAll:
                case CreateUpdateMode.New:
                    _context.Set<T>().Add(entity);
                    break;
                case CreateUpdateMode.AddOrUpdate:
                case CreateUpdateMode.CreateOrUpdate:
                case CreateUpdateMode.Auto:
                    // A row whose whole key is given but that is not stored yet is inserted.
                    if (_context.Entry(entity).State == EntityState.Detached && HasKey(entity) && _context.Set<T>().Find(KeyValues(entity)) == null)
                    {
                        _context.Set<T>().Add(entity);
                    }
                    else
                    {
                        SetModified(entity);
                    }
                    break;
                default:
                    SetModified(entity);
                    break;
            }
        }

        private void SetModified(T entity)
        {
            var entry = _context.Entry(entity);
            if (entry.State == EntityState.Detached && !HasKey(entity))
            {
                _context.Set<T>().Add(entity);
                return;
            }
            if (entry.State == EntityState.Detached)
            {
                // A copy of the row loaded earlier takes the values of the one saved, which stays
                // apart with whatever it holds (a caller's body and its related rows).
                var keys = KeyValues(entity);
                var tracked = _context.Set<T>().Local.FirstOrDefault(t => KeyValues(t).SequenceEqual(keys));
                if (tracked != null)
                {
                    entry = _context.Entry(tracked);
                    entry.CurrentValues.SetValues(entity);
                }
            }
            if (entry.State != EntityState.Added)
            {
                entry.State = EntityState.Modified;
            }
        }

        private bool HasKey(T entity)
        {
            foreach (var value in KeyValues(entity))
            {
                if (value == null || (value.GetType().IsValueType && value.Equals(Activator.CreateInstance(value.GetType()))))
                {
                    return false;
                }
            }
            return true;
        }

        private string[] _keyNames;

        private object[] KeyValues(T entity)
        {
            if (_keyNames == null)
            {
                var objectContext = ((IObjectContextAdapter)_context).ObjectContext;
                _keyNames = objectContext.CreateObjectSet<T>().EntitySet.ElementType.KeyMembers.Select(k => k.Name).ToArray();
            }
            return _keyNames.Select(name => typeof(T).GetProperty(name).GetValue(entity)).ToArray();
        }

        private static IQueryable<T> Include(IQueryable<T> query, Expression<Func<T, object>>[] navigationProperties)
        {
            foreach (var navigationProperty in navigationProperties)
            {
                query = query.Include(navigationProperty);
            }
            return query;
        }
    }
}
