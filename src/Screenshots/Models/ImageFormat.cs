namespace VelmeTro.Polarized.Screenshots.Models
{
    /// <summary>
    /// The file formats ScreenCapturer can encode to.
    /// </summary>
    internal enum ImageFormat
    {
        PNG,
        JPG,
        TGA
    }
}
