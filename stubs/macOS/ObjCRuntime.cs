// Stand-in for macOS: the ObjCRuntime types that src/FMComparison calls.
namespace ObjCRuntime
{
    public class Selector
    {
        public string Name { get; }

        public Selector(string name)
        {
            Name = name;
        }
    }
}
