/*
 * Declares IFamilia, an interface that has no members to implement.
 */
namespace Controllers.Maestros
{
    public interface IFamilia
    {
    }
}
