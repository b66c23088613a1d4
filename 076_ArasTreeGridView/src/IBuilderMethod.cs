/*
 * Contract for a builder turning arguments into a BuilderMethodResult.
 */
namespace Aras.TreeGridView
{
    public interface IBuilderMethod
    {
        BuilderMethodResult Execute(BuilderMethodArguments args);
    }
}
