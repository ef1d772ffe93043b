/*
 * Interface whose single member, ChangeCount, receives an integer value.
 */
namespace Obravel.Storage
{
    public interface IStaticGSI
    {
        void ChangeCount(int value);
    }
}
