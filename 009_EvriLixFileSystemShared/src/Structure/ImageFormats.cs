/*
 * Lists image file extensions as lowercase names, including both jpg/jpeg and tif/tiff spellings.
 */
namespace EvriLix.FileSystem.Shared.Structure
{
    public enum ImageFormats
    {
        jpg,
        tif,
        bmp,
        gif,
        png,
        jfif,
        jpeg,
        tiff
    }
}
