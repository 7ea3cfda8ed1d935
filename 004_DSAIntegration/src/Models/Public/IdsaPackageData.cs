/*
 * A package list, plus a flag saying whether it came from cache.
 */
namespace DSAIntegration.Models.Public;
public record IdsaPackageData(
    bool FromCache,
    List<IdsaPackage> Packages
);
