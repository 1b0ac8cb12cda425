/*
 * The app's interface languages; their order indexes Language's text arrays.
 */
namespace belvevik
{
    public enum Languages
    {
        ENGLISH,
        UKRAINIAN,
        RUSSIAN
    }
}
