/*
 * Enumerates two languages; Chinese, as value 0, is the default.
 */
namespace TorvaLio
{
    public enum Language
    {
        Chinese,
        English
    }
}
