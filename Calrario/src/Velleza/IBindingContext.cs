namespace Velleza
{
    /// <summary>
    /// Marks a sprite whose public Binding fields its layout binds to with {Name}.
    /// </summary>
    public interface IBindingContext
    {
    }
}
