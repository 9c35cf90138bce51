/*
 * Declares category operations generic over any T implementing ICategory. These cover finding by
 * text, listing, getting by id, deleting by a list of ids, and creating or updating. Each write
 * comes in a synchronous and a Task-based form.
 */
using Dallanix.Data.Interfaces;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Dallanix.Logic.Interfaces
{
    public interface ICategoryService<T>
        where T : ICategory
    {
        IList<T> FindCategories(string query);

        IList<T> FindSharedCategories(params Expression<System.Func<T, object>>[] navigationProperties);

        IList<T> GetCategories(params Expression<System.Func<T, object>>[] navigationProperties);

        T GetCategory(long id, params Expression<System.Func<T, object>>[] navigationProperties);

        bool Delete(List<long> _item);

        Task<bool> DeleteAsync(List<long> _item);

        /// <summary>
        /// Create and Update accept any ICategory, not only T, yet return T.
        /// </summary>
        T Create(ICategory _item);

        Task<T> CreateAsync(ICategory _item);

        T Update(ICategory _item);

        Task<T> UpdateAsync(ICategory _item);

        T HandleCategory(string _categoryName, long _categoryId);

        bool IsCategoryNameExists(string _name);
    }
}
