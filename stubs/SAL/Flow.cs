// Stand-in for the SAL flow wrappers (SAL.Flow): one value boxed as {"Value": ...} for commands and
// results.
namespace SAL.Flow
{
    public class bx<T>
    {
        public T Value { get; set; }

        public bx(T value)
        {
            Value = value;
        }
    }
}

namespace SAL.Flow.Implementations
{
    public class cm<T>
    {
        public T Value { get; set; }

        public cm(T value)
        {
            Value = value;
        }
    }
}
