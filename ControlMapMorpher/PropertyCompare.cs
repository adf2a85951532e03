/*
 * Compares two values of one type property by property, building a comparison delegate the first
 * time a type is used and reusing it afterwards. The nested generic class holds that delegate in a
 * static field, so the reflection and expression compilation run once per T, in its static
 * constructor.
 */
namespace ControlMapMorpher
{
    public static class PropertyCompare
    {
        public static bool Equal<T>(T x, T y) => Cache<T>.Compare(x, y);

        private static class Cache<T>
        {
            internal static readonly System.Func<T, T, bool> Compare;

            static Cache()
            {
                var props = typeof(T).GetProperties();

                if (props.Length == 0)
                {
                    // With no public properties to compare, any two values, even different
                    // instances, count as equal.
                    Compare = (a, b) => true;
                    return;
                }

                var x = System.Linq.Expressions.Expression.Parameter(typeof(T), "x");
                var y = System.Linq.Expressions.Expression.Parameter(typeof(T), "y");
                System.Linq.Expressions.Expression f = null;

                for (int i = 0; i < props.Length; i++)
                {
                    // Write-only and indexed properties are skipped because they cannot be read
                    // without arguments.
                    if (!props[i].CanRead || props[i].GetIndexParameters().Length > 0)
                        continue;
                    var px = System.Linq.Expressions.Expression.Property(x, props[i]);
                    var py = System.Linq.Expressions.Expression.Property(y, props[i]);
                    System.Linq.Expressions.Expression c;
                    try
                    {
                        // Equal throws InvalidOperationException when the property type defines no
                        // equality operator; object.Equals on the boxed values is used instead.
                        c = System.Linq.Expressions.Expression.Equal(px, py);
                    }
                    catch (System.InvalidOperationException)
                    {
                        c = System.Linq.Expressions.Expression.Call(
                            typeof(object).GetMethod("Equals", new[] { typeof(object), typeof(object) }),
                            System.Linq.Expressions.Expression.Convert(px, typeof(object)),
                            System.Linq.Expressions.Expression.Convert(py, typeof(object)));
                    }
                    if (f == null)
                        f = c;
                    else
                        f = System.Linq.Expressions.Expression.AndAlso(f, c);
                }
                // Reached when every property was skipped.
                if (f == null)
                {
                    Compare = (a, b) => true;
                    return;
                }
                Compare = System.Linq.Expressions.Expression.Lambda<System.Func<T, T, bool>>(f, x, y).Compile();
            }
        }
    }
}
