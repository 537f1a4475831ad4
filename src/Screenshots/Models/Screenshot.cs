/*
 * Result of one capture: the saved file path on success, or a null path with an error message; it
 * converts implicitly to its path.
 */
namespace VelmeTro.Polarized.Screenshots.Models
{
    internal sealed record Screenshot(string FilePath, string ErrorMessage = null)
    {
        public static implicit operator string(Screenshot screenshot) => screenshot.FilePath;

        public bool HasError => ErrorMessage != null;
    }
}
