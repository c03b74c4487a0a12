/*
 * Identifiers of post-processing volumes, each with a fixed integer value.
 */
namespace Code.Infrastructure.Volume
{
    public enum VolumeId
    {
        MenuRetro       = 0,
    }
}
