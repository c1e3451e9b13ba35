/*
 * Contract for an item that holds versioned Dynamic data and formats itself with a selected flag.
 */
namespace velleza
{
    public interface IFormattable
    {
        int getVersion();
        void setVersion(int v);
        Dynamic getData();
        void setData(Dynamic v);
        void format(object data, bool selected);
        void updateHidden();
    }
}
