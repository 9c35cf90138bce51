namespace Dallanix.Data.Interfaces
{
    /// <summary>
    /// A category entity (expense category, product category, product unit) handled by
    /// ICategoryService&lt;T&gt;.
    /// </summary>
    public interface ICategory
    {
        long Id { get; set; }
    }
}
