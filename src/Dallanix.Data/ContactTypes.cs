/*
 * Contact type. Customer (1) and Customers (2) are separate values.
 */
namespace Dallanix.Data
{
    public enum ContactTypes
    {
        All,
        Customer,
        Customers,
        Suppliers,
        Vendor
    }
}
