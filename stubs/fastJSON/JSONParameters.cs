// Stands in for fastJSON's JSONParameters: the serializer options that the callers set.
namespace fastJSON
{
    public sealed class JSONParameters
    {
        // Plain and anonymous objects are always written as their public fields and properties,
        // so this switch changes nothing in the stand-in.
        public bool EnableAnonymousTypes;
    }
}
