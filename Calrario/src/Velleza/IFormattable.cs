namespace Velleza
{
    /// <summary>
    /// Contract for items that a list formats from bound data and versions.
    /// </summary>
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
