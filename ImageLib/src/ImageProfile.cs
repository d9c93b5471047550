using MetadataExtractor;

namespace ImageLib;

/// <summary>
/// The metadata rows (EXIF and the format's own) of one picture: tag name to its description.
/// A name met in two directories keeps its first value.
/// </summary>
public class ImageProfile
{
    public Dictionary<string, string> Profiles { get; } = new();

    public ImageProfile(string fullPath)
    {
        try
        {
            foreach (var directory in ImageMetadataReader.ReadMetadata(fullPath))
            {
                foreach (var tag in directory.Tags)
                {
                    if (!string.IsNullOrWhiteSpace(tag.Description))
                        Profiles.TryAdd(tag.Name, tag.Description);
                }
            }
        }
        catch (Exception)
        {
            // An unreadable file has no rows.
        }
    }
}
