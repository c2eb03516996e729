/*
 * Declares a price with a type string, a Path, a Check and a Pay step.
 */
using assets.framework.models.paths;

namespace assets.framework.models.prices {
    public interface IPrice {
        string Type { get; }

        Path Path { get; }

        bool Check();

        void Pay();
    }
}
