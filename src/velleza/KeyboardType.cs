/*
 * Keyboard layouts and return-key labels for text input fields.
 */
namespace velleza
{
    public enum KeyboardType
    {
        Normal,
        Numeric,
        Email,
        Url
    }

    public enum ReturnKeyType
    {
        Done,
        Next,
        Continue,
        Send,
        Search
    }

}
