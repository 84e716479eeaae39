/*
 * A public static class in the database models namespace with no members.
 */
namespace Belsarel.VI.App.ModelingTool.Models.Database
{
    public static class FastModels
    {
    }
}
