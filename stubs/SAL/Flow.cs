// Stand-in for the SAL flow wrappers (SAL.Flow): one value boxed as {"Value": ...}, a ValueBox for
// a command and a ValueResult for a process result.
namespace SAL.Flow
{
    public class ValueBox<T>
    {
        public T Value { get; set; }

        public ValueBox(T value)
        {
            Value = value;
        }
    }
}

namespace SAL.Flow.Implementations
{
    public class ValueResult<T>
    {
        public T Value { get; set; }

        public ValueResult(T value)
        {
            Value = value;
        }
    }
}
