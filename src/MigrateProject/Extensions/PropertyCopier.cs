/*
 * Copies values by reflection from one object to another, for every public property that has the
 * same name and exactly the same type on both runtime types. For each parent property, Copy scans
 * the child's properties, sets the first one that matches, and moves on. An int property is
 * therefore not copied into a long property.
 */
using System.Reflection;

namespace Dallanix.Logic.MigrateProject.Extensions
{
    public class PropertyCopier<TParent, TChild> where TParent : class
                                             where TChild : class
    {
        public static void Copy(TParent parent, TChild child)
        {
            var parentProperties = parent.GetType().GetProperties();
            var childProperties = child.GetType().GetProperties();

            foreach (var parentProperty in parentProperties)
            {
                foreach (var childProperty in childProperties)
                {
                    if (parentProperty.Name == childProperty.Name && parentProperty.PropertyType == childProperty.PropertyType)
                    {
                        childProperty.SetValue(child, parentProperty.GetValue(parent));
                        break;
                    }
                }
            }
        }
    }
}
