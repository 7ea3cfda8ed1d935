/*
 * Immutable record holding a device's identifier and display name.
 */
namespace DSAIntegration.Models.Public;
public record IdsaDevice
{
    public required string Id { get; init; }
    public required string Name { get; init; }
}
