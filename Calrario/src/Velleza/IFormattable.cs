/*
 * Contract for versioned items holding Dynamic data that format themselves from a data object and
 * a selected flag.
 */
namespace Velleza
{
    public interface IFormattable
    {
        int getVersion();
        void setVersion(int version);
        Dynamic getData();
        void setData(Dynamic data);
        void format(object data, bool selected);
        void updateHidden();
    }
}
