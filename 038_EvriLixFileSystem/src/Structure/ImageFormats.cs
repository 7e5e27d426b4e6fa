/*
 * Lists image file extensions in lowercase, with both jpg and jpeg, and both tif and tiff.
 */
namespace EvriLix.FileSystem.Structure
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
        tiff,
    }
}
